// Stand-in for the Unity engine: Object, Component, Behaviour, MonoBehaviour and GameObject with Unity's
// lifecycle (Awake/OnEnable/Start/OnDisable/OnDestroy), destroyed-object null semantics and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName = "";

        public virtual string name { get { return objName; } set { objName = value ?? ""; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o == null ? !this : o is Object u && this == u; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            EngineLoop.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        internal virtual void DestroyNow() { destroyed = true; }
        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.destroyed = false; return o; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { Debug.LogError("Destroying the Transform component is not allowed."); return; }
            if (this is Behaviour b) b.Shutdown();
            destroyed = true;
            go?.comps.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true, awoken, isOn;

        public bool enabled
        {
            get { return enabledSelf; }
            set { if (enabledSelf == value) return; enabledSelf = value; if (go != null) Sync(); }
        }
        public bool isActiveAndEnabled { get { return isOn; } }

        internal void Sync()
        {
            if (destroyed || go == null || EngineLoop.building) return;
            bool act = go.activeInHierarchy;
            if (act && !awoken)
            {
                awoken = true;
                (this as MonoBehaviour)?.Send("Awake");
                if (destroyed || go == null) return;
                act = go.activeInHierarchy;
            }
            bool want = act && enabledSelf;
            if (want != isOn)
            {
                isOn = want;
                (this as MonoBehaviour)?.Send(want ? "OnEnable" : "OnDisable");
            }
            if (!act) (this as MonoBehaviour)?.StopAllCoroutines();
        }

        internal void Shutdown()
        {
            if (isOn) { isOn = false; (this as MonoBehaviour)?.Send("OnDisable"); }
            var mb = this as MonoBehaviour;
            if (mb == null) return;
            mb.StopAllCoroutines();
            if (awoken) mb.Send("OnDestroy");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type t, string msg)
        {
            if (methods.TryGetValue((t, msg), out var m)) return m;
            for (Type c = t; c != null && c != typeof(MonoBehaviour); c = c.BaseType)
            {
                m = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == msg && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            return methods[(t, msg)] = m;
        }

        internal object Send(string msg)
        {
            MethodInfo m = Find(GetType(), msg);
            if (m == null) return null;
            try { return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        internal void RunStart()
        {
            started = true;
            object r = Send("Start");
            if (r is IEnumerator e && !destroyed) StartCoroutine(e);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (destroyed || go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            routines.Add(c);
            EngineLoop.coroutines.Add(c);
            c.Resume();
            return c;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in routines.ToArray()) if (c.root == routine) c.Stop();
        }
        public void StopAllCoroutines() { foreach (var c in routines.ToArray()) c.Stop(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Time, EndOfFrame, Fixed, Routine }
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, running;
        internal Wait wait;
        internal int frame, fixedStep;
        internal float until;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal void Stop()
        {
            done = true;
            owner.routines.Remove(this);
        }

        internal bool Ready(Wait phase)
        {
            if (done || (phase == Wait.Frame && frame == Time.frameCount) || (phase == Wait.Fixed && fixedStep == EngineLoop.fixedSteps)) return false;
            switch (wait)
            {
                case Wait.Time: return phase == Wait.Frame && Time.time >= until;
                case Wait.Routine: return phase == Wait.Frame && waitFor.done;
                default: return wait == phase;
            }
        }

        internal void Resume()
        {
            if (running) return;
            running = true;
            try
            {
                while (!done && stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    bool more;
                    try { more = top.MoveNext(); }
                    catch (Exception e) { Debug.LogException(e); Stop(); return; }
                    if (done) return;
                    if (!more) { stack.Pop(); continue; }
                    object y = top.Current;
                    frame = Time.frameCount;
                    fixedStep = EngineLoop.fixedSteps;
                    if (y is WaitForSeconds ws) { wait = Wait.Time; until = Time.time + ws.seconds; return; }
                    if (y is WaitForEndOfFrame) { wait = Wait.EndOfFrame; return; }
                    if (y is WaitForFixedUpdate) { wait = Wait.Fixed; return; }
                    if (y is Coroutine co) { wait = Wait.Routine; waitFor = co; return; }
                    if (y is IEnumerator inner) { stack.Push(inner); continue; }
                    wait = Wait.Frame;
                    return;
                }
                if (done) return;
                Stop();
            }
            finally { running = false; }
            foreach (Coroutine c in EngineLoop.coroutines.ToArray())
                if (!c.done && c.wait == Wait.Routine && c.waitFor == this) c.Resume();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool activeSelfFlag = true, keepOnLoad;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            SetTransform(rect ? new RectTransform() : new Transform());
            EngineLoop.objects.Add(this);
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, Transform t)
        {
            this.name = name;
            SetTransform(t);
            EngineLoop.objects.Add(this);
        }

        internal void SetTransform(Transform t)
        {
            t.go = this;
            if (tr == null) comps.Insert(0, t); else comps[comps.IndexOf(tr)] = t;
            tr = t;
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag, and CompareTag only compares strings in this stub,
        /// whereas Unity throws when a tag that is not defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any integer is kept as the layer in this stub, while Unity accepts only 0 to 31 and logs
        /// an error otherwise. Physics.Raycast shifts 1 by this value, and C# masks an int shift
        /// count to five bits, so a layer of 33 tests the same mask bit as layer 1.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string t) { return tag == t; }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfFlag && (tr.parent == null || tr.parent.go.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            SyncTree();
        }

        internal void SyncTree()
        {
            foreach (Component c in comps.ToArray()) if (c is Behaviour b) b.Sync();
            foreach (Transform ch in tr.children.ToArray()) ch.go.SyncTree();
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform ch in tr.children.ToArray())
                foreach (GameObject g in ch.go.Tree()) yield return g;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req == null) continue;
                    if (typeof(RectTransform).IsAssignableFrom(req)) { if (!(tr is RectTransform)) tr.ReplaceWith(new RectTransform()); }
                    else if (GetComponent(req) == null) AddComponent(req);
                }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            if (c is Behaviour b) b.Sync();
            return c;
        }

        public T GetComponent<T>() { foreach (Component c in comps) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { return comps.OfType<T>().ToArray(); }

        IEnumerable<GameObject> Below(bool includeInactive)
        {
            return Tree().Where(g => includeInactive || g.activeInHierarchy);
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return Below(includeInactive).SelectMany(g => g.comps).OfType<T>().FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Below(includeInactive).SelectMany(g => g.comps).OfType<T>().ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; t != null; t = t.parent)
                if (t.go.activeInHierarchy) { T c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            foreach (GameObject g in EngineLoop.objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy || g.name != path[path.Length - 1]) continue;
                Transform t = g.tr;
                int i = path.Length - 2;
                for (; i >= 0 && t.parent != null && t.parent.name == path[i]; i--) t = t.parent;
                if (i < 0 && (!name.StartsWith("/") || t.parent == null)) return g;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            List<GameObject> all = Tree().ToList();
            foreach (GameObject g in all)
                foreach (Component c in g.comps.ToArray())
                    if (c is Behaviour b && b.isOn) { b.isOn = false; (b as MonoBehaviour)?.Send("OnDisable"); }
            foreach (GameObject g in all)
                foreach (Component c in g.comps.ToArray())
                    if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); if (mb.awoken) mb.Send("OnDestroy"); }
            tr.parent?.children.Remove(tr);
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component c in g.comps) c.destroyed = true;
            }
        }
    }
}
