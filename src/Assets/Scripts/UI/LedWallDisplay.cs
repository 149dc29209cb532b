/*
 * Draws a clock and two three-digit scores as small pixel textures, and places them over a fixed
 * area of the CourtBackground sprite. Create finds that sprite and makes one Box for each readout:
 * a texture, its sprite and a pixel buffer. Art-pixel coordinates are turned into world positions
 * and scale so that one texture pixel covers one art pixel. Update redraws a box only when the
 * clock text or a score changes: Clear, then the digit drawing, then Apply, which uploads the
 * buffer. OnDestroy frees the generated textures and sprites.
 */
using UnityEngine;

/// <summary>
/// A clock + two scoreboards that live on the half wall of the court, built from
/// segment-style digits and placed by the court picture's art pixels.
/// </summary>
public class LedWallDisplay : MonoBehaviour
{
    // Empty wall space on the court picture (art pixels, CourtBackground.sprite).
    private static readonly Vector2 CourtArtSize = new Vector2(2962f, 1540f);
    /// <summary>
    /// These positions are in the CourtArtSize pixel space, with y counting down from the top of
    /// the picture.
    /// </summary>
    private const float WallCenterX = 1481f, WallCenterY = 729f;   // the empty wall
    private const float ScoreOffsetX = 330f;                       // scores either side of the clock (art px)

    private static readonly Color32 BezelColor = new Color32(52, 52, 64, 255);
    private static readonly Color32 FaceColor  = new Color32(8, 8, 12, 255);
    private static readonly Color32 ClockOn    = new Color32(255, 46, 32, 255);
    private static readonly Color32 ScoreOn    = new Color32(255, 176, 36, 255);
    /// <summary>
    /// Bit i of each entry lights segment i, using the numbering in DrawDigit: 0 is the top segment
    /// and 6 is the middle one.
    /// </summary>
    private static readonly int[] DigitSegs = { 0b111111, 0b000110, 0b1011011, 0b1001111, 0b1100110,
                                                0b1101101, 0b1111101, 0b0000111, 0b1111111, 0b1101111 };
    /// <summary>
    /// All sizes are in texture pixels.
    /// </summary>
    private const int DigitW = 22, DigitH = 40, Seg = 5, DigitGap = 6, ColonW = 6, Pad = 8, Bezel = 2;

    /// <summary>
    /// px is the CPU copy of the texture, with row 0 at the bottom. off is the dim colour used for
    /// unlit segments.
    /// </summary>
    private class Box
    {
        public Texture2D tex;
        public Sprite sprite;
        public Color32[] px;
        public Color32 on, off;
    }
    private Box _clock, _score1, _score2;
    private HideFlags _flags;

    /// <summary>Builds the display on CourtBackground; a preview is never saved.</summary>
    public static LedWallDisplay Create(bool preview = false)
    {
        GameObject bgGo = GameObject.Find("CourtBackground");
        SpriteRenderer bgSR = bgGo != null ? bgGo.GetComponent<SpriteRenderer>() : null;
        if (bgSR == null || bgSR.sprite == null)
        {
            Debug.LogWarning("[LedWall] CourtBackground missing — no wall display");
            return null;
        }

        GameObject go = new GameObject("LedWallDisplay");
        LedWallDisplay d = go.AddComponent<LedWallDisplay>();
        // HideAndDontSave keeps the preview objects, and the textures and sprites made from them,
        // out of the hierarchy and out of saved scenes.
        d._flags = preview ? HideFlags.HideAndDontSave : HideFlags.None;
        go.hideFlags = d._flags;
        d.Build(bgGo.transform, bgSR);

        if (preview)
        {
            // A preview shows a full quarter on the clock and 0–0.
            float q = GameSession.QuarterLength;
            // Uses the same minutes:seconds format as Update, so a 180 s quarter shows "3:00".
            d.DrawClock(d._clock, $"{Mathf.FloorToInt(q / 60f)}:{Mathf.FloorToInt(q % 60f):00}");
            d.DrawScore(d._score1, 0);
            d.DrawScore(d._score2, 0);
        }
        return d;
    }

