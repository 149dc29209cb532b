// Stand-in for UnityEngine (Unity engine core): JsonUtility — reads JSON into public and [SerializeField]
// fields (numbers, bools, strings, enums, arrays, List<T>, [Serializable] nested types, Unity structs);
// a UnityEngine.Object field given as a string is loaded from Resources by that path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (objectToOverwrite.GetType().IsValueType) throw new ArgumentException("Cannot overwrite a value type.");
            Fill(objectToOverwrite, Parse(json) as Dictionary<string, object>);
        }

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static object Fill(object target, Dictionary<string, object> d)
        {
            if (d == null) return target;
            for (var t = target.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.IsValueType && t.Assembly == typeof(Object).Assembly)) continue;
                    if (d.TryGetValue(f.Name, out var v)) f.SetValue(target, Convert(v, f.FieldType, f.GetValue(target)));
                }
            return target;
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static object Convert(object v, Type type, object existing)
        {
            if (v == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return v is string s ? s : System.Convert.ToString(v, Inv);
            if (type == typeof(bool)) return v is bool b ? b : System.Convert.ToDouble(v, Inv) != 0;
            // Enum names given as strings are accepted here, ignoring case, while Unity's
            // JsonUtility reads and writes enums as integers.
            if (type.IsEnum) return v is string es ? Enum.Parse(type, es, true) : Enum.ToObject(type, System.Convert.ToInt64(v, Inv));
            if (type.IsPrimitive || type == typeof(decimal))
                return v is bool bb ? System.Convert.ChangeType(bb ? 1 : 0, type) : System.Convert.ChangeType(v is string ns ? double.Parse(ns, Inv) : v, type, Inv);
            // Unity's JsonUtility refers to Objects by instance ID and does not load them from
            // Resources. An object such as {"instanceID": …} gives null in this stub.
            if (typeof(Object).IsAssignableFrom(type)) return v is string path && path.Length > 0 ? Resources.Load(path, type) : null;
            if (type.IsArray && v is List<object> la)
            {
                var a = Array.CreateInstance(type.GetElementType(), la.Count);
                for (int i = 0; i < la.Count; i++) a.SetValue(Convert(la[i], type.GetElementType(), null), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && v is List<object> ll)
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (var e in ll) l.Add(Convert(e, type.GetGenericArguments()[0], null));
                return l;
            }
            if (v is Dictionary<string, object> d) return Fill(existing ?? New(type), d);
            return existing;
        }

        // ---- minimal JSON reader: objects → Dictionary, arrays → List, numbers → double ----
        static object Parse(string s) { int i = 0; var v = Value(s, ref i); return v; }
        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        static object Value(string s, ref int i)
        {
            Ws(s, ref i);
            if (i >= s.Length) throw new ArgumentException("JSON parse error: unexpected end");
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>(); i++;
                for (Ws(s, ref i); i < s.Length && s[i] != '}'; Ws(s, ref i))
                {
                    string k = Str(s, ref i); Ws(s, ref i);
                    if (s[i] != ':') throw new ArgumentException("JSON parse error: ':' expected at " + i);
                    i++; d[k] = Value(s, ref i); Ws(s, ref i);
                    if (s[i] == ',') i++;
                }
                i++; return d;
            }
            if (c == '[')
            {
                var l = new List<object>(); i++;
                for (Ws(s, ref i); i < s.Length && s[i] != ']'; Ws(s, ref i)) { l.Add(Value(s, ref i)); Ws(s, ref i); if (s[i] == ',') i++; }
                i++; return l;
            }
            if (c == '"') return Str(s, ref i);
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
            if (s.Length - i >= 5 && string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
            int st = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            if (st == i) throw new ArgumentException("JSON parse error at " + i);
            return double.Parse(s.Substring(st, i - st), NumberStyles.Float, Inv);
        }
        static string Str(string s, ref int i)
        {
            if (s[i] != '"') throw new ArgumentException("JSON parse error: string expected at " + i);
            var b = new StringBuilder(); i++;
            while (i < s.Length && s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\') { b.Append(c); continue; }
                char e = s[i++];
                switch (e)
                {
                    case 'n': b.Append('\n'); break; case 't': b.Append('\t'); break; case 'r': b.Append('\r'); break;
                    case 'b': b.Append('\b'); break; case 'f': b.Append('\f'); break;
                    case 'u': b.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                    default: b.Append(e); break;
                }
            }
            i++; return b.ToString();
        }
    }
}
