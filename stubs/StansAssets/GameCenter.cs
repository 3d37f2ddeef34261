// Stand-in for Stan's Assets iOS Native Game Center (GameCenterManager, GK_Player, GK_PhotoSize,
// GK_UserPhotoLoadResult): Init signs in, on a later frame, a local player named by the host setting
// "gamecenter-player" (fallback "Player") and fails when the host has "offline". Scores and achievements are kept
// in memory for this run and printed.
using System;
using System.Collections.Generic;
using System.Linq;
using SA.Common.Models;
using Stubs;
using UnityEngine;

/// <summary>
/// Every callback is queued through LaterFrames, and the signed-in player, scores, achievement
/// progress and auth subscribers sit in one LaterFrames state object that all GameCenterManager
/// members read.
/// </summary>
public enum GK_PhotoSize { GKPhotoSizeSmall, GKPhotoSizeNormal }

public class GK_UserPhotoLoadResult : Result
{
    public Texture2D Photo { get; private set; }
    public GK_PhotoSize Size { get; private set; }
    public GK_UserPhotoLoadResult(GK_PhotoSize size, Texture2D photo) : base(photo != null) { Size = size; Photo = photo; }
}

public class GK_Player
{
    public string Id { get; private set; }
    public string Alias { get; private set; }
    public string DisplayName { get; private set; }
    public event Action<GK_UserPhotoLoadResult> OnPlayerPhotoLoaded;

    public GK_Player(string name)
    {
        Alias = DisplayName = name;
        hash = name.Aggregate(17u, (h, c) => h * 31u + c);
        Id = "G:" + hash;
    }

    readonly uint hash;

    public void LoadPhoto(GK_PhotoSize size)
    {
        // Game Center would deliver the player's own picture; here it is a single-colour square,
        // 48 pixels a side for the small size and 96 otherwise, coloured from the low three bytes
        // of the name's hash.
        int side = size == GK_PhotoSize.GKPhotoSizeSmall ? 48 : 96;
        LaterFrames.Add(() =>
        {
            Texture2D photo = new Texture2D(side, side);
            photo.SetPixels(Enumerable.Repeat(new Color((hash & 255) / 255f, (hash >> 8 & 255) / 255f, (hash >> 16 & 255) / 255f), side * side).ToArray());
            photo.Apply();
            GK_UserPhotoLoadResult res = new GK_UserPhotoLoadResult(size, photo);
            if (OnPlayerPhotoLoaded != null) OnPlayerPhotoLoaded(res);
        });
    }
}

public static class GameCenterManager
{
    class State { public Action<Result> authFinished; public GK_Player player; public Dictionary<string, double> scores = new Dictionary<string, double>(); public Dictionary<string, float> achievements = new Dictionary<string, float>(); }
    static State S { get { return LaterFrames.State<State>(); } }

    public static event Action<Result> OnAuthFinished { add { S.authFinished += value; } remove { S.authFinished -= value; } }
    public static bool IsInitialized { get { return S.player != null; } }
    public static GK_Player Player { get { return S.player; } }

    public static void Init()
    {
        LaterFrames.Add(() =>
        {
            bool ok = HostSettings.Get("offline", "false") == "false";
            if (ok) S.player = new GK_Player(HostSettings.Get("gamecenter-player", "Player"));
            Debug.Log("[GameCenter] " + (ok ? "signed in as " + S.player.Alias : "sign-in failed: offline"));
            if (S.authFinished != null) S.authFinished(new Result(ok));
        });
    }

    static bool Check(string what)
    {
        if (!IsInitialized) Debug.Log("[GameCenter] " + what + " refused: no player signed in");
        return IsInitialized;
    }

    public static void ReportScore(double score, string leaderboardId)
    {
        if (!Check("score " + score + " for " + leaderboardId)) return;
        S.scores[leaderboardId] = score;
        Debug.Log("[GameCenter] " + S.player.Alias + " reported " + score + " to " + leaderboardId);
    }

    public static void ShowLeaderboard(string leaderboardId)
    {
        double score;
        if (Check("leaderboard " + leaderboardId))
            Debug.Log("[GameCenter] leaderboard " + leaderboardId + ": " + (S.scores.TryGetValue(leaderboardId, out score) ? S.player.Alias + " " + score : "no scores"));
    }

    public static float GetAchievementProgress(string id)
    {
        float p;
        return S.achievements.TryGetValue(id, out p) ? p : 0f;
    }

    public static void SubmitAchievement(float percent, string id) { SubmitAchievement(percent, id, true); }

    public static void SubmitAchievement(float percent, string id, bool isCompleteNotification)
    {
        if (!Check("achievement " + id)) return;
        float before = GetAchievementProgress(id);
        float now = S.achievements[id] = Mathf.Clamp(Mathf.Max(before, percent), 0f, 100f);
        Debug.Log("[GameCenter] achievement " + id + " " + now + "%" + (now >= 100f && before < 100f && isCompleteNotification ? " - completed!" : ""));
    }

    public static void ShowAchievements()
    {
        if (Check("achievements"))
            Debug.Log("[GameCenter] achievements: " + (S.achievements.Count == 0 ? "none" : string.Join(", ", S.achievements.Select(a => a.Key + " " + a.Value + "%"))));
    }
}
