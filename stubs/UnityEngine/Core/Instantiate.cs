// Stand-in for UnityEngine (Unity engine core): Object.Instantiate — clones a GameObject hierarchy with
// its components' fields, remapping references that point inside the clone, then wakes the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Engine_ = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool pose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // An object that is neither a GameObject nor a Component gets every field copied
                // here, private and non-serialized ones too, while Unity copies only its
                // serialized data.
                var copy = (Object)CopyValue(original, map, true, true);
                copy.NewId(); copy._destroyed = false; copy._name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneGo(srcGo, map, pairs);
            root._name = srcGo._name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            var rt = root.transform;
            if (parent != null) { rt._parent = parent; parent._children.Add(rt); }
            else root._scene = SceneManager.GetActiveScene();
            if (pose) { rt.position = pos; rt.rotation = rot; }
            if (root.activeInHierarchy) Engine.ActiveChanged(root, false);
            return (Object)map[original];
        }

        static GameObject CloneGo(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src._name, src.transform is RectTransform) { layer = src.layer, tag = src.tag };
            go._activeSelf = src._activeSelf;
            map[src] = go;
            Transform st = src.transform, dt = go.transform;
            map[st] = dt;
            dt._lp = st._lp; dt._lr = st._lr; dt._ls = st._ls;
            if (st is RectTransform sr && dt is RectTransform dr)
            { dr._anchorMin = sr._anchorMin; dr._anchorMax = sr._anchorMax; dr._pivot = sr._pivot; dr._sizeDelta = sr._sizeDelta; }
            for (int i = 1; i < src._components.Count; i++)
            {
                var sc = src._components[i];
                if (sc._destroyed) continue;
                var dc = (Component)Activator.CreateInstance(sc.GetType(), true);
                Engine.Attach(go, dc);
                if (sc is Behaviour sb) ((Behaviour)dc)._enabled = sb._enabled;
                map[sc] = dc;
                pairs.Add((sc, dc));
            }
            foreach (var ch in st._children)
            {
                if (ch._destroyed) continue;
                var cg = CloneGo(ch._gameObject, map, pairs);
                cg.transform._parent = dt;
                dt._children.Add(cg.transform);
            }
            return go;
        }

        static bool Stop(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component)
                                    || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            bool engine = src.GetType().Assembly == Engine_;
            for (var t = src.GetType(); !Stop(t); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !Serialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, engine, false));
                }
        }

        // Unity serializes public or [SerializeField] non-static, non-readonly fields of serializable types.
        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);
        static bool SerializableType(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == Engine_
                   || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool allFields, bool top)
        {
            if (v == null) return null;
            if (!top && v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type || v is MemberInfo) return v;
            // A UnityEvent field comes out empty in this stub, unlike Unity, which keeps the
            // persistent listeners set in the inspector.
            if (!top && v is UnityEventBase) return Activator.CreateInstance(t, true);
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, allFields, false), i);
                return na;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                var n = Activator.CreateInstance(t);
                map[v] = n;
                if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)n)[CopyValue(e.Key, map, allFields, false)] = CopyValue(e.Value, map, allFields, false);
                else foreach (var e in (IList)v) ((IList)n).Add(CopyValue(e, map, allFields, false));
                return n;
            }
            if (t.IsValueType)
            {
                foreach (var f in t.GetFields(All))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) f.SetValue(v, CopyValue(f.GetValue(v), map, allFields, false));
                return v;
            }
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return v;
            // Nested plain objects are copied with all their fields, and shared references and
            // cycles are kept through the map. Unity's serializer copies [Serializable] objects by
            // value through their serialized fields only, so two fields holding one object end up
            // with two copies.
            var c = RuntimeHelpers.GetUninitializedObject(t);
            map[v] = c;
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (var f in x.GetFields(All)) f.SetValue(c, CopyValue(f.GetValue(v), map, allFields, false));
            return c;
        }
    }
}
