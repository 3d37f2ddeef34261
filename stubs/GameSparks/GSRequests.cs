// Stand-in for the GameSparks SDK requests and responses (GameSparks.Api.Requests / GameSparks.Api.Responses):
// each request is answered on a later frame by the in-memory stand-in server (GSServer.cs).
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        readonly Dictionary<string, object> attributes = new Dictionary<string, object>();
        public LogEventRequest() : base(GSServer.LogEvent) { data["attributes"] = attributes; }
        public LogEventRequest SetEventKey(string key) { return Set("eventKey", key); }
        public LogEventRequest SetEventAttribute(string key, string value) { attributes[key] = value; return this; }
        public LogEventRequest SetEventAttribute(string key, long value) { attributes[key] = value; return this; }
    }

    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest() : base(GSServer.Register, false) { }
        public RegistrationRequest SetDisplayName(string name) { return Set("displayName", name); }
        public RegistrationRequest SetUserName(string name) { return Set("userName", name); }
        public RegistrationRequest SetPassword(string password) { return Set("password", password); }
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest() : base(GSServer.Authenticate, false) { }
        public AuthenticationRequest SetUserName(string name) { return Set("userName", name); }
        public AuthenticationRequest SetPassword(string password) { return Set("password", password); }
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base(GSServer.FacebookConnect, false) { }
        public FacebookConnectRequest SetAccessToken(string token) { return Set("accessToken", token); }
        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool value) { return Set("doNotLinkToCurrentPlayer", value); }
        public FacebookConnectRequest SetSwitchIfPossible(bool value) { return Set("switchIfPossible", value); }
        public FacebookConnectRequest SetSyncDisplayName(bool value) { return Set("syncDisplayName", value); }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        public AccountDetailsRequest() : base(GSServer.AccountDetails) { }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base(GSServer.ChangeUserDetails) { }
        public ChangeUserDetailsRequest SetDisplayName(string name) { return Set("displayName", name); }
        public ChangeUserDetailsRequest SetUserName(string name) { return Set("userName", name); }
        public ChangeUserDetailsRequest SetNewPassword(string password) { return Set("newPassword", password); }
    }

    public class SocialDisconnectRequest : GSTypedRequest<SocialDisconnectRequest, SocialDisconnectResponse>
    {
        public SocialDisconnectRequest() : base(GSServer.SocialDisconnect) { }
        public SocialDisconnectRequest SetSystemId(string systemId) { return Set("systemId", systemId); }
    }

    public class ListGameFriendsRequest : GSTypedRequest<ListGameFriendsRequest, ListGameFriendsResponse>
    {
        public ListGameFriendsRequest() : base(GSServer.ListGameFriends) { }
    }

    public class MatchmakingRequest : GSTypedRequest<MatchmakingRequest, MatchmakingResponse>
    {
        public MatchmakingRequest() : base(GSServer.Matchmaking) { }
        public MatchmakingRequest SetMatchShortCode(string code) { return Set("matchShortCode", code); }
        public MatchmakingRequest SetSkill(long skill) { return Set("skill", skill); }
        public MatchmakingRequest SetMatchGroup(string group) { return Set("matchGroup", group); }
        public MatchmakingRequest SetAction(string action) { return Set("action", action); }
    }

    public class CreateChallengeRequest : GSTypedRequest<CreateChallengeRequest, CreateChallengeResponse>
    {
        public CreateChallengeRequest() : base(GSServer.CreateChallenge) { }
        public CreateChallengeRequest SetAccessType(string type) { return Set("accessType", type); }
        public CreateChallengeRequest SetChallengeShortCode(string code) { return Set("challengeShortCode", code); }
        public CreateChallengeRequest SetChallengeMessage(string message) { return Set("challengeMessage", message); }
        public CreateChallengeRequest SetUsersToChallenge(List<string> users) { return Set("usersToChallenge", new List<string>(users)); }
        public CreateChallengeRequest SetEndTime(DateTime time) { return Set("endTime", time); }
    }

    public class DeclineChallengeRequest : GSTypedRequest<DeclineChallengeRequest, DeclineChallengeResponse>
    {
        public DeclineChallengeRequest() : base(GSServer.DeclineChallenge) { }
        public DeclineChallengeRequest SetMessage(string message) { return Set("message", message); }
        public DeclineChallengeRequest SetChallengeInstanceId(string id) { return Set("challengeInstanceId", id); }
    }

    public class WithdrawChallengeRequest : GSTypedRequest<WithdrawChallengeRequest, WithdrawChallengeResponse>
    {
        public WithdrawChallengeRequest() : base(GSServer.WithdrawChallenge) { }
        public WithdrawChallengeRequest SetChallengeInstanceId(string id) { return Set("challengeInstanceId", id); }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base(GSServer.LeaderboardData) { }
        public LeaderboardDataRequest SetLeaderboardShortCode(string code) { return Set("leaderboardShortCode", code); }
        public LeaderboardDataRequest SetEntryCount(long count) { return Set("entryCount", count); }
    }

    public class GetUploadUrlRequest : GSTypedRequest<GetUploadUrlRequest, GetUploadUrlResponse>
    {
        public GetUploadUrlRequest() : base(GSServer.GetUploadUrl) { }
    }

    public class GetUploadedRequest : GSTypedRequest<GetUploadedRequest, GetUploadedResponse>
    {
        public GetUploadedRequest() : base(GSServer.GetUploaded) { }
        public GetUploadedRequest SetUploadId(string id) { return Set("uploadId", id); }
    }
}

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse { }
    public class MatchmakingResponse : GSTypedResponse { }
    public class DeclineChallengeResponse : GSTypedResponse { }
    public class WithdrawChallengeResponse : GSTypedResponse { }
    public class SocialDisconnectResponse : GSTypedResponse { }
    public class ChangeUserDetailsResponse : GSTypedResponse { }

    public class AuthenticationResponse : GSTypedResponse
    {
        public string UserId { get { return BaseData.GetString("userId"); } }
        public bool? NewPlayer { get { return BaseData.GetBoolean("newPlayer"); } }
    }

    public class RegistrationResponse : AuthenticationResponse { }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public string UserId { get { return BaseData.GetString("userId"); } }
        public _Location Location { get { GSData d = BaseData.GetGSData("location"); return d == null ? null : new _Location(d); } }

        public class _Location : GSData
        {
            public _Location(GSData data) : base(data) { }
            public string Country { get { return GetString("country"); } }
        }
    }

    public class CreateChallengeResponse : GSTypedResponse
    {
        public string ChallengeInstanceId { get { return BaseData.GetString("challengeInstanceId"); } }
    }

    public class ListGameFriendsResponse : GSTypedResponse
    {
        public GSEnumerable<_Player> Friends { get { return new GSEnumerable<_Player>(System.Linq.Enumerable.Select(BaseData.GetGSDataList("friends"), d => new _Player(d))); } }

        public class _Player : GSData
        {
            public _Player(GSData data) : base(data) { }
            public string Id { get { return GetString("id"); } }
            public string DisplayName { get { return GetString("displayName"); } }
            public bool? Online { get { return GetBoolean("online"); } }
        }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public GSEnumerable<_LeaderboardData> Data { get { return new GSEnumerable<_LeaderboardData>(System.Linq.Enumerable.Select(BaseData.GetGSDataList("data"), d => new _LeaderboardData(d))); } }

        public class _LeaderboardData : GSData
        {
            public _LeaderboardData(GSData data) : base(data) { }
            public long? Rank { get { return GetLong("rank"); } }
            public string UserId { get { return GetString("userId"); } }
            public string UserName { get { return GetString("userName"); } }
            public string Country { get { return GetString("country"); } }
            public long? GetNumberValue(string name) { return GetLong(name); }
        }
    }

    public class GetUploadUrlResponse : GSTypedResponse
    {
        public string Url { get { return BaseData.GetString("url"); } }
    }

    public class GetUploadedResponse : GSTypedResponse
    {
        public string Url { get { return BaseData.GetString("url"); } }
    }
}
