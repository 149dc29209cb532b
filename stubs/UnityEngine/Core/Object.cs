// Stand-in for UnityEngine (Unity engine core): Object with Unity's fake-null, Destroy, Instantiate,
// FindObjects*, ScriptableObject, TextAsset, HideFlags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int s_nextId;
        internal int _id = ++s_nextId;
        internal bool _destroyed;
        internal string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        internal void NewId() => _id = ++s_nextId;

        static bool IsNullLike(Object o) => o is null || o._destroyed;
        static bool Compare(Object a, Object b)
        {
            bool an = a is null, bn = b is null;
            if (an && bn) return true;
            if (bn) return a._destroyed;
            if (an) return b._destroyed;
            return a._id == b._id;
        }
        public static bool operator ==(Object a, Object b) => Compare(a, b);
        public static bool operator !=(Object a, Object b) => !Compare(a, b);
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Compare(this, other as Object);
        }
        public override int GetHashCode() => _id;
        /// <summary>
        /// The type name here has no namespace, while Unity's ToString writes the full name, as in
        /// 'Cube (UnityEngine.GameObject)'.
        /// </summary>
        public override string ToString() => IsNullLike(this) ? "null" : $"{name} ({GetType().Name})";

        // ---- lifetime ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNullLike(obj)) return;
            if (t <= 0f) Engine.destroyQueue.Add(obj);
            else Engine.delayedDestroys.Add((obj, Time._time + t));
        }
        public static void DestroyImmediate(Object obj) { if (!IsNullLike(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNullLike(go)) return;
            if (go.transform._parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go._scene = Engine.DdolScene;
        }

        // ---- instantiate ----
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);

        // ---- find ----
        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            var l = Engine.FindAll<T>(findObjectsInactive == FindObjectsInactive.Include, true);
            return l.Count > 0 ? l[0] : null;
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var l = Engine.FindAll<T>(false, false);
            if (sortMode == FindObjectsSortMode.InstanceID) l.Sort((a, b) => a._id.CompareTo(b._id));
            return l.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            var m = Engine.GetMsgs(type);
            Engine.Call(so, m.Awake);
            Engine.Call(so, m.OnEnable);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly string _text;
        public TextAsset(string text) { _text = text ?? ""; }
        public string text => _text;
        public override string ToString() => _text;
    }
}
