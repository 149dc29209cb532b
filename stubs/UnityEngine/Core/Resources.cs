// Stand-in for UnityEngine (Unity engine core): Resources — reads the Resources folder copied beside the
// program: .png → Texture2D/Sprite (size from the header), .wav → AudioClip (length from the header),
// .json/.txt → TextAsset, .asset → ScriptableObject of the asked type from JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly string[] TextExt = { ".json", ".txt", ".bytes", ".csv", ".xml" };
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        internal static void ClearCache() => s_cache.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        internal static Object Load(string path, Type type)
        {
            foreach (var f in Matches(path, false)) { var o = LoadFile(f, type); if (o != null) return o; }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var l = new List<T>();
            foreach (var f in Matches(path, true)) if (LoadFile(f, typeof(T)) is T o) l.Add(o);
            return l.ToArray();
        }
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Any path yields a fresh, empty object of T, named after the last part of the path
            // and cached per type and path, unlike Unity, which hands back its shipped built-in
            // asset.
            string key = "builtin:" + typeof(T).FullName + ":" + path;
            if (s_cache.TryGetValue(key, out var c) && c != null) return (T)c;
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileNameWithoutExtension(path);
            s_cache[key] = o;
            return o;
        }

        // Files named by `path` (any extension), plus with `all` every file under the folder `path`.
        static List<string> Matches(string path, bool all)
        {
            var r = new List<string>();
            path = (path ?? "").Replace('\\', '/').Trim('/');
            string dirPart = path.Contains('/') ? path.Substring(0, path.LastIndexOf('/')) : "", leaf = path.Substring(path.LastIndexOf('/') + 1);
            string dir = Resolve(Root, dirPart);
            if (dir != null && leaf.Length > 0)
                foreach (var f in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.Ordinal))
                    if (string.Equals(Path.GetFileNameWithoutExtension(f), leaf, StringComparison.OrdinalIgnoreCase)) r.Add(f);
            if (all)
            {
                string folder = Resolve(Root, path);
                if (folder != null) r.AddRange(Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal));
            }
            return r;
        }
        static string Resolve(string dir, string rel)
        {
            if (!Directory.Exists(dir)) return null;
            foreach (var part in rel.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(file);
            string kind = null;
            if (ext == ".png") kind = type.IsAssignableFrom(typeof(Texture2D)) ? "tex" : type == typeof(Sprite) ? "sprite" : null;
            else if (ext == ".wav") kind = type.IsAssignableFrom(typeof(AudioClip)) ? "clip" : null;
            else if (TextExt.Contains(ext)) kind = type.IsAssignableFrom(typeof(TextAsset)) ? "text" : null;
            else if (ext == ".asset") kind = typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract ? "asset:" + type.FullName : null;
            if (kind == null) return null;
            string key = file + "|" + kind;
            if (s_cache.TryGetValue(key, out var cached) && cached != null) return cached;
            Object o;
            try
            {
                switch (kind)
                {
                    // Only the width and height in the PNG header are read, so the texture holds
                    // no pixel data, unlike a Unity texture imported from the file.
                    case "tex": { var (w, h) = PngSize(file); o = new Texture2D(w, h); break; }
                    case "sprite":
                        {
                            var tex = (Texture2D)LoadFile(file, typeof(Texture2D));
                            // The sprite always covers the whole texture with a centred pivot and
                            // 100 pixels per unit, ignoring the import settings Unity would apply.
                            o = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                            break;
                        }
                    case "clip": o = AudioClip.CreateStandIn(name, WavLength(file)); break;
                    case "text": o = new TextAsset(File.ReadAllText(file)); break;
                    default:
                        {
                            var so = ScriptableObject.CreateInstance(type);
                            so.name = name;
                            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                            o = so;
                            break;
                        }
                }
            }
            catch (Exception e) { Debug.LogWarning($"Resources: could not load {file}: {e.Message}"); return null; }
            o.name = name;
            s_cache[key] = o;
            return o;
        }

        static (int, int) PngSize(string file)
        {
            var b = new byte[24];
            using (var s = File.OpenRead(file)) if (s.Read(b, 0, 24) < 24) return (1, 1);
            int Be(int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
            return b[12] == 'I' && b[13] == 'H' ? (Math.Max(1, Be(16)), Math.Max(1, Be(20))) : (1, 1);
        }
        static float WavLength(string file)
        {
            using var r = new BinaryReader(File.OpenRead(file));
            if (r.BaseStream.Length < 12) return 0f;
            r.ReadBytes(12);
            int byteRate = 0;
            while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
            {
                string id = new string(r.ReadChars(4)); int size = r.ReadInt32();
                long next = r.BaseStream.Position + size + (size & 1);
                if (id == "fmt ") { r.ReadBytes(8); byteRate = r.ReadInt32(); }
                else if (id == "data") return byteRate > 0 ? size / (float)byteRate : 0f;
                r.BaseStream.Position = next;
            }
            return 0f;
        }
    }
}
