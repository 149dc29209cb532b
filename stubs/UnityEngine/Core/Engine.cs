// Stand-in for UnityEngine (Unity engine core): the engine's internal bookkeeping — object registry,
// messages found by name, activation, deferred destruction, coroutine and Invoke scheduling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class Msgs
        {
            /// <summary>
            /// Only these messages are ever sent; Unity also sends others, such as OnTriggerStay2D,
            /// OnCollisionExit2D and OnCollisionStay2D, which a component never receives here.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy,
                OnTriggerEnter2D, OnTriggerExit2D, OnCollisionEnter2D, OnApplicationQuit;
            public int Order;
            public bool Frame => Start != null || FixedUpdate != null || Update != null || LateUpdate != null || OnGUI != null;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> frameComps = new List<Component>();   // sorted by (order, id)
        static Component[] s_snapshot;
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<(Object obj, double at)> delayedDestroys = new List<(Object, double)>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour mb, MethodInfo m, double at)> invokes = new List<(MonoBehaviour, MethodInfo, double)>();
        internal static Scene DdolScene = new Scene(-1, "DontDestroyOnLoad");
        static readonly Dictionary<Type, Msgs> s_msgs = new Dictionary<Type, Msgs>();

        // ---------- messages ----------
        internal static MethodInfo FindMethod(Type t, string name, int argc)
        {
            for (var x = t; x != null && x != typeof(Object) && x != typeof(object); x = x.BaseType)
                foreach (var m in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) return m;
            return null;
        }
        internal static Msgs GetMsgs(Type t)
        {
            if (s_msgs.TryGetValue(t, out var m)) return m;
            m = new Msgs
            {
                Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
                FixedUpdate = FindMethod(t, "FixedUpdate", 0), Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0),
                OnGUI = FindMethod(t, "OnGUI", 0), OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0),
                OnTriggerEnter2D = FindMethod(t, "OnTriggerEnter2D", 1), OnTriggerExit2D = FindMethod(t, "OnTriggerExit2D", 1),
                OnCollisionEnter2D = FindMethod(t, "OnCollisionEnter2D", 1), OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
            };
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
            m.Order = order?.order ?? 0;
            return s_msgs[t] = m;
        }
        internal static object Call(object target, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args != null && args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            catch (Exception e) { LogException(e); }
            return null;
        }
        /// <summary>
        /// An exception from a message or a coroutine is written to standard output here, where
        /// Unity would show it in its console and log.
        /// </summary>
        internal static void LogException(Exception e) => Console.Out.WriteLine("[Exception] " + e);

        // ---------- components and activation ----------
        internal static void Attach(GameObject go, Component c)
        {
            c._gameObject = go;
            c._msgs = GetMsgs(c.GetType());
            go._components.Add(c);
            if (c._msgs.Frame)
            {
                int i = frameComps.Count;
                while (i > 0 && frameComps[i - 1]._msgs.Order > c._msgs.Order) i--;
                frameComps.Insert(i, c);
                s_snapshot = null;
            }
        }
        static bool Enabled(Component c) => !(c is Behaviour b) || b._enabled;
        internal static bool Live(Component c) => !c._destroyed && Enabled(c) && c._gameObject.activeInHierarchy;

        internal static void Activate(Component c)
        {
            if (c._destroyed || !c._gameObject.activeInHierarchy) return;
            if (!c._awoken) { c._awoken = true; Call(c, c._msgs.Awake); }
            if (!c._enabledState && Live(c)) { c._enabledState = true; Call(c, c._msgs.OnEnable); }
        }
        internal static void Deactivate(Component c)
        {
            if (c._enabledState) { c._enabledState = false; Call(c, c._msgs.OnDisable); }
        }

        // Called after activeSelf or the parent changed; `before` = activeInHierarchy before the change.
        internal static void ActiveChanged(GameObject go, bool before)
        {
            bool now = go.activeInHierarchy;
            if (now == before) return;
            var list = new List<GameObject>();
            Subtree(go.transform, list, true);
            foreach (var g in list)
                foreach (var c in g._components.ToArray())
                {
                    if (now) Activate(c);
                    else { Deactivate(c); if (c is MonoBehaviour mb) StopRoutines(mb); }
                }
        }
        // Pre-order subtree; onlySelfActive skips branches whose own activeSelf is false (they don't change).
        internal static void Subtree(Transform t, List<GameObject> into, bool onlySelfActive)
        {
            into.Add(t._gameObject);
            foreach (var ch in t._children.ToArray())
                if (!onlySelfActive || ch._gameObject._activeSelf) Subtree(ch, into, onlySelfActive);
        }

        internal static RectTransform MakeRect(GameObject go)
        {
            if (go.transform is RectTransform r) return r;
            var old = go.transform;
            var rt = new RectTransform { _gameObject = go, _lp = old._lp, _lr = old._lr, _ls = old._ls, _parent = old._parent };
            rt._msgs = GetMsgs(typeof(RectTransform));
            rt._children.AddRange(old._children);
            foreach (var ch in rt._children) ch._parent = rt;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            go._components[0] = rt;
            old._destroyed = true;
            return rt;
        }

        // ---------- destruction ----------
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go)
            {
                var list = new List<GameObject>();
                Subtree(go.transform, list, false);
                foreach (var g in list) foreach (var c in g._components.ToArray())
                    { Deactivate(c); if (c is MonoBehaviour mb) StopRoutines(mb); }
                foreach (var g in list) foreach (var c in g._components.ToArray())
                    if (c._awoken && !c._destroyed) Call(c, c._msgs.OnDestroy);
                go.transform._parent?._children.Remove(go.transform);
                foreach (var g in list)
                {
                    foreach (var c in g._components) Kill(c);
                    g._destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c)
            {
                Deactivate(c);
                if (c is MonoBehaviour mb) StopRoutines(mb);
                if (c._awoken) Call(c, c._msgs.OnDestroy);
                c._gameObject._components.Remove(c);
                Kill(c);
            }
            else obj._destroyed = true;
        }
        static void Kill(Component c)
        {
            c._destroyed = true;
            if (frameComps.Remove(c)) s_snapshot = null;
            invokes.RemoveAll(x => x.mb == c);
            Physics2D.Forget(c);
        }
        internal static void FlushDestroys()
        {
            for (int i = delayedDestroys.Count - 1; i >= 0; i--)
                if (delayedDestroys[i].at <= Time._time + 1e-6) { destroyQueue.Add(delayedDestroys[i].obj); delayedDestroys.RemoveAt(i); }
            for (int guard = 0; destroyQueue.Count > 0 && guard < 100; guard++)
            {
                var q = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in q) DestroyNow(o);
            }
        }

        // ---------- frame messages ----------
        internal static Component[] Snapshot() => s_snapshot ??= frameComps.ToArray();

        internal static void StartPhase()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var snap = Snapshot();
                bool any = false;
                foreach (var c in snap)
                {
                    if (c._started || !c._awoken || !Live(c)) continue;
                    c._started = true; any = true;
                    if (c._msgs.Start == null) continue;
                    var r = Call(c, c._msgs.Start);
                    if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
                if (!any || snap == Snapshot()) break;
            }
        }
        internal static void CallAll(Func<Msgs, MethodInfo> pick)
        {
            foreach (var c in Snapshot())
            {
                var m = pick(c._msgs);
                if (m != null && c._started && Live(c)) Call(c, m);
            }
        }

        // ---------- coroutines ----------
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { _owner = owner };
            co._stack.Push(routine);
            routines.Add(co);
            Advance(co);
            return co;
        }
        internal static void FinishRoutine(Coroutine co) { co._done = true; co._stack.Clear(); }
        internal static void StopRoutines(MonoBehaviour mb) { foreach (var co in routines) if (co._owner == (object)mb) FinishRoutine(co); }

        static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                var top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); FinishRoutine(co); return; }
                if (co._done) return;
                if (!more)
                {
                    co._stack.Pop();
                    if (co._stack.Count == 0)
                    {
                        FinishRoutine(co);
                        foreach (var w in routines.ToArray()) if (!w._done && w._wait == co) Advance(w);   // waiters resume at once
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                co._wait = y; co._frame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: co._until = Time._time + w.m_Seconds; return;
                    case Coroutine _: case AsyncOperation _: return;
                    case IEnumerator inner: co._stack.Push(inner); continue;
                    default: co._wait = null; return;
                }
            }
        }
        static bool Ready(Coroutine co)
        {
            switch (co._wait)
            {
                case null: return Time.frameCount > co._frame;
                case WaitForSeconds _: return Time.frameCount > co._frame && Time._time + 1e-5 >= co._until;
                case Coroutine c: return c._done;
                case AsyncOperation op: return op.isDone;
                default: return false;
            }
        }
        internal static void RunRoutines(bool endOfFrame)
        {
            foreach (var co in routines.ToArray())
            {
                if (co._done) continue;
                if (co._owner == null || !co._owner._gameObject.activeInHierarchy) { FinishRoutine(co); continue; }
                if (!endOfFrame && Ready(co)) Advance(co);
            }
            routines.RemoveAll(c => c._done);
        }
        internal static void RunInvokes()
        {
            var due = invokes.FindAll(x => x.at <= Time._time + 1e-6);
            if (due.Count == 0) return;
            invokes.RemoveAll(x => x.at <= Time._time + 1e-6);
            foreach (var (mb, m, _) in due) if (mb != null) Call(mb, m);
        }

        // ---------- finding ----------
        internal static List<T> FindAll<T>(bool includeInactive, bool firstOnly) where T : Object
        {
            var l = new List<T>();
            foreach (var go in objects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) { l.Add(g); if (firstOnly) return l; }
                foreach (var c in go._components)
                    if (!c._destroyed && c is T t) { l.Add(t); if (firstOnly) return l; }
            }
            return l;
        }

        internal static void Clear()
        {
            objects.Clear(); frameComps.Clear(); s_snapshot = null; destroyQueue.Clear(); delayedDestroys.Clear();
            routines.Clear(); invokes.Clear();
        }
    }
}
