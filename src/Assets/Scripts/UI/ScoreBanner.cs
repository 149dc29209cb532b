/*
 * Draws a bottom-of-screen scoreboard banner whose team names, scores, quarter label and clock are
 * bitmap-text textures in RawImage children over a framed background. Create parents it to a
 * canvas. Awake builds the frame and the six text children, so the setters work right after
 * Create. Each frame, Update reads the GameManager clock and quarter, redraws the clock only when
 * its text changes, and slides the banner up when a new quarter begins. Show, ShowAndHold and
 * Update share _hideAt, _hold and _showRoutine to decide when it slides back below the screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScoreBanner : MonoBehaviour
{
    private const float Width = 1240f;
    private const float Height = 288f;
    private const float BottomMargin = 20f;
    private const float SlideTime = 0.25f;

    [Header("Layout (fractions of the banner)")]
    [SerializeField] private float nameX = 0.055f;
    [SerializeField] private float scoreRightX = 0.95f;
    [SerializeField] private float row1Y = 0.72f;
    [SerializeField] private float row2Y = 0.475f;
    [SerializeField] private float stripY = 0.115f;
    [SerializeField] private float quarterX = 0.04f;
    [SerializeField] private float clockCenterX = 0.9298387f;

    [Header("Text Scale")]
    [SerializeField] private float bigScale = 7.5f;
    [SerializeField] private float stripScale = 4.5f;
    [SerializeField] private float clockScale = 3.75f;

    private static readonly Color NameYellow = new Color32(255, 214, 32, 255);

    private RectTransform _rt;
    private RawImage _name1;
    private RawImage _name2;
    private RawImage _score1;
    private RawImage _score2;
    private RawImage _quarter;
    private RawImage _clock;

    /// <summary>
    /// Holds the last clock string drawn, so the texture is rebuilt only when the displayed seconds
    /// change.
    /// </summary>
    private string _lastClock;
    private Coroutine _showRoutine;
    private float _hideAt;
    private bool _hold;
    /// <summary>
    /// Starts at 0, so the first quarter reported as 1 or more counts as new and shows the banner.
    /// </summary>
    private int _lastQuarter;

    /// <summary>
    /// The pivot is at the bottom, so -(288 + 20) = -308 puts the banner's top 20 units below the
    /// screen edge; the shown position is +20.
    /// </summary>
    private float HiddenY => -(Height + BottomMargin);

    public static ScoreBanner Create(Transform canvas)
    {
        // AddComponent runs Awake at once on this new active object, so the returned banner
        // already has its children. SetAsLastSibling draws it over the canvas's earlier children.
        var go = new GameObject("ScoreBanner", typeof(RectTransform));
        go.transform.SetParent(canvas, false);
        go.transform.SetAsLastSibling();
        return go.AddComponent<ScoreBanner>();
    }

    private void Awake()
    {
        _rt = (RectTransform)transform;
        _rt.anchorMin = _rt.anchorMax = new Vector2(0.5f, 0f);
        _rt.pivot = new Vector2(0.5f, 0f);
        _rt.sizeDelta = new Vector2(Width, Height);
        _rt.anchoredPosition = new Vector2(0f, HiddenY);

        var frame = gameObject.AddComponent<Image>();
        frame.raycastTarget = false;
        var sprite = Resources.Load<Sprite>("Sprites/UI/Scoreboard/ScoreBannerFrame");
        // A loaded sprite is sliced so its borders keep their size when stretched; the generated
        // fallback is drawn Simple.
        frame.sprite = sprite != null ? sprite : FallbackFrame();
        frame.type = sprite != null ? Image.Type.Sliced : Image.Type.Simple;

        _name1 = Line("Team1Name");
        _name2 = Line("Team2Name");
        _score1 = Line("Team1Score");
        _score2 = Line("Team2Score");
        _quarter = Line("Quarter");
        _clock = Line("Clock");
    }

    private RawImage Line(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        var img = go.AddComponent<RawImage>();
        img.raycastTarget = false;
        return img;
    }

    private static void SetText(RawImage img, string text, Color ink, float scale, float fx, float fy, float align)
    {
        // The font's pixel scale is scale / 4, rounded, at least 1: bigScale 7.5 gives 2, while
        // stripScale 4.5 and clockScale 3.75 give 1.
        var tex = PixelFont.Render(text, ink, Mathf.Max(1, Mathf.RoundToInt(scale / 4f)), img.texture as Texture2D);
        img.texture = tex;

        var rt = img.rectTransform;
        rt.anchorMin = rt.anchorMax = new Vector2(fx, fy);
        // align is the pivot's x: 0 grows text rightward from the anchor, 1 ends it at the anchor
        // (right-aligned scores), and 0.5 centres it (clock).
        rt.pivot = new Vector2(align, 0.5f);
        rt.sizeDelta = new Vector2(tex.width * scale, tex.height * scale);
        rt.anchoredPosition = Vector2.zero;
    }

    public void SetTeams(string team1, string team2)
    {
        SetText(_name1, team1, NameYellow, bigScale, nameX, row1Y, 0f);
        SetText(_name2, team2, NameYellow, bigScale, nameX, row2Y, 0f);
    }

    public void SetScores(int s1, int s2)
    {
        SetText(_score1, s1.ToString(), Color.white, bigScale, scoreRightX, row1Y, 1f);
        SetText(_score2, s2.ToString(), Color.white, bigScale, scoreRightX, row2Y, 1f);
    }

    public void SetQuarter(string label)
    {
        SetText(_quarter, label, Color.white, stripScale, quarterX, stripY, 0f);
    }

    private void Update()
    {
        var gm = GameManager.Instance;
        if (gm == null) return;

        float remaining = Mathf.Max(0f, gm.QuarterTimeRemaining);
        // Minutes and zero-padded seconds are both floored, so 125.7 s shows "2:05", and negatives
        // are clamped to "0:00".
        string clock = $"{Mathf.FloorToInt(remaining / 60f)}:{Mathf.FloorToInt(remaining % 60f):00}";
        if (clock != _lastClock)
        {
            _lastClock = clock;
            SetText(_clock, clock, NameYellow, clockScale, clockCenterX, stripY, 0.5f);
        }

        // A new quarter brings the banner up briefly.
        if (gm.CurrentQuarter != _lastQuarter && gm.CurrentQuarter >= 1)
        {
            _lastQuarter = gm.CurrentQuarter;
            SetQuarter(QuarterLabel(gm.CurrentQuarter));
            _hold = false;
            Show(3f);
        }

        // Hides only when not held, no slide is running, the timer has passed and the banner is
        // above its hidden spot, so a hide waits for a running show to finish.
        if (!_hold && _showRoutine == null && Time.time >= _hideAt && _rt.anchoredPosition.y > HiddenY)
            _showRoutine = StartCoroutine(Slide(HiddenY));
    }

    public static string QuarterLabel(int q)
    {
        switch (q)
        {
            case 1: return "1ST QUARTER";
            case 2: return "2ND QUARTER";
            case 3: return "3RD QUARTER";
            case 4: return "4TH QUARTER";
            default: return "OVERTIME";
        }
    }

    public void Show(float seconds)
    {
        // Max keeps a later deadline: Show(3) at 10 s, after one that set 20 s, still hides at 20
        // s.
        _hideAt = Mathf.Max(_hideAt, Time.time + seconds);
        if (_showRoutine != null) StopCoroutine(_showRoutine);
        _showRoutine = StartCoroutine(Slide(BottomMargin));
    }

    /// <summary>Slide the banner up and keep it there until the next quarter starts.</summary>
    public void ShowAndHold(string quarterLabel)
    {
        SetQuarter(quarterLabel);
        _hold = true;
        Show(0f);
    }

    private IEnumerator Slide(float targetY)
    {
        float startY = _rt.anchoredPosition.y;
        // Unscaled time keeps the slide moving when Time.timeScale is 0.
        for (float elapsed = 0f; elapsed < SlideTime; elapsed += Time.unscaledDeltaTime)
        {
            // Ease-out cubic
            float k = 1f - Mathf.Pow(1f - elapsed / SlideTime, 3f);
            // Halfway, at 0.125 s, k = 1 - 0.5³ = 0.875, so most of the distance is covered early.
            _rt.anchoredPosition = new Vector2(0f, Mathf.Lerp(startY, targetY, k));
            yield return null;
        }
        // The loop ends before k reaches 1, so the target is set exactly. Clearing _showRoutine
        // lets Update hide the banner again.
        _rt.anchoredPosition = new Vector2(0f, targetY);
        _showRoutine = null;
    }

    // Plain drawn frame used when the banner sprite isn't in Resources.
    private Sprite FallbackFrame()
    {
        // The texture is 248 × 58 pixels with point filtering, so it stays blocky when stretched
        // five times to banner size.
        int w = Mathf.RoundToInt(Width / 5f);
        int h = Mathf.RoundToInt(Height / 5f);
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;

        var pixels = new Color32[w * h];
        Color panelTop = new Color32(80, 210, 255, 235);
        Color panelBottom = new Color32(10, 90, 200, 235);
        // Rows count up from the bottom. The 17-row strip (30% of 58, rounded) therefore sits at
        // the bottom, under the quarter and clock text.
        int stripH = Mathf.RoundToInt(h * 0.3f);
        int clockLeft = Mathf.RoundToInt(w * (clockCenterX - 0.1f));
        int clockRight = Mathf.RoundToInt(w * (clockCenterX + 0.1f));

        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                Color c;
                // Checks run in order: outer black border, a light highlight on the top inner row
                // and left inner column, then the strip, a black separator at stripH, and the
                // panel gradient above.
                if (x == 0 || y == 0 || x == w - 1 || y == h - 1)
                {
                    c = Color.black;
                }
                else if (y == h - 2 || x == 1)
                {
                    c = new Color32(200, 245, 255, 255);
                }
                else if (y < stripH)
                {
                    c = Color.Lerp(new Color32(20, 140, 230, 255), new Color32(10, 80, 180, 255), 1f - (float)y / stripH);
                    if (y >= 2 && y < stripH - 2 && x >= clockLeft && x <= clockRight)
                    {
                        c = (x == clockLeft || x == clockRight || y == 2 || y == stripH - 3)
                            ? Color.black
                            : (Color)new Color32(10, 20, 50, 255);
                    }
                }
                else if (y == stripH)
                {
                    c = Color.black;
                }
                else
                {
                    c = Color.Lerp(panelBottom, panelTop, (float)(y - stripH) / (h - stripH));
                }
                pixels[y * w + x] = c;
            }
        }

        tex.SetPixels32(pixels);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 100f);
    }
}
