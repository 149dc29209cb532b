// Stand-in for UnityEngine (Unity engine core): Application, PlayerPrefs, Screen, SystemInfo, QualitySettings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => EngineHost.MobilePlatform;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Only writes the URL to standard output, whereas Unity asks the platform to open it.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("[Application] OpenURL " + url);
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (EngineHost.QuitRequested) return;
            foreach (var go in Engine.objects.ToArray())
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed && c._msgs.OnApplicationQuit != null) Engine.Call(c, c._msgs.OnApplicationQuit);
            PlayerPrefs.Save();
            EngineHost.SetQuit(exitCode);
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(EngineHost.PersistentDataPath ?? ".", "PlayerPrefs.txt");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static int GetInt(string key, int defaultValue = 0) => s_values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => s_values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => s_values[key] = value;
        public static void SetFloat(string key, float value) => s_values[key] = value;

        static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unesc(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }

        /// <summary>
        /// Writes a tab-separated text file under the persistent data path and logs a warning on
        /// failure, whereas Unity stores prefs in platform storage.
        /// </summary>
        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                var sb = new StringBuilder();
                foreach (var kv in s_values)
                {
                    string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string val = kv.Value is float f ? f.ToString("R", Inv) : kv.Value is int n ? n.ToString(Inv) : (string)kv.Value;
                    sb.Append(type).Append('\t').Append(Esc(kv.Key)).Append('\t').Append(Esc(val)).Append('\n');
                }
                File.WriteAllText(FilePath, sb.ToString());
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs.Save failed: " + e.Message); }
        }

        internal static void Reload()
        {
            s_values.Clear();
            try
            {
                if (!File.Exists(FilePath)) return;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var p = line.Split('\t');
                    if (p.Length != 3) continue;
                    string key = Unesc(p[1]), val = Unesc(p[2]);
                    if (p[0] == "i" && int.TryParse(val, NumberStyles.Integer, Inv, out var i)) s_values[key] = i;
                    else if (p[0] == "f" && float.TryParse(val, NumberStyles.Float, Inv, out var f)) s_values[key] = f;
                    else if (p[0] == "s") s_values[key] = val;
                }
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs load failed: " + e.Message); }
        }
    }

    public static class Screen
    {
        static int s_w = 1920, s_h = 1080;
        public static int width => s_w;
        public static int height => s_h;
        /// <summary>
        /// Fixed values chosen by the mobile flag, whereas Unity reports the display's actual DPI.
        /// </summary>
        public static float dpi => EngineHost.MobilePlatform ? 326f : 96f;
        public static Rect safeArea => new Rect(0f, 0f, s_w, s_h);
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // Takes effect at once, with sizes raised to at least 1, whereas Unity applies the
            // change after the current frame.
            s_w = Math.Max(1, width); s_h = Math.Max(1, height); fullScreenMode = fullscreenMode;
        }
        internal static void Reset() { s_w = 1920; s_h = 1080; fullScreenMode = FullScreenMode.FullScreenWindow; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed values, whereas Unity reports the running machine.
        /// </summary>
        public static int systemMemorySize => 16384;
        public static string graphicsDeviceName => "Stand-in (no GPU)";
    }

    public static class QualitySettings
    {
        static int s_level = 1;
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_level = Math.Max(0, index);
        internal static void Reset() => s_level = 1;
    }
}
