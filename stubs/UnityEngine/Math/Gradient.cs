// Stand-in for UnityEngine (Unity engine core): Gradient, GradientColorKey, GradientAlphaKey (linear blend).
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] _colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] _alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            _colors = (GradientColorKey[])colorKeys.Clone(); _alphas = (GradientAlphaKey[])alphaKeys.Clone();
            System.Array.Sort(_colors, (p, q) => p.time.CompareTo(q.time));
            System.Array.Sort(_alphas, (p, q) => p.time.CompareTo(q.time));
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white; float a = 1f;
            if (Seg(_colors.Length, i => _colors[i].time, time, out int ci, out float cf))
                c = Color.Lerp(_colors[ci].color, _colors[System.Math.Min(ci + 1, _colors.Length - 1)].color, cf);
            if (Seg(_alphas.Length, i => _alphas[i].time, time, out int ai, out float af))
                a = Mathf.Lerp(_alphas[ai].alpha, _alphas[System.Math.Min(ai + 1, _alphas.Length - 1)].alpha, af);
            c.a = a; return c;
        }

        // Key index i and blend fraction f toward key i+1 for the given time (clamped at the ends).
        static bool Seg(int n, System.Func<int, float> at, float t, out int i, out float f)
        {
            i = 0; f = 0f;
            if (n == 0) return false;
            if (t <= at(0)) return true;
            while (i < n - 1 && t > at(i + 1)) i++;
            if (i < n - 1) { float span = at(i + 1) - at(i); f = span > 0f ? (t - at(i)) / span : 1f; }
            return true;
        }
    }
}
