using UnityEngine;

/// <summary>
/// In-game pause (GameCourt). Esc or the touch II pad stops the game: time stands still,
/// so the clock, players and AI halt, and a PAUSED overlay shows. Esc again, or a tap,
/// resumes. Gameplay input is blocked while paused and on the frame the menu closes.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    public static bool IsPaused { get; private set; }

    /// <summary>True while paused and on the frame the pause closed, so the press that
    /// resumes doesn't also act in the game.</summary>
    public static bool BlocksInput => IsPaused || _closedFrame == Time.frameCount;

    private static int _closedFrame = -1;
    private float _resumeScale = 1f;

    private GameObject _overlay;

    private void Awake()
    {
        RectTransform root = MenuUI.Canvas("PauseMenuCanvas", 500);
        root.SetParent(transform, false);
        MenuUI.Box(root, "PauseDim", new Color(0f, 0f, 0f, 0.6f), new Vector2(4000f, 4000f), Vector2.zero);
        MenuUI.Label(root, "PAUSED", 96, Color.white, new Vector2(0f, 50f), new Vector2(900f, 120f),
            TextAnchor.MiddleCenter).fontStyle = FontStyle.Bold;
        MenuUI.Label(root, Application.isMobilePlatform ? "TAP TO RESUME" : "PRESS ESC TO RESUME", 36,
            new Color(1f, 0.84f, 0f), new Vector2(0f, -50f), new Vector2(900f, 60f), TextAnchor.MiddleCenter);
        _overlay = root.gameObject;
        _overlay.SetActive(false);
    }

    private void Update()
    {
        // A new touch resumes (the II pad is hidden while paused). Read before toggling,
        // so the touch that paused doesn't resume on the same frame.
        bool tap = IsPaused && TouchBegan();
        if (Input.GetKeyDown(KeyCode.Escape) || TouchControls.PausePressed || tap)
            SetPaused(!IsPaused);
    }

    private void LateUpdate()
    {
        // Slow-motion sequences put the time scale back themselves; keep it stopped, and
        // resume at the scale they set.
        if (!IsPaused) return;
        if (Time.timeScale > 0f) _resumeScale = Time.timeScale;
        Time.timeScale = 0f;
    }

    private void OnDestroy()
    {
        if (IsPaused) Time.timeScale = 1f;
        IsPaused = false;
        _closedFrame = -1;
    }

    private void SetPaused(bool paused)
    {
        IsPaused = paused;
        if (paused) _resumeScale = Time.timeScale;
        Time.timeScale = paused ? 0f : _resumeScale;
        if (!paused) _closedFrame = Time.frameCount;
        _overlay.SetActive(paused);
        Debug.Log(paused ? "[Pause] Game paused" : "[Pause] Game resumed");
    }

    private static bool TouchBegan()
    {
        for (int i = 0; i < Input.touchCount; i++)
            if (Input.GetTouch(i).phase == TouchPhase.Began) return true;
        return false;
    }
}
