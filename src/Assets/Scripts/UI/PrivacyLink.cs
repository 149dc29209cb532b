using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A "PRIVACY POLICY" link in the bottom-right corner of a screen's root canvas;
/// clicking it opens the policy in the browser.
/// </summary>
public static class PrivacyLink
{
    private const string Url = "https://example.com/privacy";

    public static void Add(Canvas rootCanvas, Font font)
    {
        if (rootCanvas == null) return;

        Text link = MenuUI.Label(rootCanvas.transform, "PRIVACY POLICY", 24, new Color(0.55f, 0.8f, 1f),
            new Vector2(-24f, 24f), new Vector2(320f, 40f), TextAnchor.LowerRight);
        link.gameObject.name = "PrivacyLink";
        if (font != null) link.font = font;
        link.raycastTarget = true;   // the click target

        RectTransform rt = link.rectTransform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(1f, 0f);

        link.gameObject.AddComponent<Button>().onClick.AddListener(() => Application.OpenURL(Url));
    }
}
