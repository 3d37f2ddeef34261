// Stand-in plumbing, not part of any library: runs the answers of the device and server stand-ins (GameSparks,
// Facebook, Firebase, billing, Stan's Assets, Pushwoosh) on a later frame, and holds their state for one run of the
// engine, from a hidden DontDestroyOnLoad behaviour made again once EngineLoop.Reset dropped it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Stubs
{
    public class LaterFrames : MonoBehaviour
    {
        class Item { public int frame; public float time; public Action act; }
        static LaterFrames runner;
        static readonly List<Item> items = new List<Item>();
        static readonly Dictionary<Type, object> state = new Dictionary<Type, object>();

        static void Ensure()
        {
            if (runner != null)
                return;
            items.Clear();
            state.Clear();
            GameObject go = new GameObject("[stand-ins]");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LaterFrames>();
        }

        public static void Add(Action act, float delay = 0f)
        {
            Ensure();
            items.Add(new Item { frame = Time.frameCount, time = Time.realtimeSinceStartup + delay, act = act });
        }

        public static T State<T>() where T : new()
        {
            Ensure();
            object s;
            if (!state.TryGetValue(typeof(T), out s))
                state[typeof(T)] = s = new T();
            return (T)s;
        }

        void Update()
        {
            for (int n = 0; n < items.Count; )
            {
                Item i = items[n];
                if (i.frame < Time.frameCount && i.time <= Time.realtimeSinceStartup)
                {
                    items.RemoveAt(n);
                    try { i.act(); } catch (Exception x) { Debug.LogException(x); }
                }
                else n++;
            }
        }
    }
}
