using UnityEngine;

/// <summary>
/// The team-select arrow: a pixel-art gold block with a white arrow, 104 px square
/// (13 x 13 art pixels of 8 px), pointing right or left. Built once per direction.
/// </summary>
public static class ArrowBlock
{
    private const int Cells = 13;
    private const int CellPx = 8;   // 13 * 8 = 104 px

    private static readonly Color32 Outline = new Color32(20, 16, 8, 255);
    private static readonly Color32 Face = new Color32(255, 184, 28, 255);
    private static readonly Color32 Highlight = new Color32(255, 226, 120, 255);
    private static readonly Color32 ShadeColor = new Color32(190, 120, 10, 255);
    private static readonly Color32 ArrowColor = new Color32(255, 255, 255, 255);

    private static readonly Sprite[] _sprites = new Sprite[2];

    public static Sprite Get(bool right)
    {
        int i = right ? 1 : 0;
        if (_sprites[i] != null) return _sprites[i];

        int size = Cells * CellPx;
        var pixels = new Color32[size * size];
        for (int cy = 0; cy < Cells; cy++)
        {
            for (int cx = 0; cx < Cells; cx++)
            {
                bool edgeX = cx == 0 || cx == Cells - 1, edgeY = cy == 0 || cy == Cells - 1;
                if (edgeX && edgeY) continue;   // rounded corners stay clear

                // Arrow pointing right: base 9 cells tall at x = 4, tip at x = 8.
                int ax = right ? cx : Cells - 1 - cx;
                Color32 c = edgeX || edgeY ? Outline
                    : ax >= 4 && Mathf.Abs(cy - Cells / 2) <= 8 - ax ? ArrowColor
                    : cy >= Cells - 3 ? Highlight
                    : cy <= 1 ? ShadeColor
                    : Face;

                for (int y = cy * CellPx; y < (cy + 1) * CellPx; y++)
                    for (int x = cx * CellPx; x < (cx + 1) * CellPx; x++)
                        pixels[y * size + x] = c;
            }
        }

        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.SetPixels32(pixels);
        tex.Apply();
        _sprites[i] = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        _sprites[i].name = right ? "ArrowBlockRight" : "ArrowBlockLeft";
        return _sprites[i];
    }
}
