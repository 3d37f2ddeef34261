// Stand-in for the Unity engine: Object.Instantiate. Copies a GameObject hierarchy with its components; serialized
// fields are copied (the stand-ins' own components copy all their fields) and references into the copied
// hierarchy are pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object o = original.ShallowCopy();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyTree(src, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            copy.name = src.name + "(Clone)";
            if (src.transform.parent != null)
            {
                copy.transform.rotation = src.transform.rotation;
                copy.transform.position = src.transform.position;
            }
            copy.SyncTree();
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform st = src.transform;
            Transform t = st is RectTransform ? new RectTransform() : new Transform();
            t.CopyFrom(st);
            var g = new GameObject(src.name, t) { tag = src.tag, layer = src.layer };
            g.activeSelfFlag = src.activeSelfFlag;
            map[src] = g;
            map[st] = t;
            foreach (Component c in src.comps)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                if (c is Behaviour b) ((Behaviour)n).enabledSelf = b.enabledSelf;
                g.comps.Add(n);
                if (n is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform ch in st.children)
            {
                Transform ct = CopyTree(ch.go, map, pairs).transform;
                ct.parentT = t;
                t.children.Add(ct);
            }
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool all = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!all && (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serialized(f.FieldType)))
                        continue;
                    f.SetValue(dst, Value(f.GetValue(src), all, map));
                }
            }
        }

        static bool Plain(Type t)
        {
            return !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && (t.Namespace ?? "").StartsWith("UnityEngine")) || (Plain(t) && !t.IsAbstract);
        }

        static object Value(object v, bool all, Dictionary<object, object> map)
        {
            if (v == null || v is string || (v.GetType().IsValueType && !Plain(v.GetType()))) return v;
            if (v is Object o) return map.TryGetValue(o, out object r) ? r : o;
            if (v is Delegate d)
            {
                Delegate res = null;
                foreach (Delegate part in d.GetInvocationList())
                    res = Delegate.Combine(res, part.Target is Object ot && map.TryGetValue(ot, out object nt)
                        ? Delegate.CreateDelegate(part.GetType(), nt, part.Method) : part);
                return res;
            }
            Type t = v.GetType();
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Value(a.GetValue(i), all, map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(Value(e, all, map));
                return nl;
            }
            if (Plain(t) || (all && t.Assembly == engine))
            {
                if (map.TryGetValue(v, out object done)) return done;
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                // The map keeps references that plain serializable objects share still shared in
                // the copy; Unity's serializer, without SerializeReference, gives each such field
                // its own instance.
                if (!t.IsValueType) map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return all && v is ICloneable c ? c.Clone() : v;
        }
    }
}
