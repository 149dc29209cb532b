// Stand-in for UnityEngine (Unity engine core): EngineHost — what Unity's player does (boot, frame
// loop, scene loading, input feed). Not Unity API; the host program and tests drive the game with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        const float Frame = 1f / 60f;
        static string s_dataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
        static readonly List<(string name, Action build)> s_scenes = new List<(string, Action)>();
        static readonly Dictionary<int, string> s_layers = new Dictionary<int, string>
            { { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" } };
        static int s_nextHandle;
        static (int index, AsyncOperation op)? s_pendingLoad;
        static bool s_prefsLoaded;

        public static string PersistentDataPath
        {
            get => s_dataPath;
            set { if (value != s_dataPath) { s_dataPath = value; PlayerPrefs.Reload(); s_prefsLoaded = true; } }
        }
        public static bool MobilePlatform { get; set; }
        /// <summary>Seed of UnityEngine.Random at boot; null seeds it from the clock, as each start of Unity differs.</summary>
        public static int? RandomSeed { get; set; }
        public static string[] CommandLine { get; set; } = Environment.GetCommandLineArgs();
        public static bool QuitRequested { get; private set; }
        public static int ExitCode { get; private set; }
        internal static void SetQuit(int code) { QuitRequested = true; ExitCode = code; }

        public static void DeclareLayer(int index, string name) { if (index >= 0 && index < 32) s_layers[index] = name; }
        internal static int NameToLayer(string name) { foreach (var kv in s_layers) if (kv.Value == name) return kv.Key; return -1; }

        public static void RegisterScene(string name, Action build)
        {
            int i = s_scenes.FindIndex(s => s.name == name);
            if (i >= 0) s_scenes[i] = (name, build); else s_scenes.Add((name, build));
        }
        internal static int SceneIndex(string name) => s_scenes.FindIndex(s => s.name == name);
        internal static bool RequestLoad(int index, string requested, AsyncOperation op)
        {
            if (index < 0 || index >= s_scenes.Count)
            {
                Debug.LogError($"Scene '{requested}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            s_pendingLoad = (index, op);
            return true;
        }

        public static void Reset()
        {
            foreach (var go in Engine.objects.ToArray()) if (!go._destroyed && go.transform._parent == null) Engine.DestroyNow(go);
            Engine.Clear();
            Physics2D.Reset();
            Resources.ClearCache();
            Time.Reset(); Screen.Reset(); QualitySettings.Reset(); Input.Reset();
            Application.runInBackground = false;
            UnityEngine.InputSystem.InputSystem.ResetInternal();
            s_scenes.Clear(); s_pendingLoad = null;
            SceneManager._active = default; SceneManager.ClearEvents();
            QuitRequested = false; ExitCode = 0;
            PlayerPrefs.Reload(); s_prefsLoaded = true;
        }

        public static void Boot(string firstScene)
        {
            if (!s_prefsLoaded) { PlayerPrefs.Reload(); s_prefsLoaded = true; }
            Random.InitStateInternal(RandomSeed ?? (int)DateTime.UtcNow.Ticks);
            int index = SceneIndex(firstScene);
            if (index < 0) { Debug.LogError($"Scene '{firstScene}' couldn't be loaded because it has not been added to the build settings."); return; }
            SceneManager._active = new Scene(++s_nextHandle, firstScene);
            // Only BeforeSceneLoad and AfterSceneLoad methods run; Unity's player also has earlier
            // passes such as SubsystemRegistration and AfterAssembliesLoaded.
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            Build(index);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>
        /// Each call is one frame of exactly 1/60 s of unscaled time, however much wall time has
        /// passed, whereas Unity's player measures real frame time.
        /// </summary>
        public static void Step()
        {
            Time.frameCount++;
            Time._unscaledDelta = Frame;
            Time._delta = Frame * Time.timeScale;
            Time._time += Time._delta;
            Time._unscaled += Frame;
            Input.NextFrame();
            UnityEngine.InputSystem.InputSystem.BeginFrameInternal();
            // At most 16 fixed steps run per frame and any backlog left after them is dropped,
            // whereas Unity limits catch-up with Time.maximumDeltaTime.
            for (int n = 0; n < 16 && Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-7; n++)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                Time._inFixed = true;
                Engine.CallAll(m => m.FixedUpdate);
                Physics2D.Simulate(Time.fixedDeltaTime);
                Time._inFixed = false;
            }
            if (Time._fixedTime + Time.fixedDeltaTime <= Time._time) Time._fixedTime = Time._time;  // spiral guard
            Engine.StartPhase();
            Engine.CallAll(m => m.Update);
            Engine.RunRoutines(false);
            Engine.RunInvokes();
            Engine.CallAll(m => m.LateUpdate);
            Engine.CallAll(m => m.OnGUI);
            Engine.RunRoutines(true);
            Engine.FlushDestroys();
            if (s_pendingLoad is (int index, var op))
            {
                s_pendingLoad = null;
                foreach (var go in Engine.objects.ToArray())
                    if (!go._destroyed && go.transform._parent == null && go._scene != Engine.DdolScene) Engine.DestroyNow(go);
                SceneManager._active = new Scene(++s_nextHandle, s_scenes[index].name);
                Build(index);
                // The operation completes at the end of the same Step in which the load was
                // requested, whereas Unity spreads an async load over later frames.
                if (op != null) op._done = true;
            }
        }

        static void Build(int index)
        {
            try { s_scenes[index].build?.Invoke(); }
            catch (Exception e) { Engine.LogException(e); }
            SceneManager.RaiseLoaded(SceneManager._active);
        }

        // ---- input seam ----
        public static void SetKey(KeyCode key, bool down) { if ((int)key >= 0 && (int)key < Input._pending.Length) Input._pending[(int)key] = down; }
        public static void SetTouch(int fingerId, Vector2 screenPos, bool down)
        {
            if (down || Input._fingers.ContainsKey(fingerId)) Input._fingers[fingerId] = (screenPos, down);
        }
        public static void SetMouse(Vector2 screenPos, bool leftDown) { Input._pendingMouse = screenPos; Input._pendingLeft = leftDown; }

        // ---- [RuntimeInitializeOnLoadMethod] ----
        static void RunInitializers(RuntimeInitializeLoadType when)
        {
            var asms = new Dictionary<string, Assembly>();
            void Add(Assembly a) { if (a != null && !a.IsDynamic && !Skip(a.GetName().Name)) asms[a.FullName] = a; }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) Add(a);
            var roots = new List<Assembly> { Assembly.GetEntryAssembly() };
            roots.AddRange(s_scenes.Where(s => s.build != null).Select(s => s.build.Method.DeclaringType?.Assembly));
            foreach (var r in roots.Where(r => r != null).Distinct())
                foreach (var n in r.GetReferencedAssemblies())
                    if (!Skip(n.Name)) { try { Add(Assembly.Load(n)); } catch { } }
            var methods = new List<MethodInfo>();
            foreach (var a in asms.Values)
            {
                if (a == typeof(EngineHost).Assembly) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } at && at.loadType == when && m.GetParameters().Length == 0)
                            methods.Add(m);
            }
            // Methods run sorted by declaring type name, then by method name, whereas Unity sets
            // no fixed order among them.
            foreach (var m in methods.OrderBy(m => m.DeclaringType.FullName, StringComparer.Ordinal).ThenBy(m => m.Name, StringComparer.Ordinal))
                Engine.Call(null, m);
        }
        static bool Skip(string n) => n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit") || n.StartsWith("netstandard")
                                      || n == "mscorlib" || n.StartsWith("testhost") || n.StartsWith("NuGet") || n.StartsWith("Newtonsoft");
    }
}
