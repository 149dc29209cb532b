using UnityEngine;

/// <summary>
/// Visually keeps the basketball at the player's hand during dribbling.
/// Attach this to a child of the player.
/// </summary>
public class DribbleBall : MonoBehaviour
{
    [Header("References")]
    public Spine.Unity.SkeletonAnimation skeletonAnim;

    [Header("Hand Bone Names (varies per skeleton)")]
    public string[] handBoneNames = { "arm_R3", "bone16" };

    [Header("Dribble Settings")]
    public float bounceSpeed = 8f;

    private Spine.Bone handBone;
    private float bounceTimer;
    private PlayerController pc;
    private BasketballController basketball;
    private Spine.Unity.SkeletonDataAsset lastSkeletonData;
    private float ballBaseScale = 0.5f;

    void Awake()
    {
        pc = GetComponentInParent<PlayerController>();
    }

    void Start()
    {
        basketball = FindAnyObjectByType<BasketballController>();
        // The rest scale is read once at Start. A non-positive x scale keeps the 0.5 default.
        if (basketball != null && basketball.transform.localScale.x > 0f)
            ballBaseScale = Mathf.Abs(basketball.transform.localScale.x);
        FindHandBone();
    }

    void LateUpdate()
    {
        // Re-find bone if skeleton was swapped
        if (skeletonAnim != null && skeletonAnim.skeletonDataAsset != lastSkeletonData)
        {
            FindHandBone();
        }

        if (!ShouldDribble())
        {
            // Resetting starts the next dribble at sin(0) = 0, with the ball at the ground point.
            bounceTimer = 0f;
            return;
        }

        UpdateDribble();
    }

    private void FindHandBone()
    {
        handBone = null;
        if (skeletonAnim?.Skeleton == null) return;
        // This is recorded only once a skeleton exists, so LateUpdate keeps retrying until one
        // does.
        lastSkeletonData = skeletonAnim.skeletonDataAsset;
        foreach (var name in handBoneNames)
        {
            handBone = skeletonAnim.Skeleton.FindBone(name);
            if (handBone != null) return;
        }
    }

    private bool ShouldDribble()
    {
        if (pc == null || basketball == null) return false;
        if (!pc.HasBall) return false;

        var state = pc.CurrentState;

        // No ball during these states — hide it
        if (state == PlayerController.PlayerState.Shooting) return false;
        if (state == PlayerController.PlayerState.Dunking) return false;

        return true;
    }

    private void UpdateDribble()
    {
        // |sin| repeats every π timer units. At bounceSpeed 8 one bounce takes about 0.39 s.
        bounceTimer += Time.deltaTime * bounceSpeed;

        // Get hand bone world position
        Vector3 handPos;
        if (handBone != null && skeletonAnim != null)
        {
            // Bone world coordinates are relative to the skeleton transform, so only its local
            // scale and position are applied.
            Vector3 boneOffset = new Vector3(
                handBone.WorldX * skeletonAnim.transform.localScale.x,
                handBone.WorldY * skeletonAnim.transform.localScale.y,
                0f
            );
            handPos = skeletonAnim.transform.position + boneOffset;
        }
        else
        {
            // Fallback: offset from player
            handPos = transform.position + new Vector3(0.3f, 0.2f, 0f);
        }

        // Bounce: ball goes from hand toward ground and back
        float bounce = Mathf.Abs(Mathf.Sin(bounceTimer));
        // The ground point sits 0.1 below the player's pivot.
        float groundY = (pc != null ? pc.transform.position.y : handPos.y) - 0.1f;
        Vector3 groundPos = new Vector3(handPos.x, groundY, handPos.z);

        // Lerp between hand and ground based on bounce
        basketball.transform.position = Vector3.Lerp(groundPos, handPos, bounce);

        // Sorting order: in front of player
        var ballSR = basketball.GetComponent<SpriteRenderer>();
        var playerSR = GetComponentInParent<SpriteRenderer>();
        if (ballSR != null && playerSR != null)
        {
            // This is reapplied every dribble frame so the ball stays one order above the player
            // even if the player's order changes.
            ballSR.sortingOrder = playerSR.sortingOrder + 1;
        }

        // Subtle squash at bottom of bounce
        float squash = Mathf.Lerp(1.2f, 1f, bounce);
        // Squash relative to the ball's rest scale
        basketball.transform.localScale = new Vector3(ballBaseScale * squash, ballBaseScale * (2f - squash), 1f);
    }
}
