using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Phone / tablet controls that mirror the gamepad's verbs.
//
//   Left thumb    floating stick   move / dribble
//   Right side    fixed action buttons; the label shows what the button WILL do
//                   SHOOT       JUMP without the ball; DUNK while TURBO is held
//                               and a dunk is possible
//                   PASS        CALL without the ball
//                   STEAL       DUNK when your team has the ball
//                   TURBO       hold = burst
//                   SWITCH      switch player (vs CPU only)
//                   II          pause
//
// Runs as a DefaultExecutionOrder(-500) component that adds itself to the court scene
// on boot (a RuntimeInitializeOnLoad hook). Set PlayerPrefs int TouchControls.EditorPref
// to 1 in the editor to exercise it there.
[DefaultExecutionOrder(-500)]
public class TouchControls : MonoBehaviour
{
    public const string EditorPref = "HBCUJam.ShowTouchControls"; // 1 = on in the editor

    public static bool Enabled =>
        Application.isMobilePlatform ||
        (Application.isEditor && PlayerPrefs.GetInt(EditorPref, 0) == 1);

    // -------- query API --------

    public static bool Pressed(PadInput.Button b)  => _active && _pressed[(int)b];
    public static bool Released(PadInput.Button b) => _active && _released[(int)b];
    public static bool Held(PadInput.Button b)     => _active && _held[(int)b];

    public static Vector2 Move => _active ? _move : Vector2.zero;
    public static bool PausePressed { get; private set; }

    /// <summary>
    /// Indexed by (int)PadInput.Button, so the length must cover every button value used with Press
    /// and Release.
    /// </summary>
    static readonly bool[] _held = new bool[7], _pressed = new bool[7], _released = new bool[7];
    static Vector2 _move;
    static bool _active;
    static int _frame = -1;
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Boot()
    {
        SceneManager.sceneLoaded += (s, _) => AddTo(s);
        AddTo(SceneManager.GetActiveScene());
    }
    static void AddTo(Scene s)
    {
        // This runs on every scene load, so queries stay off until Start of a fresh instance turns
        // them back on.
        _active = false;                                   // queries read nothing until the controls are built
        // The object is not kept across loads, so it dies with the court and OnDestroy clears the
        // held state.
        if (!Enabled || s.name != "GameCourt" || FindAnyObjectByType<TouchControls>() != null) return;
        new GameObject("TouchControls").AddComponent<TouchControls>();
    }

    // -------- layout --------

    const float StickRadius = 150, KnobRadius = 70, StickDead = 0.3f;
    /// <summary>
    /// The order must match PadLabels, PadPos, PadRadius, PadColor and the six-slot arrays. Pause
    /// and Switch must stay last, because Build treats every index from Pause upward as a top pad.
    /// </summary>
    enum Pad { Shoot, Pass, Steal, Turbo, Pause, Switch }

    static readonly string[] PadLabels = { "SHOOT", "PASS", "STEAL", "TURBO", "II", "SWITCH" };
    // Offsets from each pad's corner anchor, in canvas units.
    static readonly Vector2[] PadPos =
    {
        new(-135, 345),   // SHOOT   top
        new(-115, 105),   // PASS    middle
        new(-370, 320),   // STEAL   upper left
        new(-330, 105),   // TURBO   lower left
        new( 90, -190),   // PAUSE   top left corner
        new(-120, -190),  // SWITCH  top right corner
    };
    static readonly float[] PadRadius = { 125, 100, 95, 95, 55, 70 };
    static readonly Color[] PadColor =
    {
        new(0.95f, 0.45f, 0.10f),   // SHOOT    hoop orange
        new(0.20f, 0.55f, 1.00f),   // PASS     blue
        new(0.85f, 0.20f, 0.25f),   // STEAL    red
        new(1.00f, 0.75f, 0.10f),   // TURBO    bright yellow
        new(0.30f, 0.30f, 0.35f),   // PAUSE    grey
        new(0.30f, 0.30f, 0.35f),   // SWITCH   grey
    };

    // -------- runtime UI --------

    RectTransform _root, _stickBase, _knob;
    readonly Image[] _padImg = new Image[6];
    readonly Text[] _padText = new Text[6];
    readonly RectTransform[] _padRect = new RectTransform[6];
    readonly int[] _padFinger = { -1, -1, -1, -1, -1, -1 };
    int _stickFinger = -1;
    Vector2 _stickOrigin;
    bool _shootIsJump;  // which of the two shoot paths this touch owns until release

    void Start()
    {
        // _active is set only after Build, so queries never see a half-built layout.
        Build();
        _active = true;
    }
    void OnDestroy()
    {
        _active = false;
        _move = Vector2.zero;                              // the next court starts with nothing held
        System.Array.Clear(_held, 0, _held.Length);
    }

