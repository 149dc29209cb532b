// Stand-in for UnityEngine (Unity engine core): GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal Scene _scene;
        string _tag = "Untagged";

        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components ?? new Type[0], typeof(RectTransform)) >= 0)
        {
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            _name = name ?? "";
            var tr = rect ? new RectTransform() : new Transform();
            tr._gameObject = this;
            tr._msgs = Engine.GetMsgs(tr.GetType());
            _components.Add(tr);
            _scene = SceneManager.GetActiveScene();
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)_components[0];
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws for a tag that is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get => _tag; set => _tag = value ?? "Untagged"; }
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy
        {
            get { for (var t = transform; t != null; t = t._parent) if (!t._gameObject._activeSelf) return false; return true; }
        }
        public Scene scene => transform.root._gameObject._scene;

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            Engine.ActiveChanged(this, before);
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int i = path.IndexOf('/');
                string first = i < 0 ? path : path.Substring(0, i);
                foreach (var go in Engine.objects.ToArray())
                    if (!go._destroyed && go.transform._parent == null && go._name == first)
                    {
                        var t = i < 0 ? go.transform : go.transform.Find(path.Substring(i + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (var go in Engine.objects)
                if (!go._destroyed && go._name == name && go.activeInHierarchy) return go;
            return null;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (_destroyed || componentType == null) return null;
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform)) return Engine.MakeRect(this);
            // Only the first type named by each RequireComponent is added here, while Unity adds
            // every type the attribute names (up to three).
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Engine.Attach(this, c);
            if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>()
        {
            foreach (var c in _components) if (!c._destroyed && c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in _components) if (!c._destroyed && c is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(transform, includeInactive, l, true);
            return l.Count > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(transform, includeInactive, l, false);
            return l.ToArray();
        }
        static bool Collect<T>(Transform t, bool inactive, List<T> into, bool first)
        {
            if (!inactive && !t._gameObject.activeInHierarchy) return false;
            foreach (var c in t._gameObject._components)
                if (!c._destroyed && c is T x) { into.Add(x); if (first) return true; }
            foreach (var ch in t._children.ToArray()) if (Collect(ch, inactive, into, first) && first) return true;
            return false;
        }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t._gameObject.activeInHierarchy) continue;
                var c = t._gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }
}
