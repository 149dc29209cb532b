// Stand-in for UnityEngine (Unity engine core, IMGUI and screen-capture modules): GUI, GUIStyle,
// GUIStyleState (state only, draws nothing), Graphics, ScreenCapture.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public static class Graphics
    {
        public static GraphicsTier activeTier { get; } = GraphicsTier.Tier3;
    }

    public static class ScreenCapture
    {
        // Writes the host's screen dump (EngineHost.DumpScreen) as the "screenshot"; a file that
        // can't be written is logged as an error, not thrown.
        public static void CaptureScreenshot(string filename)
        {
            try { System.IO.File.WriteAllText(filename, EngineHost.DumpScreen()); }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                Debug.LogError($"Failed to store screen shot ({filename}): {e.Message}");
            }
        }
    }
}