    private void Build(Transform bg, SpriteRenderer bgSR)
    {
        Bounds b = bgSR.sprite.bounds;

        // Scales art pixels to the sprite's local bounds, flips y from top-down to bottom-up, and
        // then applies the background's transform.
        System.Func<float, float, Vector3> artToWorld = (x, y) => bg.TransformPoint(
            new Vector3(b.min.x + x / CourtArtSize.x * b.size.x,
                        b.max.y - y / CourtArtSize.y * b.size.y, 0f));

        // This is the world length of one art pixel. It becomes each box's scale, because its
        // sprite uses 1 pixel per unit.
        float artScale = (artToWorld(1f, 0f) - artToWorld(0f, 0f)).magnitude;

        // The score box is 8+8+3·22+2·6 = 94 px wide and the height is 8+8+40 = 56 px. The clock
        // is 100 px wide: a digit, a colon and two digits end at x = 92, which leaves 8 px of
        // padding.
        int cw = 100, dw = 2 * Pad + 3 * DigitW + 2 * DigitGap, h = 2 * Pad + DigitH;
        _clock  = MakeBox("Clock",      cw, h, ClockOn, artToWorld(WallCenterX,               WallCenterY), artScale, bgSR);
        _score1 = MakeBox("Team1Score", dw, h, ScoreOn, artToWorld(WallCenterX - ScoreOffsetX, WallCenterY), artScale, bgSR);
        _score2 = MakeBox("Team2Score", dw, h, ScoreOn, artToWorld(WallCenterX + ScoreOffsetX, WallCenterY), artScale, bgSR);

        Debug.Log($"[LedWall] Built on the half wall at {artToWorld(WallCenterX, WallCenterY)} ({artScale:F4} units/art px)");
    }

    private Box MakeBox(string name, int w, int h, Color32 on, Vector3 center, float scale, SpriteRenderer bgSR)
    {
        Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = _flags };

