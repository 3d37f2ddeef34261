// Stand-in plumbing, not part of any library: a hidden DontDestroyOnLoad behaviour that runs the answers of the
// billing, Stan's Assets and Pushwoosh stand-ins on a later frame and holds their state for one run of the engine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Stubs
{
    public class MiscRunner : MonoBehaviour
    {
        static MiscRunner runner;
        readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();
        readonly Dictionary<Type, object> state = new Dictionary<Type, object>();

        static MiscRunner Get()
        {
            if (runner == null)
            {
                GameObject go = new GameObject("~MiscStandIns");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<MiscRunner>();
            }
            return runner;
        }

        public static void Later(Action answer) { Get().queue.Add(new KeyValuePair<int, Action>(Time.frameCount, answer)); }

        public static T State<T>() where T : new()
        {
            object s;
            if (!Get().state.TryGetValue(typeof(T), out s))
                runner.state[typeof(T)] = s = new T();
            return (T)s;
        }

        void Update()
        {
            List<KeyValuePair<int, Action>> due = queue.FindAll(e => e.Key < Time.frameCount);
            queue.RemoveAll(e => e.Key < Time.frameCount);
            foreach (KeyValuePair<int, Action> e in due)
                try { e.Value(); } catch (Exception x) { Debug.LogException(x); }
        }
    }
}
