/*
 * Keeps one persistent object that tracks a shared season record in the Firebase Realtime Database
 * and relays chat messages. Start subscribes to "seasons/current". SeasonChanged parses each
 * value: if the record is missing or expired it writes a new season, and otherwise it publishes
 * the season in ThisSeasonInfo and LastSeasonInfo and in storedSeason, which Update watches for
 * the end time. SetCallback attaches one ChildAdded listener to the last 30 entries of "chat/0",
 * and AddPublicMessage pushes an entry to the channel it is given.
 */
using UnityEngine;
using System.Collections.Generic;
using Firebase.Database;

public class FirebaseHandler : MonoBehaviour {
    const int SEASON_DAYS = 14;
    const int LEAGUE_COUNT = 5;
    const int CHAT_HISTORY = 30;

    public class SeasonInfo {
        public int seasonNumber = 1;
        /// <summary>
        /// These defaults are computed when the object is built, so a new season ends 14 days after
        /// the writing client creates it and starts with five zero player counts.
        /// </summary>
        public System.DateTime timeEnd = System.DateTime.UtcNow.AddDays(SEASON_DAYS);
        public int[] playerCounts = new int[LEAGUE_COUNT];
    }

    public class ChatMessage {
        public string content;
        public string senderName;
        public System.DateTime timeStamp;
    }

    public delegate void ChatMessageCallback(ChatMessage message);

    public static SeasonInfo ThisSeasonInfo { get; set; }
    public static SeasonInfo LastSeasonInfo { get; private set; }

    static FirebaseHandler instance = null;
    /// <summary>
    /// This is set only from a parsed, unexpired snapshot. StartSeason clears it so that Update
    /// does not call StartSeason again on every frame while the write is pending.
    /// </summary>
    static SeasonInfo storedSeason;
    static ChatMessageCallback chatCallback;
    static Query chatQuery;

    void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }
    }

    void Start() {
        // Only the instance kept by Awake subscribes, so SeasonChanged is registered once.
        if (instance != this) return;
        FirebaseDatabase.DefaultInstance.GetReference("seasons/current").ValueChanged += SeasonChanged;
    }

    void Update() {
        if (storedSeason != null && System.DateTime.UtcNow >= storedSeason.timeEnd) {
            StartSeason(storedSeason.seasonNumber + 1);
        }
    }

    static void StartSeason(int number) {
        storedSeason = null;
        SeasonInfo season = new SeasonInfo();
        season.seasonNumber = number;
        // The end time is stored as DateTime ticks (a long). The written value comes back through
        // the ValueChanged listener, and only there does it become the current season.
        FirebaseDatabase.DefaultInstance.GetReference("seasons/current").SetValueAsync(new Dictionary<string, object>() {
            { "number", season.seasonNumber },
            { "timeEnd", season.timeEnd.Ticks },
            { "playerCounts", season.playerCounts }
        });
    }

    static void SeasonChanged(object sender, ValueChangedEventArgs args) {
        DataSnapshot snapshot = args.Snapshot;
        if (!snapshot.Exists) {
            StartSeason(1);
            return;
        }
        SeasonInfo season = new SeasonInfo();
        season.seasonNumber = System.Convert.ToInt32(snapshot.Child("number").Value);
        season.timeEnd = new System.DateTime(System.Convert.ToInt64(snapshot.Child("timeEnd").Value), System.DateTimeKind.Utc);
        for (int i = 0; i < season.playerCounts.Length; i++) {
            // Reads the children "playerCounts/0" to "playerCounts/4". Convert.ToInt32 turns a
            // missing child's null value into 0.
            season.playerCounts[i] = System.Convert.ToInt32(snapshot.Child("playerCounts/" + i).Value);
        }
        // An expired record is replaced, not published, so ThisSeasonInfo keeps its previous value
        // until the new record arrives.
        if (System.DateTime.UtcNow >= season.timeEnd) {
            StartSeason(season.seasonNumber + 1);
            return;
        }

        storedSeason = season;
        ThisSeasonInfo = season;
        // The previous season is derived from this one: season 3 ending at T gives season 2 ending
        // at T minus 14 days, with zero player counts. Season 1 has no previous season, so the
        // value is null.
        if (season.seasonNumber - 1 > 0) {
            LastSeasonInfo = new SeasonInfo();
            LastSeasonInfo.seasonNumber = season.seasonNumber - 1;
            LastSeasonInfo.timeEnd = season.timeEnd.AddDays(-SEASON_DAYS);
        } else {
            LastSeasonInfo = null;
        }
        FTUEHandler.Save<int>("mulitplayerCurrentSeason", season.seasonNumber);
    }

    public static void SetCallback(ChatMessageCallback callback) {
        if (chatQuery != null) {
            // The old listener is removed first so that a second SetCallback does not deliver each
            // message twice. Passing null only stops delivery.
            chatQuery.ChildAdded -= ChatMessageAdded;
            chatQuery = null;
        }
        chatCallback = callback;
        if (callback != null) {
            // the last messages of the channel arrive first, then every new one
            chatQuery = FirebaseDatabase.DefaultInstance.GetReference("chat/0").LimitToLast(CHAT_HISTORY);
            chatQuery.ChildAdded += ChatMessageAdded;
        }
    }

    static void ChatMessageAdded(object sender, ChildChangedEventArgs args) {
        if (chatCallback == null) return;
        ChatMessage message = new ChatMessage();
        message.content = args.Snapshot.Child("content").Value as string;
        message.senderName = args.Snapshot.Child("senderName").Value as string;
        message.timeStamp = new System.DateTime(System.Convert.ToInt64(args.Snapshot.Child("timeStamp").Value), System.DateTimeKind.Utc).ToLocalTime();
        chatCallback(message);
    }

    /// <summary>
    /// SetCallback reads only "chat/0", so a message sent on another channel does not reach that
    /// callback.
    /// </summary>
    public static void AddPublicMessage(string text, int channel, string senderName) {
        FirebaseDatabase.DefaultInstance.GetReference("chat/" + channel).Push().SetValueAsync(new Dictionary<string, object>() {
            { "content", text },
            { "senderName", senderName },
            { "timeStamp", System.DateTime.UtcNow.Ticks }
        });
    }
}
