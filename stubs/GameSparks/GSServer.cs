// Stand-in for the GameSparks backend: players, LogEvent data, leaderboards, challenges, matchmaking and uploads, kept in memory
// from what this run sent. User ids are hashes of the user name; the country comes from host setting "country"
// (default US); matchmaking pairs the player with one stand-in peer named by host setting "match-peer" (default PEER),
// or with the player who waits in the match group. Host setting "challenger" (name,tier,country[,seconds]) registers a
// second player who challenges the device once it has logged in, or that many seconds later; the answers the challenger
// gets are printed. Each distinct player added to a league (LEAGUE_ADD "season_tier") is counted into the Firebase
// stand-in's current season.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using GameSparks.Api.Messages;
using Firebase.Database;
using Stubs;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace GameSparks.Core
{
    internal static class GSServer
    {
        internal class Player
        {
            public string id, userName, password, displayName, fbId;
            public bool hidden;
            public readonly Dictionary<string, List<D>> events = new Dictionary<string, List<D>>();
        }

        class Challenge
        {
            public string id, challenger, message, state = "ISSUED";
            public List<string> challenged;
            public DateTime end;
            public bool Open { get { return state == "ISSUED" && end > DateTime.UtcNow; } }
        }

        const float MatchSeconds = 2f;
        internal const int SelfPeer = 1, OtherPeer = 2;
        static readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        static readonly Dictionary<string, Challenge> challenges = new Dictionary<string, Challenge>();
        internal static Player current;
        static D search;
        static int counter;

        internal static void Reset() { players.Clear(); challenges.Clear(); current = null; search = null; }

        internal static D Answer(Func<D, D> endpoint, D request, bool needsAuth)
        {
            if (!GS.Available) return Err("gameSparks", "UNAVAILABLE");
            if (needsAuth && current == null) return Err("authentication", "NOTAUTHORIZED");
            return endpoint(request);
        }

        static D Err(string key, string value) { return Ok("error", Ok(key, value)); }
        static D Ok(params object[] kv)
        {
            D d = new D();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }
        static object V(D d, string key) { object v; return d.TryGetValue(key, out v) ? v : null; }
        static string S(D d, string key) { return V(d, key) as string; }
        static long L(D d, string key) { return Convert.ToInt64(V(d, key)); }
        static bool B(D d, string key) { return V(d, key) is bool b && b; }
        /// <summary>
        /// Ids here come from the SHA-1 of fixed text, so a given user name, Facebook id or counter
        /// value yields the same 24-character id in every run, whereas GameSparks assigns ids on
        /// its server.
        /// </summary>
        static string Hash(string s) { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s))).Substring(0, 24).ToLowerInvariant(); }
        static Player ByName(string userName) { return players.Values.FirstOrDefault(p => userName != null && p.userName == userName); }
        static Player ById(string id) { Player p; return id != null && players.TryGetValue(id, out p) ? p : null; }
        static Challenge ChallengeById(string id) { Challenge c; return id != null && challenges.TryGetValue(id, out c) ? c : null; }
        static List<D> Events(Player p, string key) { List<D> l; return p.events.TryGetValue(key, out l) ? l : new List<D>(); }
        static string UploadPath(string id) { return Path.Combine(Application.persistentDataPath, "gameSparksUploads", id + ".png"); }

        static void Raise<T>(Func<Action<T>> listener, D data, float delay = 0f) where T : GSTypedResponse, new()
        {
            LaterFrames.Add(() => { Action<T> l = listener(); if (l != null) l(new T { BaseData = new GSData(data) }); }, delay);
        }

        static D Session(Player p, bool newPlayer)
        {
            current = p;
            ChallengeFrom(HostSettings.Get("challenger", "").Split(','));
            D save = Events(p, "SAVE_CLOUD").LastOrDefault();
            return Ok("userId", p.id, "displayName", p.displayName, "newPlayer", newPlayer,
                "scriptData", Ok("hasPreviousCloud", save != null, "cloudSaveTicks", save == null ? 0L : L(save, "TICKS")));
        }

        internal static D Register(D q)
        {
            string name = S(q, "userName");
            if (string.IsNullOrEmpty(name)) return Err("USERNAME", "REQUIRED");
            if (ByName(name) != null) { D taken = Err("USERNAME", "TAKEN"); taken["newPlayer"] = false; return taken; }
            Player p = new Player { id = Hash("user:" + name), userName = name, password = S(q, "password"), displayName = S(q, "displayName") };
            players[p.id] = p;
            return Session(p, true);
        }

        internal static D Authenticate(D q)
        {
            Player p = ByName(S(q, "userName"));
            if (p == null || p.password != S(q, "password")) return Err("DETAILS", "UNRECOGNISED");
            return Session(p, false);
        }

        internal static D FacebookConnect(D q)
        {
            string token = S(q, "accessToken") ?? "";
            int bar = token.IndexOf('|');
            string fbId = bar > 0 ? token.Substring(0, bar) : null;
            if (fbId == null || !fbId.All(char.IsDigit)) return Err("accessToken", "INVALID");
            Player p = players.Values.FirstOrDefault(x => x.fbId == fbId);
            if (p == null && current != null && !B(q, "doNotLinkToCurrentPlayer")) (p = current).fbId = fbId;
            if (p == null)
            {
                p = new Player { id = Hash("facebook:" + fbId), fbId = fbId };
                players[p.id] = p;
                return Session(p, true);
            }
            if (current != null && p != current && !B(q, "switchIfPossible")) return Err("accessToken", "ACCOUNT_ALREADY_LINKED");
            return Session(p, false);
        }

        internal static D SocialDisconnect(D q)
        {
            if (S(q, "systemId") != "FB" || current.fbId == null) return Err("systemId", "NOT_LINKED");
            if (current.userName == null) return Err("systemId", "NO_OTHER_CREDENTIALS");
            current.fbId = null;
            return Ok();
        }

        internal static D AccountDetails(D q)
        {
            return Ok("userId", current.id, "displayName", current.displayName, "location", Ok("country", HostSettings.Get("country", "US")));
        }

        internal static D ChangeUserDetails(D q)
        {
            string name = S(q, "userName");
            Player owner = ByName(name);
            if (owner != null && owner != current) return Err("USERNAME", "TAKEN");
            if (name != null) current.userName = name;
            if (q.ContainsKey("newPassword")) current.password = S(q, "newPassword");
            if (q.ContainsKey("displayName")) current.displayName = S(q, "displayName");
            return Ok();
        }

        static void ChallengeFrom(string[] who)
        {
            if (who.Length < 3 || ByName(who[0]) != null) return;
            Player from = new Player { id = Hash("user:" + who[0]), userName = who[0], displayName = who[0] };
            players[from.id] = from;
            Challenge c = new Challenge { id = Hash("challenge:" + (++counter)), challenger = from.id, challenged = new List<string> { current.id },
                message = from.id + "," + who[1] + "," + who[2] + ",", end = DateTime.UtcNow.AddMinutes(10) };
            challenges[c.id] = c;
            Raise(() => ChallengeIssuedMessage.Listener, ChallengeData(c, c.message), who.Length > 3 ? float.Parse(who[3], System.Globalization.CultureInfo.InvariantCulture) : 0f);
        }

        /// <summary>
        /// This always answers with an empty friends list, whereas GameSparks lists the player's
        /// friends who also play the game.
        /// </summary>
        internal static D ListGameFriends(D q) { return Ok("friends", new List<object>()); }

        /// <summary>
        /// Only the two short codes checked below are recognised, and a result always arrives after
        /// the fixed MatchSeconds, whereas GameSparks matches come from the game's own match
        /// configuration.
        /// </summary>
        internal static D Matchmaking(D q)
        {
            string code = S(q, "matchShortCode"), group = S(q, "matchGroup");
            if (code != "1V1_LEAGUE" && code != "CHALLENGE_LEAGUE") return Err("matchShortCode", "NOT_FOUND");
            if (S(q, "action") == "cancel")
            {
                if (search != null && S(search, "matchShortCode") == code && S(search, "matchGroup") == group) search = null;
                return Ok();
            }
            D mine = search = new D(q);
            Player p = current, waiting = ById(group) == p ? null : ById(group);
            LaterFrames.Add(() =>
            {
                if (search != mine) return;
                search = null;
                if (group != null && !challenges.Values.Any(c => c.Open && c.challenger == group))
                {
                    Raise(() => MatchNotFoundMessage.Listener, Ok("matchShortCode", code, "matchGroup", group));
                    return;
                }
                List<object> participants = new List<object> {
                    Ok("id", p.id, "displayName", p.displayName, "peerId", SelfPeer),
                    Ok("id", waiting == null ? Hash("peer:" + code) : waiting.id, "displayName", waiting == null ? HostSettings.Get("match-peer", "PEER") : waiting.displayName, "peerId", OtherPeer) };
                Raise(() => MatchFoundMessage.Listener, Ok("matchId", Hash("match:" + (++counter)), "matchShortCode", code, "matchGroup", group, "participants", participants));
            }, MatchSeconds);
            return Ok();
        }

        static D ChallengeData(Challenge c, string message)
        {
            Player from = ById(c.challenger);
            return Ok("challenge", Ok("challengeId", c.id, "challenger", Ok("id", c.challenger, "name", from == null ? null : from.displayName)), "message", message);
        }

        internal static D CreateChallenge(D q)
        {
            if (S(q, "challengeShortCode") != "FRIEND_CHALLENGE") return Err("challengeShortCode", "INVALID");
            List<string> users = V(q, "usersToChallenge") as List<string> ?? new List<string>();
            if (users.Count == 0 || users.Any(u => ById(u) == null)) return Err("usersToChallenge", "INVALID");
            Challenge c = new Challenge { id = Hash("challenge:" + (++counter)), challenger = current.id, challenged = users, message = S(q, "challengeMessage"),
                end = V(q, "endTime") is DateTime end ? end : DateTime.UtcNow.AddDays(1) };
            challenges[c.id] = c;
            if (users.Contains(current.id)) Raise(() => ChallengeIssuedMessage.Listener, ChallengeData(c, c.message));
            return Ok("challengeInstanceId", c.id);
        }

        internal static D DeclineChallenge(D q)
        {
            Challenge c = ChallengeById(S(q, "challengeInstanceId"));
            if (c == null || !c.Open || !c.challenged.Contains(current.id)) return Err("challengeInstanceId", "INVALID");
            c.state = "DECLINED";
            if (c.challenger == current.id) Raise(() => ChallengeDeclinedMessage.Listener, ChallengeData(c, S(q, "message")));
            else Debug.Log("[GameSparks] " + ById(c.challenger).displayName + "'s challenge declined: " + S(q, "message"));
            return Ok();
        }

        internal static D WithdrawChallenge(D q)
        {
            Challenge c = ChallengeById(S(q, "challengeInstanceId"));
            if (c == null || !c.Open || c.challenger != current.id) return Err("challengeInstanceId", "INVALID");
            c.state = "WITHDRAWN";
            if (c.challenged.Contains(current.id)) Raise(() => ChallengeWithdrawnMessage.Listener, ChallengeData(c, null));
            return Ok();
        }

        /// <summary>
        /// This returns a file URI under Application.persistentDataPath instead of an HTTP upload
        /// address, and the upload-complete message is raised by polling every half second until a
        /// file appears at that path.
        /// </summary>
        internal static D GetUploadUrl(D q)
        {
            string id = current.id + "-" + (++counter), path = UploadPath(id);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);
            AwaitUpload(id, path);
            return Ok("url", new Uri(path).AbsoluteUri);
        }

        static void AwaitUpload(string id, string path)
        {
            LaterFrames.Add(() =>
            {
                if (File.Exists(path)) Raise(() => UploadCompleteMessage.Listener, Ok("uploadId", id));
                else AwaitUpload(id, path);
            }, 0.5f);
        }

        internal static D GetUploaded(D q)
        {
            string id = S(q, "uploadId");
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(UploadPath(id))) return Err("uploadId", "INVALID");
            return Ok("url", new Uri(UploadPath(id)).AbsoluteUri);
        }

        static Dictionary<Player, D> Standings(long season, string country = null)
        {
            Dictionary<Player, D> s = new Dictionary<Player, D>();
            foreach (Player p in players.Values)
            {
                D last = p.hidden ? null : Events(p, "RP_SET").LastOrDefault(e => (season < 0 || L(e, "SEASON") == season) && (country == null || S(e, "COUNTRY") == country));
                if (last != null) s[p] = last;
            }
            return s;
        }

        static int Rank(Dictionary<Player, D> s, Player p, string attribute) { return s.Values.Count(e => L(e, attribute) > L(s[p], attribute)) + 1; }

        internal static D LeaderboardData(D q)
        {
            string[] parts = (S(q, "leaderboardShortCode") ?? "").Split('.');
            int s = Array.IndexOf(parts, "SEASON"), c = Array.IndexOf(parts, "COUNTRY");
            long season;
            if (!parts[0].StartsWith("SEASON_LEADERBOARD") || s < 0 || s + 1 >= parts.Length || !long.TryParse(parts[s + 1], out season)) return Err("leaderboardShortCode", "INVALID");
            Dictionary<Player, D> board = Standings(season, c >= 0 && c + 1 < parts.Length ? parts[c + 1] : null);
            long count = V(q, "entryCount") == null ? long.MaxValue : L(q, "entryCount");
            List<object> rows = board.Keys.Select(p => new { p, rank = Rank(board, p, "RP") }).OrderBy(r => r.rank).Take((int)Math.Min(count, int.MaxValue))
                .Select(r => (object)Ok("rank", (long)r.rank, "userId", r.p.id, "userName", r.p.displayName, "country", S(board[r.p], "COUNTRY"), "RP", L(board[r.p], "RP"), "XP", L(board[r.p], "XP"))).ToList();
            return Ok("data", rows);
        }

        static void RaceStats(D into, string prefix, IEnumerable<D> races)
        {
            int won = 0, total = 0, streak = 0, best = 0;
            foreach (D r in races)
            {
                total++;
                if (L(r, "WON") != 0) { won++; best = Math.Max(best, ++streak); } else streak = 0;
            }
            into[prefix + "racesWon"] = won;
            into[prefix + "racesTotal"] = total;
            into[prefix + "highestwinstreak"] = best;
        }

        static void CountLeague(string name)
        {
            string[] league = (name ?? "").Split('_');
            int tier;
            FirebaseDatabase db = FirebaseDatabase.DefaultInstance;
            if (league.Length != 2 || !int.TryParse(league[1], out tier) || tier < 1 || Convert.ToString(db.Value("seasons/current/number")) != league[0]) return;
            db.GetReference("seasons/current/playerCounts/" + (tier - 1)).SetValueAsync(players.Values.Count(p => Events(p, "LEAGUE_ADD").Any(e => S(e, "NAME") == name)));
        }

        /// <summary>
        /// Only the event keys in this switch get an answer and their scriptData is built here,
        /// whereas in GameSparks the event keys and attributes are configured for the game and
        /// their responses come from its Cloud Code.
        /// </summary>
        internal static D LogEvent(D q)
        {
            D a = (D)q["attributes"];
            string key = S(q, "eventKey");
            switch (key)
            {
                case "SAVE_IMAGE": case "SAVE_CLOUD": case "RP_SET": case "LEAGUE_ADD":
                    if (!current.events.ContainsKey(key)) current.events[key] = new List<D>();
                    current.events[key].Add(new D(a));
                    if (key == "LEAGUE_ADD") CountLeague(S(a, "NAME"));
                    return Ok();
                case "SHOW_PLAYER":
                    current.hidden = false;
                    return Ok();
                case "HIDE_PLAYER":
                    Player hide = ById(S(a, "PLAYERID"));
                    if (hide == null) return Err("PLAYERID", "INVALID");
                    hide.hidden = true;
                    return Ok();
                case "LOAD_CLOUD":
                    D save = Events(current, "SAVE_CLOUD").LastOrDefault();
                    if (save == null) return Err("cloudData", "NOT_FOUND");
                    return Ok("scriptData", Ok("cloudData", Ok("save", S(save, "DATA"), "ticks", L(save, "TICKS"))));
                case "GET_PERCENTILE":
                    Dictionary<Player, D> rp = Standings(L(a, "SEASON"));
                    return Ok("scriptData", Ok("percentile", rp.ContainsKey(current) ? 100f * Rank(rp, current, "RP") / rp.Count : -1f));
                case "PLAYER_GET":
                    Player t = ById(S(a, "PLAYERID"));
                    if (t == null) return Err("PLAYERID", "INVALID");
                    Dictionary<Player, D> season = Standings(L(a, "SEASON")), total = Standings(-1);
                    D seasonData = new D(), raceData = new D(), leaderboardData = new D();
                    if (season.ContainsKey(t)) { seasonData["rank"] = Rank(season, t, "RP"); seasonData["RP"] = L(season[t], "RP"); }
                    if (total.ContainsKey(t)) { leaderboardData["rank"] = Rank(total, t, "TOTALRP"); leaderboardData["TOTALRP"] = L(total[t], "TOTALRP"); }
                    List<D> races = Events(t, "RP_SET");
                    RaceStats(raceData, "", races);
                    foreach (long s in races.Select(r => L(r, "SEASON")).Distinct()) RaceStats(raceData, "season" + s, races.Where(r => L(r, "SEASON") == s));
                    D image = Events(t, "SAVE_IMAGE").LastOrDefault();
                    return Ok("scriptData", Ok("seasonData", seasonData, "raceData", raceData, "leaderboardData", leaderboardData, "imageURL", image == null ? "" : S(image, "URL") ?? ""));
            }
            return Err("eventKey", "INVALID");
        }
    }
}