    // Raw Input touches, gathered once per frame.
    readonly List<Finger> _fingers = new();

    void Build()
    {
        _root = MenuUI.Canvas("TouchControlsCanvas", 400);
        // Touches are read from Input directly, so this canvas must not block clicks meant for
        // other UI.
        _root.GetComponent<GraphicRaycaster>().enabled = false;  // raw touches; don't eat EventSystem clicks
        RectTransform safe = SafeArea(_root);

        _stickBase = Circle(safe, "StickBase", StickRadius * 2, new Color(1, 1, 1, 0.18f));
        _knob = Circle(_stickBase, "Knob", KnobRadius * 2, new Color(1, 1, 1, 0.45f));
        _stickBase.gameObject.SetActive(false);

        for (int i = 0; i < PadLabels.Length; i++)
        {
            bool top = i >= (int)Pad.Pause;
            // Only Pause gets anchor x = 0 (left edge). Switch keeps x = 1 with the other
            // right-side pads.
            bool right = i == (int)Pad.Pause;

            // Pause hangs off the top-left corner, Switch off the top-right, the rest off
            // the bottom-right. Each pad gets a bigger dark backing circle behind the
            // coloured, fading centre so it reads as a bold button.
            RectTransform back = Circle(safe, PadLabels[i] + "Back", PadRadius[i] * 2 + 14,
                new Color(0, 0, 0, 0.45f));
            back.anchorMax = back.anchorMin = new Vector2(right ? 0 : 1, top ? 1f : 0);
            back.anchoredPosition = PadPos[i];

            RectTransform c = Circle(back, PadLabels[i], PadRadius[i] * 2, Faded(PadColor[i]));
            _padRect[i] = c;
            _padImg[i] = c.GetComponent<Image>();
            _padText[i] = MenuUI.Label(c, PadLabels[i], i == (int)Pad.Shoot ? 40 : 30, Color.white,
                Vector2.zero, new Vector2(PadRadius[i] * 2, 60), TextAnchor.MiddleCenter);
            _padText[i].fontStyle = FontStyle.Bold;

            Outline o = _padText[i].gameObject.AddComponent<Outline>();
            o.effectColor = new Color(0, 0, 0, 0.8f);
            o.effectDistance = new Vector2(2, -2);
        }
    }

    // Buttons live inside the device safe area so notches and rounded corners don't swallow them.
    static RectTransform SafeArea(RectTransform root)
    {
        RectTransform sa = new GameObject("SafeArea", typeof(RectTransform)).GetComponent<RectTransform>();
        sa.SetParent(root, false);
        Rect r = Screen.safeArea;
        // Safe area in pixels as anchor fractions. For example, a 100 px notch on a 2400 px wide
        // screen gives anchorMin.x ≈ 0.042.
        sa.anchorMin = new Vector2(r.xMin / Screen.width, r.yMin / Screen.height);
        sa.anchorMax = new Vector2(r.xMax / Screen.width, r.yMax / Screen.height);
        sa.offsetMin = sa.offsetMax = Vector2.zero;
        return sa;
    }

    // -------- per-frame: record queries then read touches --------

    void ReadFingers()
    {
        _fingers.Clear();
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            _fingers.Add(new Finger { id = t.fingerId, pos = t.position, phase = t.phase });
        }

