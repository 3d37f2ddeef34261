/*
 * Keeps one shared object holding a real-time match's host, access token, port and match numbers,
 * created when first requested.
 */
using UnityEngine;
public class GameSparksRealtimeMatch
{
        private static GameSparksRealtimeMatch _instance;

        public string HostURL;
        public string AccessToken;
        public int PortID;
        public int MatchID;
        public static GameSparksRealtimeMatch Instance
        {
            // The first read creates the object; later reads return that same object, so assigned
            // fields stay visible to every caller.
            get { if (_instance == null) { _instance = new GameSparksRealtimeMatch(); }

                return _instance;
            }
        }
}
