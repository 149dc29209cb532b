using UnityEngine;

/// <summary>
/// The arrow over a man's head (a child of the player, so it follows him), in the colour
/// CourtInitializer gave it. While a human drives him it bobs; over a man the AI runs it
/// stays still.
/// </summary>
public class PlayerArrowIndicator : MonoBehaviour
{
    private const float BobHeight = 0.2f;   // in the player's local units
    private const float BobSpeed = 5f;

    private PlayerController _player;
    private SpriteRenderer _sr;
    private Vector3 _basePos;

    public void Init(PlayerController player)
    {
        _player = player;
        _sr = GetComponent<SpriteRenderer>();
        _basePos = transform.localPosition;
    }

    private void LateUpdate()
    {
        if (_player == null || _sr == null) return;

        bool human = _player.ControlSlot != 0 && _player.IsActivePlayer && !_player.isAIControlled;
        float bob = human ? Mathf.Abs(Mathf.Sin(Time.time * BobSpeed)) * BobHeight : 0f;
        transform.localPosition = _basePos + new Vector3(0f, bob, 0f);
    }
}
