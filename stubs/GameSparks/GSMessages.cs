// Stand-in for the GameSparks SDK messages (GameSparks.Api.Messages): the stand-in server raises them to the static
// Listener of each message type on a later frame.
using System;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public class GSMessage : GSTypedResponse { }

    public class ScriptMessage : GSMessage
    {
        public static Action<ScriptMessage> Listener;
        public string ExtCode { get { return BaseData.GetString("extCode"); } }
        public GSData Data { get { return BaseData.GetGSData("data"); } }
    }

    public class UploadCompleteMessage : GSMessage
    {
        public static Action<UploadCompleteMessage> Listener;
    }

    public abstract class ChallengeMessage : GSMessage
    {
        public string Message { get { return BaseData.GetString("message"); } }
        public _Challenge Challenge { get { return new _Challenge(BaseData.GetGSData("challenge")); } }

        public class _Challenge : GSData
        {
            public _Challenge(GSData data) : base(data) { }
            public string ChallengeId { get { return GetString("challengeId"); } }
            public _PlayerDetail Challenger { get { return new _PlayerDetail(GetGSData("challenger")); } }
        }

        public class _PlayerDetail : GSData
        {
            public _PlayerDetail(GSData data) : base(data) { }
            public string Name { get { return GetString("name"); } }
        }
    }

    public class ChallengeIssuedMessage : ChallengeMessage { public static Action<ChallengeIssuedMessage> Listener; }
    public class ChallengeWithdrawnMessage : ChallengeMessage { public static Action<ChallengeWithdrawnMessage> Listener; }
    public class ChallengeDeclinedMessage : ChallengeMessage { public static Action<ChallengeDeclinedMessage> Listener; }

    public class MatchNotFoundMessage : GSMessage
    {
        public static Action<MatchNotFoundMessage> Listener;
    }

    public class MatchFoundMessage : GSMessage
    {
        public static Action<MatchFoundMessage> Listener;
        public GSEnumerable<_Participant> Participants { get { return new GSEnumerable<_Participant>(BaseData.GetGSDataList("participants").Select(d => new _Participant(d))); } }

        public class _Participant : GSData
        {
            public _Participant(GSData data) : base(data) { }
            public string Id { get { return GetString("id"); } }
            public string DisplayName { get { return GetString("displayName"); } }
            public int? PeerId { get { return GetInt("peerId"); } }
        }
    }
}
