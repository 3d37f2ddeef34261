// Stand-in for the GameSparks SDK core (GameSparks.Core): GS availability, GSData, typed requests and responses.
// Stand-in only: GS.HostStart() (the host calls it after loading the first scene; host setting "offline" keeps the
// service unavailable) and GS.HostReset() (makes it unavailable and drops every player, challenge and search the
// stand-in server holds; subscribers of GameSparksAvailable stay).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Stubs;

namespace GameSparks.Core
{
    public static class GS
    {
        public static event Action<bool> GameSparksAvailable;
        public static bool Available { get; private set; }

        public static void HostStart()
        {
            // Available becomes true at once, a frame ahead of the GameSparksAvailable(true)
            // event; in GameSparks both change together when the connection is made. When
            // "offline" is set, no event is raised at all.
            Available = !HostSettings.Has("offline");
            if (Available) LaterFrames.Add(() => { if (GameSparksAvailable != null) GameSparksAvailable(true); });
        }

        public static void HostReset()
        {
            Available = false;
            GSServer.Reset();
        }
    }

    public class GSData
    {
        internal readonly IDictionary<string, object> data;

        public GSData() : this(new Dictionary<string, object>()) { }
        public GSData(IDictionary<string, object> data) { this.data = data; }
        protected GSData(GSData other) : this(other.data) { }

        object Get(string key) { object v; return data.TryGetValue(key, out v) ? v : null; }
        public bool ContainsKey(string key) { return data.ContainsKey(key); }
        public string GetString(string key) { object v = Get(key); return v == null ? null : v.ToString(); }
        public int? GetInt(string key) { object v = Get(key); return v == null ? (int?)null : Convert.ToInt32(v); }
        public long? GetLong(string key) { object v = Get(key); return v == null ? (long?)null : Convert.ToInt64(v); }
        public float? GetFloat(string key) { object v = Get(key); return v == null ? (float?)null : Convert.ToSingle(v); }
        public bool? GetBoolean(string key) { object v = Get(key); return v == null ? (bool?)null : Convert.ToBoolean(v); }
        public GSData GetGSData(string key) { IDictionary<string, object> d = Get(key) as IDictionary<string, object>; return d == null ? null : new GSData(d); }
        internal IEnumerable<GSData> GetGSDataList(string key)
        {
            IEnumerable list = Get(key) as IEnumerable;
            return list == null ? Enumerable.Empty<GSData>() : list.Cast<IDictionary<string, object>>().Select(d => new GSData(d));
        }
        public string JSON { get { return JsonSerializer.Serialize(data); } }
        public override string ToString() { return JSON; }
    }

    public class GSEnumerable<T> : IEnumerable<T>
    {
        readonly List<T> items;
        public GSEnumerable(IEnumerable<T> items) { this.items = new List<T>(items); }
        public List<T> ToDynList() { return new List<T>(items); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class GSTypedResponse
    {
        public GSData BaseData { get; internal set; }
        public bool HasErrors { get { return BaseData.ContainsKey("error"); } }
        public GSData Errors { get { return BaseData.GetGSData("error"); } }
        public GSData ScriptData { get { return BaseData.GetGSData("scriptData"); } }
        public string RequestId { get { return BaseData.GetString("requestId"); } }
    }

    public abstract class GSTypedRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse, new()
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
        readonly Func<Dictionary<string, object>, Dictionary<string, object>> endpoint;
        readonly bool needsAuth;

        internal GSTypedRequest(Func<Dictionary<string, object>, Dictionary<string, object>> endpoint, bool needsAuth = true)
        {
            this.endpoint = endpoint;
            this.needsAuth = needsAuth;
        }

        protected TRequest Set(string key, object value) { data[key] = value; return (TRequest)this; }

        public void Send(Action<TResponse> callback)
        {
            LaterFrames.Add(() =>
            {
                TResponse response = new TResponse { BaseData = new GSData(GSServer.Answer(endpoint, data, needsAuth)) };
                if (callback != null) callback(response);
            });
        }
    }
}
