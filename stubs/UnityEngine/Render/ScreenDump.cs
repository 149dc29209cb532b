// Stand-in for UnityEngine (Unity engine core): EngineHost.DumpScreen — the stand-in's "screen" as
// text, since nothing is drawn. Not Unity API; the host's `screen` command and
// ScreenCapture.CaptureScreenshot print it.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Lines, each list in hierarchy order (root objects in creation order, children depth-first):
        //   scene <active scene name>
        //   text <GameObject name>: <text>          every active and enabled Text (newlines shown as \n)
        //   button <GameObject name>                every active, enabled and interactable Button
        //   slider <GameObject name>: <value>       every active and enabled Slider
        //   sprite <GameObject name> (<x>, <y>)     every enabled SpriteRenderer on an active GameObject
        public static string DumpScreen()
        {
            var texts = new List<string>();
            var buttons = new List<string>();
            var sliders = new List<string>();
            var sprites = new List<string>();
            foreach (var go in Engine.objects.ToArray())
                if (!go._destroyed && go.transform.parent == null) Walk(go.transform, texts, buttons, sliders, sprites);

            var sb = new StringBuilder();
            sb.Append("scene ").Append(SceneManager.GetActiveScene().name).Append('\n');
            foreach (var l in texts) sb.Append(l).Append('\n');
            foreach (var l in buttons) sb.Append(l).Append('\n');
            foreach (var l in sliders) sb.Append(l).Append('\n');
            foreach (var l in sprites) sb.Append(l).Append('\n');
            return sb.ToString();
        }

        static void Walk(Transform t, List<string> texts, List<string> buttons, List<string> sliders, List<string> sprites)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf) return;
            foreach (var text in go.GetComponents<Text>())
                if (text.isActiveAndEnabled)
                    texts.Add("text " + go.name + ": " + text.text.Replace("\r", "").Replace("\n", "\\n"));
            foreach (var button in go.GetComponents<Button>())
                if (button.isActiveAndEnabled && button.interactable) buttons.Add("button " + go.name);
            foreach (var slider in go.GetComponents<Slider>())
                if (slider.isActiveAndEnabled)
                    sliders.Add("slider " + go.name + ": " + slider.value.ToString("0.###", CultureInfo.InvariantCulture));
            foreach (var sr in go.GetComponents<SpriteRenderer>())
                if (sr.enabled)
                {
                    Vector3 p = t.position;
                    sprites.Add(string.Format(CultureInfo.InvariantCulture, "sprite {0} ({1:F2}, {2:F2})", go.name, p.x, p.y));
                }
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), texts, buttons, sliders, sprites);
        }
    }
}
