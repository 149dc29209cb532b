/*
 * A single static reference, _open, is the only shared state: Open builds the overlay only while
 * it is null, and Close or OnDestroy set it back to null. Open makes a canvas at sorting order 600
 * whose full-screen backdrop is itself a Button wired to Close, and puts the title, three text
 * columns and a footer on it. Update polls Esc each frame while the panel exists.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The CONTROLS overlay opened from Settings: both players' keys (PlayerKeyboardInput)
/// and the gamepad buttons (PadInput). While open it owns Esc; Esc or a click closes it.
/// ClosedFrame is the frame it closed on, so the screen beneath can ignore that Esc.
/// </summary>
public class ControlsPanel : MonoBehaviour
{
    public static bool IsOpen => _open != null;
    /// <summary>
    /// Starts at -1, a frame number no close has recorded.
    /// </summary>
    public static int ClosedFrame { get; private set; } = -1;

    private static ControlsPanel _open;

    private static readonly string[] Columns =
    {
        "PLAYER 1 - KEYBOARD\n\nMOVE:  W A S D\nTURBO:  LEFT SHIFT (HOLD)\nJUMP / JUMP SHOT:  2\nDUNK:  3\n" +
        "PASS / CALL FOR BALL:  G\nSTEAL:  F\nSWITCH PLAYER:  Q",
        "PLAYER 2 - KEYBOARD\n\nMOVE:  ARROW KEYS\nTURBO:  RIGHT SHIFT (HOLD)\nJUMP / JUMP SHOT:  K\nDUNK:  0\n" +
        "PASS / CALL FOR BALL:  L\nSTEAL:  J\nSWITCH PLAYER:  P",
        "GAMEPAD (EACH PLAYER)\n\nMOVE:  LEFT STICK / D-PAD\nSHOOT:  A (HOLD, RELEASE TO SHOOT)\nJUMP:  Y\n" +
        "DUNK:  LEFT TRIGGER\nPASS / CALL FOR BALL:  B\nSTEAL:  X\nTURBO:  RIGHT BUMPER / TRIGGER\nSWITCH PLAYER:  LEFT BUMPER",
    };

    public static void Open()
    {
        // A second call while open returns without building a duplicate canvas.
        if (IsOpen) return;
        RectTransform root = MenuUI.Canvas("ControlsPanel", 600);
        _open = root.gameObject.AddComponent<ControlsPanel>();

        Image back = MenuUI.Box(root, "ControlsBackdrop", new Color(0.04f, 0.04f, 0.1f, 0.95f),
            new Vector2(4000f, 4000f), Vector2.zero);
        // The 4000 x 4000 backdrop covers the screen, so a click anywhere closes the panel; MenuUI
        // labels have raycastTarget off, so clicks on the text reach it.
        back.gameObject.AddComponent<Button>().onClick.AddListener(_open.Close);

        MenuUI.Label(back.transform, "CONTROLS", 64, new Color(1f, 0.722f, 0.106f), new Vector2(0f, 420f),
            new Vector2(1000f, 90f), TextAnchor.MiddleCenter).fontStyle = FontStyle.Bold;
        // For i = 0, 1, 2 the columns sit at x = -620, 0 and 620, centred on the middle one.
        for (int i = 0; i < Columns.Length; i++)
            MenuUI.Label(back.transform, Columns[i], 28, Color.white, new Vector2((i - 1) * 620f, 0f),
                new Vector2(580f, 640f), TextAnchor.UpperLeft);
        MenuUI.Label(back.transform, "IN A GAME: ESC PAUSES        ESC: CLOSE", 28, new Color(0.7f, 0.7f, 0.7f),
            new Vector2(0f, -420f), new Vector2(1200f, 50f), TextAnchor.MiddleCenter);
        Debug.Log("[Controls] Panel opened");
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Close();
    }

    private void Close()
    {
        // Stops a second Close in the same frame (Esc plus a click) from recording the frame or
        // destroying again once _open is cleared.
        if (_open != this) return;
        _open = null;
        ClosedFrame = Time.frameCount;
        Destroy(gameObject);
        Debug.Log("[Controls] Panel closed");
    }

    private void OnDestroy()
    {
        // Clears the reference when the object is destroyed without Close, so IsOpen does not stay
        // true and Open can build again.
        if (_open == this) _open = null;
    }
}
