// Stand-in for UnityEngine (Unity engine core, rendering): Shader, Material, MaterialPropertyBlock
// (state only: properties are stored and read back).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// Always returns a new Shader carrying the given name, even for a name no shader has,
        /// where Unity returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        /// <summary>
        /// The shader argument is ignored and not stored, unlike Unity's Material, which keeps it
        /// as its shader.
        /// </summary>
        public Material(Shader shader) { }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) => _colors[name] = value;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var v) ? v : null;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetColor(string name, Color value) => colors[name] = value;
        public void Clear() { floats.Clear(); colors.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            if (other == null) return;
            foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in other.colors) colors[kv.Key] = kv.Value;
        }
    }
}