        GameObject go = new GameObject(name) { hideFlags = _flags };
        go.transform.SetParent(transform, false);
        // The box keeps the background's z. The sorting order one above it puts the box in front.
        go.transform.position = new Vector3(center.x, center.y, bgSR.transform.position.z);
        go.transform.localScale = new Vector3(scale, scale, 1f);
        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        // The pivot is centred, so the box is centred on the computed wall point.
        sr.sprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 1f);
        sr.sprite.hideFlags = _flags;
        sr.sortingLayerID = bgSR.sortingLayerID;
        sr.sortingOrder = bgSR.sortingOrder + 1;

        // px is allocated once and reused on every redraw.
        return new Box { tex = tex, sprite = sr.sprite, px = new Color32[w * h],
                         on = on, off = Dim(on) };
    }

    private void OnDestroy()
    {
        foreach (Box b in new[] { _clock, _score1, _score2 })
        {
            if (b == null) continue;
            // Destroy cannot be used outside play mode, so editor previews need DestroyImmediate.
            if (Application.isPlaying) { Destroy(b.sprite); Destroy(b.tex); }
            else { DestroyImmediate(b.sprite); DestroyImmediate(b.tex); }
        }
    }

    /// <summary>
    /// Keeps 14% of each channel plus a small floor. ClockOn (255,46,32) becomes (45,14,12) because
    /// the byte cast truncates.
    /// </summary>
    private static Color32 Dim(Color32 c) =>
        new Color32((byte)(c.r * 0.14f + 10), (byte)(c.g * 0.14f + 8), (byte)(c.b * 0.14f + 8), 255);

    private void Update()
    {
        GameManager gm = GameManager.Instance;
        // No GameManager means the wall simply keeps its last drawing.
        if (gm == null || _clock == null) return;

        // Negative time is clamped, so the clock stops at 0:00. At 125.7 s it reads "2:05".
        float s = Mathf.Max(0f, gm.QuarterTimeRemaining);
        string clk = $"{Mathf.FloorToInt(s / 60f)}:{Mathf.FloorToInt(s % 60f):00}";
        if (clk != _lastClock) { _lastClock = clk; DrawClock(_clock, clk); }
        if (gm.Team1Score != _last1) { _last1 = gm.Team1Score; DrawScore(_score1, _last1); }
        if (gm.Team2Score != _last2) { _last2 = gm.Team2Score; DrawScore(_score2, _last2); }
    }

    /// <summary>
    /// The -1 and null starting values differ from any real reading, so the first Update draws all
    /// three boxes.
    /// </summary>
    private int _last1 = -1, _last2 = -1;
    private string _lastClock;

    // ---- drawing ----

    private void DrawClock(Box box, string clock)
    {
        Clear(box);
        string[] parts = clock.Split(':');
        int x = Pad;
        // Only the last minutes character is drawn, because the box has room for one minutes
        // digit. An empty minutes part shows an unlit digit.
        DrawDigit(box, x, parts[0].Length > 0 ? parts[0][parts[0].Length - 1] - '0' : -1);
        x += DigitW + 3;
        // colon: two dots
        FillRect(box, x, Pad + 11, Seg, Seg, box.on);
        FillRect(box, x, Pad + 24, Seg, Seg, box.on);
        x += Seg + 4;
        // Seconds always have two characters because of the ":00" format.
        DrawDigit(box, x, int.Parse(parts[1][0].ToString()));
        DrawDigit(box, x + DigitW + DigitGap, int.Parse(parts[1][1].ToString()));
        Apply(box);
    }

    private void DrawScore(Box box, int score)
    {
        Clear(box);
        // Scores are kept within 0–999 so they fit the three slots.
        string s = Mathf.Clamp(score, 0, 999).ToString();
        for (int i = 0; i < 3; i++)
        {
            // Right-aligns the number. For a score of 7, slots 0 and 1 get −2 and −1 and are drawn
            // unlit, and slot 2 shows 7.
            int digit = i - (3 - s.Length);
            DrawDigit(box, Pad + i * (DigitW + DigitGap), digit >= 0 ? s[digit] - '0' : -1);
        }
        Apply(box);
    }

    private void Clear(Box box)
    {
        int bw = box.tex.width, bh = box.tex.height;
        for (int y = 0; y < bh; y++)
            for (int x = 0; x < bw; x++)
                box.px[y * bw + x] = (x < Bezel || y < Bezel || x >= bw - Bezel || y >= bh - Bezel) ? BezelColor : FaceColor;
    }

    // Seven-segment digit; y counts down from the top of the box.
    private void DrawDigit(Box box, int x, int digit)
    {
        // Any value outside 0–9 gives a mask of 0, so all seven segments are drawn in the dim
        // colour.
        int segs = (digit >= 0 && digit <= 9) ? DigitSegs[digit] : 0;
        int y = Pad;
        void Segment(int bit, int sx, int sy, int sw, int sh)
        {
            FillRect(box, x + sx, y + sy, sw, sh, (segs & (1 << bit)) != 0 ? box.on : box.off);
        }
        int mid = DigitH / 2, gap = 2;
        // 40/2 − 2 − 2 = 16. The upper verticals span y 3–18 and the lower ones y 21–36.
        int seg_h = mid - gap - 2;                           // length of a vertical segment
        const int inset = 3, inner = 15;                     // horizontal segments' start and length
        Segment(0, inset, 0, inner, Seg);                   // top
        Segment(1, DigitW - Seg, inset, Seg, seg_h);        // top-right
        Segment(2, DigitW - Seg, mid + 1, Seg, seg_h);      // bottom-right
        Segment(3, inset, DigitH - Seg, inner, Seg);        // bottom
        Segment(4, 0, mid + 1, Seg, seg_h);                 // bottom-left
        Segment(5, 0, inset, Seg, seg_h);                   // top-left
        Segment(6, inset, mid - gap, inner, Seg);           // middle
    }

    private static void FillRect(Box box, int x, int y, int w, int h, Color32 c)
    {
        int bw = box.tex.width, bh = box.tex.height;
        for (int yy = y; yy < y + h; yy++)
            for (int xx = x; xx < x + w; xx++)
                if (xx >= 0 && xx < bw && yy >= 0 && yy < bh)
                    box.px[(bh - 1 - yy) * bw + xx] = c;     // texture rows count from the bottom
    }

    /// <summary>
    /// The pixel buffer is uploaded without mipmaps, which matches the texture being created with
    /// none.
    /// </summary>
    private static void Apply(Box box) { box.tex.SetPixels32(box.px); box.tex.Apply(false); }
}
