using UnityEngine;

/// <summary>
/// A 5x7 bitmap font drawn into a texture: the scorebug's names, scores, quarter and clock.
/// Each font pixel is pixelScale x pixelScale texels, with one font pixel between letters,
/// on a clear background. Lower case draws as upper case; unknown characters as spaces.
/// </summary>
public static class PixelFont
{
    private const int GlyphW = 5;
    private const int GlyphH = 7;
    private const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ:&.-'!+/?";

    // One glyph per character of Chars: seven rows, top first, two hex digits each
    // (bit 4 = leftmost pixel).
    private static readonly string[] Glyphs =
    {
        "0E11131519110E", "040C040404040E", "0E11010204081F", "1E01010E01011E", "02060A121F0202", "1F101E0101110E",
        "0608101E11110E", "1F010204080808", "0E11110E11110E", "0E11110F01020C", "0E11111F111111", "1E11111E11111E",
        "0E11101010110E", "1E11111111111E", "1F10101E10101F", "1F10101E101010", "0E11101711110F", "1111111F111111",
        "0E04040404040E", "0702020202120C", "11121418141211", "1010101010101F", "111B1515111111", "11111915131111",
        "0E11111111110E", "1E11111E101010", "0E11111115120D", "1E11111E141211", "0F10100E01011E", "1F040404040404",
        "1111111111110E", "11111111110A04", "1111111515150A", "11110A040A1111", "11110A04040404", "1F01020408101F",
        "000C0C000C0C00", "0C12140815120D", "00000000000C0C", "0000001F000000", "0C040800000000", "04040404040004",
        "0004041F040400", "01010204081010", "0E110102040004",
    };

    /// <summary>Draws text in ink. Pass the previous result as reuse to redraw into it.</summary>
    public static Texture2D Render(string text, Color ink, int pixelScale, Texture2D reuse)
    {
        text = (text ?? "").ToUpperInvariant();
        int s = Mathf.Max(1, pixelScale);
        int w = Mathf.Max(1, (text.Length * (GlyphW + 1) - 1) * s);
        int h = GlyphH * s;

        Texture2D tex = reuse;
        if (tex == null)
            tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        else if (tex.width != w || tex.height != h)
            tex.Reinitialize(w, h);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;

        var pixels = new Color32[w * h];   // clear
        Color32 c = ink;
        for (int i = 0; i < text.Length; i++)
        {
            int g = Chars.IndexOf(text[i]);
            if (g < 0) continue;
            for (int row = 0; row < GlyphH; row++)
            {
                int bits = System.Convert.ToInt32(Glyphs[g].Substring(row * 2, 2), 16);
                for (int col = 0; col < GlyphW; col++)
                {
                    if ((bits & (1 << (GlyphW - 1 - col))) == 0) continue;
                    int x0 = (i * (GlyphW + 1) + col) * s;
                    int y0 = (GlyphH - 1 - row) * s;   // texture rows run bottom-up
                    for (int y = y0; y < y0 + s; y++)
                        for (int x = x0; x < x0 + s; x++)
                            pixels[y * w + x] = c;
                }
            }
        }
        tex.SetPixels32(pixels);
        tex.Apply();
        return tex;
    }
}
