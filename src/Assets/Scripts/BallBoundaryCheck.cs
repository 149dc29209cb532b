using UnityEngine;

// Fallback despawn for the ball. OOB normally comes from collision —
// the ball touches the invisible court-edge colliders — so this only
// has to catch balls in flight that sail clear past them.
public class BallBoundaryCheck : MonoBehaviour
{
    private BasketballController _bc;

    // How far past the court edges a ball in flight may go before it
    // is forced loose.
    private const float FlightPaddingX = 3f;
    private const float FlightPaddingYBottom = 3f;
    private const float FlightPaddingYTop = 12f;
    private const float BoundMaxY = -0.71f;           // backboard front face

    void Awake()
    {
        _bc = GetComponent<BasketballController>();
    }

    void Update()
    {
        if (_bc == null || _bc.CurrentState != BasketballController.BallState.InFlight)
            return;

        Vector2 pos = transform.position;

        // HalfWidthAt is only sampled inside the court's y range, -4.37 to -1.3.
        float halfWidth = PlayerController.HalfWidthAt(Mathf.Clamp(pos.y, -4.37f, -1.3f));
        // With the paddings, a ball stays in bounds for y between -7.37 and 11.29, and for |x| up
        // to 3 past the court half-width.
        bool outOfBounds = Mathf.Abs(pos.x) > halfWidth + FlightPaddingX
                        || pos.y < -4.37f - FlightPaddingYBottom
                        || pos.y > BoundMaxY + FlightPaddingYTop;

        if (outOfBounds)
            _bc.ForceLooseState();
    }
}
