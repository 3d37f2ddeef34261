// Stand-in plumbing, not part of any library: runs the answers of the online stand-ins (GameSparks, Facebook,
// Firebase) on a later frame, from a hidden DontDestroyOnLoad behaviour made again once EngineLoop.Reset dropped it.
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

        public static void Add(Action act, float delay = 0f)
        {
            if (runner == null)
            {
                items.Clear();
                GameObject go = new GameObject("[online stand-ins]");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<LaterFrames>();
            }
            items.Add(new Item { frame = Time.frameCount, time = Time.realtimeSinceStartup + delay, act = act });
        }

        void Update()
        {
            for (int n = 0; n < items.Count; )
            {
                Item i = items[n];
                if (i.frame < Time.frameCount && i.time <= Time.realtimeSinceStartup) { items.RemoveAt(n); i.act(); }
                else n++;
            }
        }
    }
}