        // Mouse-as-finger in the editor so the layout can be checked without a device.
        if (_fingers.Count == 0 && Application.isEditor && !Input.touchSupported)
        {
            // Mouse input uses finger id 99.
            if (Input.GetMouseButtonDown(0)) _fingers.Add(new Finger { id = 99, pos = Input.mousePosition, phase = TouchPhase.Began });
            else if (Input.GetMouseButton(0)) _fingers.Add(new Finger { id = 99, pos = Input.mousePosition, phase = TouchPhase.Moved });
            else if (Input.GetMouseButtonUp(0)) _fingers.Add(new Finger { id = 99, pos = Input.mousePosition, phase = TouchPhase.Ended });
        }
    }

    /// <summary>
    /// Running at execution order -500 records this frame's presses before default-order scripts
    /// query them in the same frame.
    /// </summary>
    void Update()
    {
        // Gather once per frame.
        if (_frame == Time.frameCount) return;
        _frame = Time.frameCount;

        // Pressed, Released and PausePressed last exactly one frame; they are cleared here before
        // any new touch is read.
        System.Array.Clear(_pressed, 0, _pressed.Length);
        System.Array.Clear(_released, 0, _released.Length);
        PausePressed = false;

        bool live = !PauseMenu.IsPaused && !ControlsPanel.IsOpen;
        if (_root.gameObject.activeSelf != live)
            _root.gameObject.SetActive(live);
        // While paused, fingers are not read, so everything is released now rather than left held
        // under the menu.
        if (!live) { ReleaseAll(); return; }

        // Switch is only offered against the CPU.
        _padRect[(int)Pad.Switch].parent.gameObject.SetActive(GameSettings.Instance == null ||
            GameSettings.Instance.mode == GameSettings.Mode.VsCPU);

        ReadFingers();

        foreach (Finger f in _fingers)
        {
            // Stationary and Moved touches on a pad do nothing, so a pad stays held until its
            // finger lifts, even if the finger slides off it.
            bool up = f.phase == TouchPhase.Ended || f.phase == TouchPhase.Canceled;
            if (f.phase == TouchPhase.Began) FingerDown(f);
            else if (f.id == _stickFinger) { if (up) EndStick(); else DragStick(f.pos); }
            else if (up) FingerUp(f.id);
        }
        // With no touches at all, every pad and the stick are released.
        if (_fingers.Count == 0)
            ReleaseAll();   // TouchPhase events can be dropped (focus change); never strand a button

        Refresh();
    }

    void FingerDown(Finger f)
    {
        int p = HitPad(f.pos);
        if (p >= 0) { _padFinger[p] = f.id; PadDown((Pad)p); return; }

        // A touch on the left 55% of the screen that misses the buttons places the stick
        // right under the thumb.
        if (_stickFinger < 0 && f.pos.x < Screen.width * 0.55f)
        {
            _stickFinger = f.id;
            _stickOrigin = f.pos;
            _stickBase.gameObject.SetActive(true);
            _stickBase.position = f.pos;
            DragStick(f.pos);
        }
    }
    void FingerUp(int id)
    {
        for (int i = 0; i < _padFinger.Length; i++)
            if (_padFinger[i] == id) { _padFinger[i] = -1; PadUp((Pad)i); }
    }
    void ReleaseAll()
    {
        for (int i = 0; i < _padFinger.Length; i++)
            if (_padFinger[i] >= 0) { _padFinger[i] = -1; PadUp((Pad)i); }
        if (_stickFinger >= 0) EndStick();
    }

    int HitPad(Vector2 screen)
    {
        float scale = _root.GetComponent<Canvas>().scaleFactor;
        for (int i = 0; i < _padRect.Length; i++)
        {
            if (!_padRect[i].gameObject.activeInHierarchy) continue;
            // 20% bigger than the visible pad, so a thumb just off the edge still counts.
            float r = PadRadius[i] * 1.2f * scale;
            if (((Vector2)_padRect[i].position - screen).sqrMagnitude < r * r) return i;
        }
        return -1;
    }

    void DragStick(Vector2 pos)
    {
        float scale = _root.GetComponent<Canvas>().scaleFactor;
        float radius = StickRadius * scale;
        Vector2 d = pos - _stickOrigin;
        if (d.magnitude > radius)
        {
            // Example at scale 1: with the thumb 200 px right of the origin, the origin moves 50
            // px right and d becomes 150.
            _stickOrigin = pos - d.normalized * radius;   // drag the base after the thumb
            _stickBase.position = _stickOrigin;
            d = pos - _stickOrigin;
        }
        // Divided by scale because d is in pixels and the knob is placed in canvas units.
        _knob.anchoredPosition = d / scale;
        Vector2 v = d / radius;
        _move = new Vector2(Snap(v.x), Snap(v.y));
    }
    void EndStick()
    {
        _stickFinger = -1;
        _move = Vector2.zero;
        _stickBase.gameObject.SetActive(false);
    }
    /// <summary>
    /// The stick is digital per axis. 0.31 gives 1 and 0.3 gives 0, and a diagonal gives (1, 1),
    /// not a unit vector.
    /// </summary>
    static float Snap(float v) => v > StickDead ? 1 : v < -StickDead ? -1 : 0;

    void PadDown(Pad p)
    {
        PlayerController me = MyPlayer();
        bool has = me != null && me.HasBall;
        switch (p)
        {
            case Pad.Shoot:
                // The action is chosen at press time. TURBO must already be held when SHOOT goes
                // down to get a dunk.
                _shootIsJump = !has;
                if (!has) { Press(PadInput.Button.Jump); break; }
                if (_held[(int)PadInput.Button.Turbo] && me.CanDunk) { Press(PadInput.Button.Dunk); _shootIsJump = true; }
                else Press(PadInput.Button.Shoot);
                break;
            case Pad.Pass:  Press(PadInput.Button.Pass); break;
            // Which button STEAL sends depends on possession at press time, so PadUp releases
            // both.
            case Pad.Steal: Press(MyTeamHasBall() ? PadInput.Button.Dunk : PadInput.Button.Steal); break;
            case Pad.Turbo: Press(PadInput.Button.Turbo); break;
            case Pad.Switch: Press(PadInput.Button.Switch); break;
            case Pad.Pause: PausePressed = true; break;
        }
    }
    void PadUp(Pad p)
    {
        switch (p)
        {
            // Releasing Dunk as well is harmless when it wasn't pressed, because Release only
            // reports buttons that are held. The dunk path sets _shootIsJump, so Shoot is never
            // released after a dunk.
            case Pad.Shoot: Release(_shootIsJump ? PadInput.Button.Jump : PadInput.Button.Shoot); Release(PadInput.Button.Dunk); break;
            case Pad.Pass:  Release(PadInput.Button.Pass); break;
            case Pad.Steal: Release(PadInput.Button.Dunk); Release(PadInput.Button.Steal); break;
            case Pad.Turbo: Release(PadInput.Button.Turbo); break;
            case Pad.Switch: Release(PadInput.Button.Switch); break;
        }
    }

    static void Press(PadInput.Button b)   { _pressed[(int)b] = true; _held[(int)b] = true; }
    /// <summary>
    /// A release is reported only for a held button, so releasing twice, or releasing a button
    /// never pressed, gives no Released event.
    /// </summary>
    static void Release(PadInput.Button b) { if (_held[(int)b]) { _held[(int)b] = false; _released[(int)b] = true; } }

    // -------- screen state --------

    static PlayerController MyPlayer()
    {
        foreach (PlayerController p in Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
            if (p.ControlSlot == 1 && p.IsActivePlayer) return p;
        return null;
    }
    static bool MyTeamHasBall()
    {
        PlayerController me = MyPlayer();
        BasketballController bc = FindAnyObjectByType<BasketballController>();
        return me != null && bc != null && bc.Holder != null && bc.Holder.TeamIndex == me.TeamIndex;
    }

    void Refresh()
    {
        PlayerController me = MyPlayer();
        bool has = me != null && me.HasBall;
        bool teamHasBall = MyTeamHasBall();
        // This label must follow the same rules as the Shoot case in PadDown, or the button will
        // show one action and do another.
        _padText[(int)Pad.Shoot].text = !has ? "JUMP"
            : _held[(int)PadInput.Button.Turbo] && me.CanDunk ? "DUNK" : "SHOOT";
        _padText[(int)Pad.Pass].text = has ? "PASS" : "CALL";
        _padText[(int)Pad.Steal].text = teamHasBall ? "DUNK" : "STEAL";

        // Pads under a finger light up; the rest stay faded.
        for (int i = 0; i < _padImg.Length; i++)
        {
            Color c = PadColor[i];
            _padImg[i].color = _padFinger[i] >= 0 ? new Color(c.r, c.g, c.b, 0.85f) : Faded(c);
        }
    }

    static Color Faded(Color c) => new(c.r * 0.8f, c.g * 0.8f, c.b * 0.8f, 0.6f);

    static RectTransform Circle(Transform parent, string name, float size, Color c)
    {
        Image img = MenuUI.Box(parent, name, c, new Vector2(size, size), Vector2.zero);
        img.sprite = CircleSprite();
        img.raycastTarget = false;
        return img.rectTransform;
    }

    static Sprite CircleSprite()
    {
        if (_circle != null) return _circle;
        const int n = 128;
        Texture2D tex = new(n, n, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        Color32[] px = new Color32[n * n];
        for (int y = 0; y < n; y++)
        for (int x = 0; x < n; x++)
        {
            // Anti-aliased edge; a brighter rim around a slightly see-through centre.
            float r = Mathf.Sqrt(Mathf.Pow((x + 0.5f) / n * 2 - 1, 2) + Mathf.Pow((y + 0.5f) / n * 2 - 1, 2));
            // r is in half-widths, so one pixel equals 1/64. Alpha ramps from 0 at r = 1 to full
            // one pixel inside.
            float a = Mathf.Clamp01((1 - r) * n * 0.5f);
            // The outer 14% of the radius is the opaque rim, and the centre is at 75% alpha.
            float fill = r > 0.86f ? 1 : 0.75f;
            px[y * n + x] = new Color32(255, 255, 255, (byte)(255 * a * fill));
        }
        tex.SetPixels32(px);
        tex.Apply();
        // Using n pixels per unit makes the sprite one unit wide. It is built once and cached for
        // all circles.
        return _circle = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
    }
    static Sprite _circle;

    struct Finger { public int id; public Vector2 pos; public TouchPhase phase; }
}
