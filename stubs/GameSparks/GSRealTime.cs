// Stand-in for the GameSparks real-time SDK (GameSparks.RT and the GameSparksRTUnity component). The session holds
// the player and one stand-in peer: every packet the player sends to the others comes back as the peer's, and the
// server part answers: all players connected (100), clock sync (101) and start time (201, once loading finished:
// 200) read from the wall clock, as a server's; input echoes (302/303 for 300/301), both finish times (400) and a
// tick (600) every second of the player loop. The stand-in peer leaves only when HostPeerLeaves() (stand-in only)
// makes it stop answering; Disconnect ends the session quietly.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameSparks.Core;
using GameSparks.RT;
using GameSparks.Api.Messages;
using Stubs;

namespace GameSparks.RT
{
    public static class GameSparksRT
    {
        public enum DeliveryIntent { RELIABLE, UNRELIABLE, UNRELIABLE_SEQUENCED }
    }

    public class RTData : IDisposable
    {
        readonly Dictionary<uint, object> fields = new Dictionary<uint, object>();

        public static RTData Get() { return new RTData(); }
        public void Dispose() { fields.Clear(); }
        internal RTData Copy() { RTData d = new RTData(); foreach (var f in fields) d.fields[f.Key] = f.Value; return d; }

        RTData Set(uint index, object value) { fields[index] = value; return this; }
        object Field(uint index) { object v; return fields.TryGetValue(index, out v) ? v : null; }
        public RTData SetInt(uint index, int value) { return Set(index, value); }
        public RTData SetLong(uint index, long value) { return Set(index, value); }
        public RTData SetFloat(uint index, float value) { return Set(index, value); }
        public RTData SetString(uint index, string value) { return Set(index, value); }
        public RTData SetVector3(uint index, Vector3 value) { return Set(index, value); }
        public int? GetInt(uint index) { object v = Field(index); return v == null ? (int?)null : Convert.ToInt32(v); }
        public long? GetLong(uint index) { object v = Field(index); return v == null ? (long?)null : Convert.ToInt64(v); }
        public float? GetFloat(uint index) { object v = Field(index); return v == null ? (float?)null : Convert.ToSingle(v); }
        public string GetString(uint index) { return Field(index) as string; }
        public Vector3? GetVector3(uint index) { return Field(index) as Vector3?; }
        public override string ToString() { return "{" + string.Join(",", fields.Select(f => f.Key + ":" + f.Value)) + "}"; }
    }

    public class RTPacket
    {
        public int OpCode { get; internal set; }
        public int Sender { get; internal set; }
        public RTData Data { get; internal set; }
        public override string ToString() { return "OpCode=" + OpCode + ",Sender=" + Sender + ",Data=" + Data; }
    }
}

public class GameSparksRTUnity : MonoBehaviour
{
    const long StartDelayMs = 10000;
    Action<int> onPlayerConnect;
    Action<bool> onReady;
    Action<RTPacket> onPacket;
    int self, peer;
    bool connected, peerGone;
    float nextTick;

    public int? PeerId { get; private set; }

    long ServerNow { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

    /// <summary>
    /// onPlayerDisconnect is not kept, so it is never called, even after HostPeerLeaves; the SDK
    /// calls it when a peer leaves the session.
    /// </summary>
    public void Configure(MatchFoundMessage message, Action<int> onPlayerConnect, Action<int> onPlayerDisconnect, Action<bool> onReady, Action<RTPacket> onPacket)
    {
        this.onPlayerConnect = onPlayerConnect;
        this.onReady = onReady;
        this.onPacket = onPacket;
        foreach (MatchFoundMessage._Participant p in message.Participants)
        {
            if (GSServer.current != null && p.Id == GSServer.current.id) self = p.PeerId.Value;
            else peer = p.PeerId.Value;
        }
    }

    public void Connect()
    {
        connected = true;
        nextTick = Time.realtimeSinceStartup + 1f;
        LaterFrames.Add(() =>
        {
            if (!connected) return;
            PeerId = self;
            onReady(true);
            onPlayerConnect(peer);
        });
        Deliver(100, 0, new RTData());
    }

    public void Disconnect()
    {
        connected = false;
    }

    public void HostPeerLeaves() { peerGone = true; }

    /// <summary>
    /// The delivery intent is ignored; every packet arrives on a later frame in send order, unlike
    /// the SDK, where unreliable packets may be dropped or reordered.
    /// </summary>
    public void SendData(int opCode, GameSparksRT.DeliveryIntent intent, RTData data, params int[] targetPlayers)
    {
        if (!connected) return;
        RTData copy = data.Copy();
        if (!peerGone && (targetPlayers.Length == 0 || targetPlayers.Contains(peer))) Deliver(opCode, peer, copy);
        RTData reply = new RTData();
        if (opCode == 101) Deliver(101, 0, reply.SetLong(1, copy.GetLong(1).Value).SetLong(2, ServerNow));
        else if (opCode == 200) Deliver(201, 0, reply.SetLong(1, ServerNow + StartDelayMs));
        else if (opCode == 300 || opCode == 301) Deliver(opCode + 2, 0, copy);
        else if (opCode == 400) Deliver(400, 0, reply.SetInt(1, self).SetFloat(2, copy.GetFloat(1).Value).SetInt(3, peer).SetFloat(4, copy.GetFloat(1).Value));
    }

    void Deliver(int opCode, int sender, RTData data)
    {
        LaterFrames.Add(() => { if (connected) onPacket(new RTPacket { OpCode = opCode, Sender = sender, Data = data }); });
    }

    void Update()
    {
        if (connected && Time.realtimeSinceStartup >= nextTick)
        {
            nextTick += 1f;
            Deliver(600, 0, new RTData());
        }
    }

    void OnDestroy()
    {
        connected = false;
    }
}
