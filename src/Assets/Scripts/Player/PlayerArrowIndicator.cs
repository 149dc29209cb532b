using UnityEngine;

/// <summary>
/// The arrow over a man's head (a child of the player, so it follows him). While a human
/// drives him it bobs in that player's colour (gold = player 1, blue = player 2); over a
/// man the AI runs it stays still as a faint marker.
/// </summary>
public class PlayerArrowIndicator : MonoBehaviour
{
    private const float BobHeight = 0.2f;   // in the player's local units
    private const float BobSpeed = 5f;

    private static readonly Color Player1Color = new Color(1f, 0.84f, 0f);
    private static readonly Color Player2Color = new Color(0.3f, 0.7f, 1f);
    private static readonly Color AIColor = new Color(1f, 1f, 1f, 0.3f);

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
        _sr.color = !human ? AIColor : _player.ControlSlot == 1 ? Player1Color : Player2Color;
        float bob = human ? Mathf.Abs(Mathf.Sin(Time.time * BobSpeed)) * BobHeight : 0f;
        transform.localPosition = _basePos + new Vector3(0f, bob, 0f);
    }
}
