/*
 * Builds a 32x64 point-filtered RGBA texture of a player by painting rectangles and single pixels
 * onto a cleared canvas, part by part from head down to shoes. Each call overwrites what is
 * already there, so the drawing order decides which parts cover which. A 4x6 digit font prints the
 * number on the chest, and an optional mirror runs just before Apply sends the pixels to the GPU.
 */
using UnityEngine;

/// <summary>
/// Generates pixel art sprites for basketball players at runtime.
/// Creates head, torso, arms, and legs as a composite sprite.
/// </summary>
public static class PlayerSpriteGenerator
{
    public static Texture2D GeneratePlayerTexture(Color jerseyColor, Color shortsColor, int playerNumber, bool facingRight = true)
    {
        int w = 32; // width in pixels
        int h = 64; // height in pixels
        // Unity counts texture rows from the bottom, so y 0 is the shoe soles and y 63 is the top
        // of the hair; the false argument means no mipmaps are made.
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point; // Pixel art - no smoothing
        // Every pixel is first set to clear so any area no body part covers stays transparent in
        // the sprite.
        Color transparent = Color.clear;

        // Fill with transparent
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
                tex.SetPixel(x, y, transparent);

        // Skin color
        Color skin = new Color(0.6f, 0.4f, 0.25f);

        // --- HEAD (10x10 at top) ---
        // Face
        Color featureColor = Color.black;
        // White is also reused for the socks further down.
        Color numberColor = Color.white;

        // The head covers x 11-20 and y 52-61; the hair drawn next covers y 60-63, so it replaces
        // the head's top two rows.
        FillRect(tex, 11, 52, 10, 10, skin); // head block
        // Hair
        FillRect(tex, 11, 60, 10, 4, featureColor);
        // Eyes
        tex.SetPixel(13, 57, featureColor);
        // Eyes sit on row 57, five columns apart at x 13 and x 18.
        tex.SetPixel(18, 57, featureColor);
        // Mouth
        tex.SetPixel(14, 54, featureColor);
        tex.SetPixel(15, 54, featureColor);
        tex.SetPixel(16, 54, featureColor);
        // Neck
        FillRect(tex, 14, 47, 4, 5, skin);

        // --- TORSO / JERSEY (16x17) ---
        FillRect(tex, 8, 30, 16, 17, jerseyColor);
        // Jersey border detail
        Outline(tex, 8, 30, 16, 17, Color.black);
        // Player number on chest
        DrawNumber(tex, playerNumber, 13, 35, numberColor);

        // --- ARMS (4x12 each side) ---
        // Left arm
        FillRect(tex, 4, 32, 4, 12, skin);
        // Right arm
        FillRect(tex, 24, 32, 4, 12, skin);
        // Left hand
        FillRect(tex, 3, 27, 5, 5, skin);

        // --- SHORTS (16x10) ---
        FillRect(tex, 8, 20, 16, 10, shortsColor);
        // The outline goes over the fill. The jersey-colored stripe painted next covers rows
        // 20-21, so it replaces the outline's bottom edge.
        Outline(tex, 8, 20, 16, 10, Color.black);
        // Shorts stripe
        FillRect(tex, 8, 20, 16, 2, jerseyColor);

        // --- LEGS (6x14 each side) ---
        // Left leg
        FillRect(tex, 9, 6, 6, 14, skin);
        // Right leg
        FillRect(tex, 17, 6, 6, 14, skin);
        // Socks
        FillRect(tex, 9, 6, 6, 4, numberColor);
        // The socks overwrite the bottom four rows (y 6-9) of each leg drawn just above.
        FillRect(tex, 17, 6, 6, 4, numberColor);

        // --- SHOES (shoes - 7x6) ---
        Color shoeColor = Color.black;
        // Shoes fill y 0-5 directly under the legs, which start at y 6. Each shoe is 7 wide
        // against a 6-wide leg.
        FillRect(tex, 8, 0, 7, 6, shoeColor);
        FillRect(tex, 17, 0, 7, 6, shoeColor);
        // Shoe tread
        FillRect(tex, 9, 2, 3, 2, new Color(0.3f, 0.3f, 0.3f));
        // Grey tread on rows 2-3 inside each shoe, drawn after the black fill so it shows through.
        FillRect(tex, 18, 2, 3, 2, new Color(0.3f, 0.3f, 0.3f));

        // Mirroring happens before Apply so it works on the pixel data still being edited. The
        // single hand at x 3-7 ends up at x 24-28 after the flip.
        if (!facingRight) FlipH(tex);

        // Apply uploads all the SetPixel changes. Without it the texture would not show the
        // drawing.
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Each pixel is checked against the texture bounds, so a rectangle partly outside is drawn
    /// only where it overlaps. A width or height of zero or less draws nothing.
    /// </summary>
    private static void FillRect(Texture2D tex, int x, int y, int w, int h, Color c)
    {
        for (int px = x; px < x + w; px++)
            for (int py = y; py < y + h; py++)
                if (px >= 0 && px < tex.width && py >= 0 && py < tex.height)
                    tex.SetPixel(px, py, c);
    }

    /// <summary>
    /// Draws a one-pixel frame. The four corners are written by both loops, and no bounds check is
    /// made here.
    /// </summary>
    private static void Outline(Texture2D tex, int x, int y, int w, int h, Color c)
    {
        for (int px = x; px < x + w; px++)
        {
            tex.SetPixel(px, y, c);
            tex.SetPixel(px, y + h - 1, c);
        }
        for (int py = y; py < y + h; py++)
        {
            tex.SetPixel(x, py, c);
            tex.SetPixel(x + w - 1, py, c);
        }
    }

    /// <summary>
    /// Prints the decimal digits left to right, advancing 5 pixels (4 wide plus a 1-pixel gap). For
    /// 23, '2' covers x 13-16 and '3' covers x 18-21.
    /// </summary>
    private static void DrawNumber(Texture2D tex, int number, int x, int y, Color c)
    {
        string num = number.ToString();
        int startX = x;
        foreach (char d in num)
        {
            // A character other than 0-9 gives a value outside that range. For example, '-' gives
            // -3, which GetPattern turns into a solid block.
            int digit = d - '0';
            DrawDigit(tex, digit, startX, y, c);
            startX += 5; // next digit position
        }
    }

    private static void DrawDigit(Texture2D tex, int d, int x, int y, Color c)
    {
        // Simple 4x6 pixel font for digits 0-9
        bool[,] pattern = GetPattern(d);
        // Pattern row 0 is the top of the glyph, so rows are written at y + (5 - row). With y 35,
        // row 0 lands on y 40 and row 5 on y 35.
        for (int row = 0; row < 6; row++)
            for (int col = 0; col < 4; col++)
                if (pattern[row, col])
                    tex.SetPixel(x + col, y + (5 - row), c);
    }

    /// <summary>
    /// Returns a new 6x4 grid on every call, stored top row first. Any value outside 0-9 gets a
    /// fully filled block.
    /// </summary>
    private static bool[,] GetPattern(int d)
    {
        switch (d)
        {
            case 0: return new bool[,] {
                {true,true,true,true},{true,false,false,true},
                {true,false,false,true},{true,false,false,true},
                {true,false,false,true},{true,true,true,true}
            };
            case 1: return new bool[,] {
                {false,true,true,false},{false,false,true,false},
                {false,false,true,false},{false,false,true,false},
                {false,false,true,false},{false,true,true,true}
            };
            case 2: return new bool[,] {
                {true,true,true,true},{false,false,false,true},
                {false,true,true,true},{true,false,false,false},
                {true,false,false,false},{true,true,true,true}
            };
            case 3: return new bool[,] {
                {true,true,true,false},{false,false,true,false},
                {false,true,true,false},{false,false,true,false},
                {false,false,true,false},{true,true,true,false}
            };
            case 4: return new bool[,] {
                {true,false,true,false},{true,false,true,false},
                {true,true,true,true},{false,false,true,false},
                {false,false,true,false},{false,false,true,false}
            };
            case 5: return new bool[,] {
                {true,true,true,true},{true,false,false,false},
                {true,true,true,false},{false,false,true,false},
                {false,false,true,false},{true,true,true,false}
            };
            case 6: return new bool[,] {
                {false,true,true,false},{true,false,false,false},
                {true,true,true,false},{true,false,true,false},
                {true,false,true,false},{false,true,true,false}
            };
            case 7: return new bool[,] {
                {true,true,true,true},{false,false,true,false},
                {false,false,true,false},{false,true,false,false},
                {false,true,false,false},{false,true,false,false}
            };
            case 8: return new bool[,] {
                {false,true,true,false},{true,false,false,true},
                {false,true,true,false},{true,false,false,true},
                {true,false,false,true},{false,true,true,false}
            };
            case 9: return new bool[,] {
                {false,true,true,false},{true,false,true,false},
                {true,false,true,false},{false,true,true,true},
                {false,false,true,false},{false,true,false,false}
            };
            default: return new bool[,] {
                {true,true,true,true},{true,true,true,true},
                {true,true,true,true},{true,true,true,true},
                {true,true,true,true},{true,true,true,true}
            };
        }
    }

    private static void FlipH(Texture2D tex)
    {
        int w = tex.width;
        int h = tex.height;
        for (int y = 0; y < h; y++)
        {
            // Each row swaps column x with w-1-x. Stopping at w/2 swaps each pair once: with w 32,
            // columns 0-15 trade places with 31-16. The temp holds the left pixel before it is
            // overwritten.
            for (int x = 0; x < w / 2; x++)
            {
                Color temp = tex.GetPixel(x, y);
                tex.SetPixel(x, y, tex.GetPixel(w - 1 - x, y));
                tex.SetPixel(w - 1 - x, y, temp);
            }
        }
    }
}
