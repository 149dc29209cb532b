// Stand-in for UnityEngine (Unity engine core, UI and TextRendering modules): Canvas, CanvasGroup,
// RenderMode, Font, TextAnchor, HorizontalWrapMode, VerticalWrapMode, FontStyle, RectTransformUtility.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { UpperLeft, MiddleCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate }
    public enum FontStyle { Normal, Bold }

    public sealed class Font : Object { }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public float scaleFactor { get; } = 1f;

        // A root screen-space-overlay canvas covers the screen, centred on it, so the world positions
        // of the UI under it are screen pixels (as in Unity, the canvas drives its RectTransform).
        void Awake() => Fit();
        void LateUpdate() => Fit();
        void Fit()
        {
            if (renderMode != RenderMode.ScreenSpaceOverlay || !(transform is RectTransform rt) || rootCanvas != this) return;
            var size = new Vector2(Screen.width / scaleFactor, Screen.height / scaleFactor);
            if (rt.pivot != new Vector2(0.5f, 0.5f)) rt.pivot = new Vector2(0.5f, 0.5f);
            if (rt.sizeDelta != size) rt.sizeDelta = size;
            rt.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }

        // The outermost Canvas among this one and its parents.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    // Screen-space-overlay geometry: a RectTransform's world position is its pivot in screen pixels.
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Rect r = rect.rect;
            return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return true;
        }
    }
}
