// Stand-in for the Firebase Realtime Database client (Firebase.Database): an in-memory tree of dictionaries for this
// run, nothing seeded. Writes apply at once; ValueChanged / ChildAdded listeners get their first answer and every
// change on a later frame through the engine loop. Stand-in only: FirebaseDatabase.HostReset() empties the database;
// Value(path) lets the GameSparks stand-in read the current season, as a server would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Stubs;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        class Listener { public Query query; public Delegate handler; public bool child, fired; public object last; public HashSet<string> seen = new HashSet<string>(); }

        static FirebaseDatabase instance;
        readonly D root = new D();
        readonly List<Listener> listeners = new List<Listener>();
        bool passQueued;
        long lastPushTicks;

        public static FirebaseDatabase DefaultInstance { get { return instance ?? (instance = new FirebaseDatabase()); } }
        public static void HostReset() { instance = null; }

        public DatabaseReference GetReference(string path) { return new DatabaseReference(this, Split(path)); }
        internal object Value(string path) { return Copy(At(root, Split(path))); }

        internal static string[] Split(string path) { return (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries); }

        internal static IEnumerable<string> Order(IEnumerable<string> keys)
        {
            // Numeric keys here are any that parse as a 64-bit long; Firebase sorts numerically
            // only keys that parse as 32-bit integers, so a key such as "5000000000" sorts by
            // number here but as a string in Firebase.
            return keys.OrderBy(k => long.TryParse(k, out long n) ? n : long.MaxValue).ThenBy(k => k, StringComparer.Ordinal);
        }

        internal static object At(object node, IEnumerable<string> path)
        {
            foreach (string key in path)
            {
                object v = null;
                if (!(node is D d) || !d.TryGetValue(key, out v)) return null;
                node = v;
            }
            return node;
        }

        static object Store(object value)
        {
            if (value == null || value is string || value is bool) return value;
            if (value is int || value is long || value is short || value is byte || value is uint) return Convert.ToInt64(value);
            if (value is float || value is double || value is decimal) return Convert.ToDouble(value);
            D node = new D();
            // Lists are stored as dictionaries keyed "0", "1", … and read back that way; the
            // Firebase Unity SDK hands array-like data back as a List<object>.
            if (value is IDictionary map) foreach (DictionaryEntry e in map) node[e.Key.ToString()] = Store(e.Value);
            else if (value is IEnumerable list) { int i = 0; foreach (object o in list) node[(i++).ToString()] = Store(o); }
            else throw new ArgumentException("Firebase cannot store a " + value.GetType().Name);
            foreach (string k in node.Where(e => e.Value == null).Select(e => e.Key).ToList()) node.Remove(k);
            return node.Count == 0 ? null : node;
        }

        internal static object Copy(object v)
        {
            return v is D d ? d.ToDictionary(e => e.Key, e => Copy(e.Value)) : v;
        }

        static bool Same(object a, object b)
        {
            if (a is D x && b is D y) return x.Count == y.Count && x.All(e => y.ContainsKey(e.Key) && Same(e.Value, y[e.Key]));
            return Equals(a, b);
        }

        internal void Write(string[] path, object value)
        {
            object stored = Store(value);
            if (path.Length == 0) { root.Clear(); if (stored is D all) foreach (var e in all) root[e.Key] = e.Value; }
            else
            {
                D node = root;
                List<D> trail = new List<D>();
                for (int i = 0; i < path.Length - 1; i++)
                {
                    trail.Add(node);
                    if (!(node.TryGetValue(path[i], out object next) && next is D d)) node[path[i]] = d = new D();
                    node = d;
                }
                if (stored == null) node.Remove(path[path.Length - 1]); else node[path[path.Length - 1]] = stored;
                for (int i = trail.Count - 1; i >= 0 && node.Count == 0; i--) { trail[i].Remove(path[i]); node = trail[i]; }
            }
            QueuePass();
        }

        internal string PushKey()
        {
            // Keys are "-" plus 16 hex digits of the clock ticks, raised by one when the clock has
            // not moved, so they still sort in creation order; Firebase push IDs are 20 characters
            // long.
            lastPushTicks = Math.Max(DateTime.UtcNow.Ticks, lastPushTicks + 1);
            return "-" + lastPushTicks.ToString("x16");
        }

        internal void Listen(Query query, Delegate handler, bool child)
        {
            if (handler == null) return;
            listeners.Add(new Listener { query = query, handler = handler, child = child });
            QueuePass();
        }

        internal void Unlisten(Query query, Delegate handler)
        {
            listeners.RemoveAll(l => l.query == query && Equals(l.handler, handler));
        }

        void QueuePass()
        {
            if (passQueued) return;
            passQueued = true;
            LaterFrames.Add(Pass);
        }

        void Pass()
        {
            passQueued = false;
            foreach (Listener l in listeners.ToArray())
            {
                if (!listeners.Contains(l)) continue;
                object view = l.query.View(root);
                if (!l.child)
                {
                    if (l.fired && Same(view, l.last)) continue;
                    l.fired = true;
                    l.last = Copy(view);
                    ((EventHandler<ValueChangedEventArgs>)l.handler)(l.query, new ValueChangedEventArgs(new DataSnapshot(Copy(view))));
                    continue;
                }
                D children = view as D ?? new D();
                foreach (string k in Order(children.Keys).ToList())
                    if (l.seen.Add(k) && listeners.Contains(l))
                        ((EventHandler<ChildChangedEventArgs>)l.handler)(l.query, new ChildChangedEventArgs(new DataSnapshot(Copy(children[k]))));
                l.seen.IntersectWith(children.Keys);
            }
        }
    }

    public class Query
    {
        internal readonly FirebaseDatabase db;
        internal readonly string[] path;
        readonly int limit;

        internal Query(FirebaseDatabase db, string[] path, int limit) { this.db = db; this.path = path; this.limit = limit; }

        internal object View(object root)
        {
            object node = FirebaseDatabase.At(root, path);
            if (limit <= 0 || !(node is D d)) return node;
            return FirebaseDatabase.Order(d.Keys).Skip(Math.Max(0, d.Count - limit)).ToDictionary(k => k, k => d[k]);
        }

        public Query LimitToLast(int limit) { return new Query(db, path, limit); }

        public event EventHandler<ValueChangedEventArgs> ValueChanged { add { db.Listen(this, value, false); } remove { db.Unlisten(this, value); } }
        public event EventHandler<ChildChangedEventArgs> ChildAdded { add { db.Listen(this, value, true); } remove { db.Unlisten(this, value); } }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase db, string[] path) : base(db, path, 0) { }

        public DatabaseReference Child(string pathString) { return new DatabaseReference(db, path.Concat(FirebaseDatabase.Split(pathString)).ToArray()); }
        public DatabaseReference Push() { return Child(db.PushKey()); }

        public Task SetValueAsync(object value)
        {
            db.Write(path, value);
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            LaterFrames.Add(() => done.SetResult(true));
            return done.Task;
        }
    }

    public class DataSnapshot
    {
        readonly object value;

        internal DataSnapshot(object value) { this.value = value; }

        public object Value { get { return value; } }
        public bool Exists { get { return value != null; } }
        public DataSnapshot Child(string path) { return new DataSnapshot(FirebaseDatabase.At(value, FirebaseDatabase.Split(path))); }
    }

    /// <summary>
    /// This stub's event args carry only the snapshot; the SDK's also carry a DatabaseError, and
    /// its ChildChangedEventArgs also carry the previous child's name.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; private set; }
        internal ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
    }

    public class ChildChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; private set; }
        internal ChildChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
    }
}
