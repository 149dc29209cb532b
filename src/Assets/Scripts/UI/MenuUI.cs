using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds menu and overlay UI from code: a screen-space canvas, text labels and solid
/// boxes, each centred on its anchors unless the caller moves them.
/// </summary>
public static class MenuUI
{
    /// <summary>A root overlay canvas (with a GraphicRaycaster) drawn above lower sorting orders.</summary>
    public static RectTransform Canvas(string name, int sortingOrder)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var canvas = go.AddComponent<UnityEngine.Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        go.AddComponent<GraphicRaycaster>();
        return (RectTransform)go.transform;
    }

    public static Text Label(Transform parent, string text, int fontSize, Color color,
                             Vector2 anchoredPos, Vector2 size, TextAnchor align)
    {
        var go = new GameObject("Label", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var label = go.AddComponent<Text>();
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.text = text;
        label.fontSize = fontSize;
        label.color = color;
        label.alignment = align;
        label.raycastTarget = false;
        label.rectTransform.sizeDelta = size;
        label.rectTransform.anchoredPosition = anchoredPos;
        return label;
    }

    public static Image Box(Transform parent, string name, Color color, Vector2 size, Vector2 anchoredPos)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var box = go.AddComponent<Image>();
        box.color = color;
        box.rectTransform.sizeDelta = size;
        box.rectTransform.anchoredPosition = anchoredPos;
        return box;
    }
}
