// Stand-in for UnityEngine.SceneManagement (Unity engine core): Scene, SceneManager, LoadSceneMode.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined here; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal readonly int _handle; readonly string _name;
        internal Scene(int handle, string name) { _handle = handle; _name = name; }
        /// <summary>
        /// Only the name is exposed; Unity's Scene also offers buildIndex, path, isLoaded and its
        /// root objects.
        /// </summary>
        public string name => _name;
        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
        public override bool Equals(object o) => o is Scene s && s._handle == _handle;
        public override int GetHashCode() => _handle;
        public override string ToString() => _name;
    }

    public static class SceneManager
    {
        internal static Scene _active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;
        public static void LoadScene(string sceneName) => EngineHost.RequestLoad(EngineHost.SceneIndex(sceneName), sceneName, null);
        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestLoad(sceneBuildIndex, "#" + sceneBuildIndex, null);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            return EngineHost.RequestLoad(EngineHost.SceneIndex(sceneName), sceneName, op) ? op : null;
        }

        internal static void RaiseLoaded(Scene s)
        {
            var h = sceneLoaded;
            if (h == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> d in h.GetInvocationList())
            {
                try { d(s, LoadSceneMode.Single); } catch (System.Exception e) { Engine.LogException(e); }
            }
        }
        internal static void ClearEvents() => sceneLoaded = null;
    }
}
