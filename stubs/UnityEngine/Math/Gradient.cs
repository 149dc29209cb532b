// Stand-in for UnityEngine (Unity engine core): Gradient, GradientColorKey, GradientAlphaKey (keys not kept).
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time) { }
    }

    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) { }
    }

    public class Gradient
    {
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }
}
