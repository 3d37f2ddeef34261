/*
 * Runs the online features inside the host and checks the results both in the local save and by
 * querying the server back through log events. Helpers log in, open the Garage or the map, start
 * an online race, register a rival account or raise a challenge. Tests then drive popups and
 * handlers through host commands. Most steps are followed by Frames or Seconds because replies
 * arrive in callbacks on later frames, and reading earlier sees old values. The static
 * challengeAnswer carries the last challenge reply from its callback to the asserts.
 */
using System;
using System.Linq;
using System.Reflection;
using Firebase.Database;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Core;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue M: the online jobs against the stand-in server, Facebook, Firebase, Game Center and iCloud.
public class OnlineTests : HostTest
{
    /// <summary>
    /// Short form of FTUEHandler.Load, returning def when the tag is missing.
    /// </summary>
    static T Load<T>(string tag, T def) { return FTUEHandler.Load<T>(tag, def); }

    /// <summary>
    /// Reads a PlayMaker global string, where the race opponent's car and display name are
    /// published.
    /// </summary>
    static string Global(string name) { return PlayMakerGlobals.Instance.Variables.GetFsmString(name).Value; }

    static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    /// <summary>
    /// Sends the log event and returns its reply data after two frames; the result is null if no
    /// reply arrived within them.
    /// </summary>
    static GSData Ask(LogEventRequest request)
    {
        GSData data = null;
        request.Send(r => data = r.BaseData);
        Frames(2);
        return data;
    }

    /// <summary>
    /// Connects through Facebook with an empty callback, then waits two seconds so the login and
    /// the avatar upload id are saved.
    /// </summary>
    static void FacebookLogin()
    {
        GameSparksManager.FacebookConnect((ok, cloud, ticks, newId) => { });
        Seconds(2);
    }

    /// <summary>
    /// Waits five frames after marking the tutorial done, then loads the Garage.
    /// </summary>
    static void Garage()
    {
        Command("put ftue_state 999");
        Frames(5);
        Command("scene Garage");
    }

    /// <summary>
    /// Gives 5000 cash for the race fee, which the race test sees drop to 3750, and the same car as
    /// the race global, then opens the map scene.
    /// </summary>
    static void Map()
    {
        Command("put ftue_state 999");
        Command("put playerCashMoney 5000");
        Command("global PlayerVehicleName vehicleAudiS3");
        Frames(5);
        Command("scene GameModeSelection");
        Frames(5);
    }

    /// <summary>
    /// Selects the first multiplayer pin and starts the search. It expects SHOWRACE as the map
    /// state machine's last event within five seconds, then loads the race level.
    /// </summary>
    static void OnlineRace()
    {
        Map();
        Command("call SelectionHandler SelectionHandler Select MultiplayerPin1");
        Command("call SelectionHandler SelectionHandler DoMultiplayerSearch");
        Seconds(5);
        Assert.Equal("SHOWRACE", GameObject.Find("GameModeSelectionFSM").GetComponent<PlayMakerFSM>().receivedEvents.Last());
        Command("scene levelTier1");
        Frames(3);
    }

    /// <summary>
    /// A spawn point's first child is the car placed there.
    /// </summary>
    static Transform Car(string spawn) { return GameObject.Find(spawn).transform.GetChild(0); }

    /// <summary>
    /// Last challenge reply, written as wrongTier,theirTier,image; a test nulls it before a call to
    /// tell a new reply from an old one.
    /// </summary>
    static string challengeAnswer;

    // A start with setting "challenger": that player challenges the device once it has logged in, in the Garage.
    void Challenged(string challenger)
    {
        // The challenger value is name,tier,country; tier 2 against the device's tier-1 car leads
        // to the mismatch popup.
        HostApp.Start(new[] { "--save", saveFolder, "--challenger", challenger });
        Command("put playerSelectedCarName vehicleAudiS3");
        Command("global PlayerVehicleName vehicleAudiS3");
        Command("put ftue_state 999");
        Command("scene Garage");
        Frames(3);
    }

    // Another player on the stand-in server with this season's RP; the device logs back in after.
    static void Rival(string name, int rp)
    {
        // Registers a second account and sets its season 1 RP, total RP and country through
        // RP_SET. It then authenticates again with the device id as both user name and password,
        // so later calls act for the device.
        new RegistrationRequest().SetDisplayName(name).SetUserName(name).SetPassword(name).Send(r => { });
        Frames(2);
        Ask(new LogEventRequest().SetEventKey("RP_SET").SetEventAttribute("SEASON", 1).SetEventAttribute("RP", rp).SetEventAttribute("TOTALRP", rp).SetEventAttribute("COUNTRY", "DE"));
        new AuthenticationRequest().SetUserName(SystemInfo.deviceUniqueIdentifier).SetPassword(SystemInfo.deviceUniqueIdentifier).Send(r => { });
        Frames(2);
    }

    static void Challenge(int tier)
    {
        // Challenges the device's own player id at the given tier; the last callback receives the
        // device's answer and records it.
        GameSparksManager.FindMatch(tier, (ok, info) => { }, () => { }, true, Load("playerGSID", ""), (wrongTier, theirTier, image) => challengeAnswer = wrongTier + "," + theirTier + "," + image);
        Frames(4);
    }

    [Fact]
    public void DeviceLogsInRenamesAndUploadsTheAvatar()
    {
        Frames(5);
        // After five frames the device must have a 24-character player id saved and the country
        // US.
        Assert.Equal(24, Load("playerGSID", "").Length);
        Assert.Equal("US", Load("playerCountry", ""));
        // The new name is saved first, then sent by UpdateName; reading the account details back
        // confirms the server's display name.
        Command("put playerName Ace");
        GameSparksManager.UpdateName();
        string name = null;
        new AccountDetailsRequest().Send(r => name = r.BaseData.GetString("displayName"));
        Frames(3);
        Assert.Equal("Ace", name);

        FacebookLogin();
        // The Facebook login saves an avatar upload id, which must match the player's imageURL on
        // the server. Fetching it must give a texture other than Texture2D.whiteTexture.
        string upload = Load("FBAvatarUploadID", "");
        Assert.NotEmpty(upload);
        GSData player = Ask(new LogEventRequest().SetEventKey("PLAYER_GET").SetEventAttribute("SEASON", 1).SetEventAttribute("PLAYERID", Load("playerGSID", "")));
        Assert.Equal(upload, player.GetGSData("scriptData").GetString("imageURL"));
        Texture2D avatar = null;
        GameSparksManager.GetImageFromID(upload, t => avatar = t);
        Frames(4);
        Assert.NotNull(avatar);
        Assert.NotSame(Texture2D.whiteTexture, avatar);
    }

    [Fact]
    public void FacebookLoginPaysOnceSavesToTheCloudAndLoadsItBack()
    {
        // Login runs through settings toggle 5 and the login popup; the first login pays 20 gold
        // and stamps a cloud save time.
        Garage();
        Command("scene SettingsHandler");
        Command("call Settings SettingsHandler Toggle 5");
        Command("call popupFBLogin PopupFBLogin Login");
        Seconds(2);
        Assert.True(GameSparksManager.SocialUser);
        Assert.Equal(20, Load("playerGoldMoney", 0));
        Assert.True(Load("cloudSaveLastTimestamp", 0L) > 0);
        Command("scene Garage");
        Assert.NotNull(GameObject.Find("TopBar/customImageObject"));
        // Gold is set to 5 and the 61-second wait lets a cloud save take that value, which
        // LoadProgress later restores.
        Command("put playerGoldMoney 5");
        Seconds(61);

        // Local gold becomes 7 before logout; logging out must also delete the saved profile
        // picture.
        Command("put playerGoldMoney 7");
        Command("scene SettingsHandler");
        Command("call Settings SettingsHandler Toggle 5");
        Command("call popupFBLogout PopupFBLogout Logout");
        Frames(3);
        Assert.False(GameSparksManager.SocialUser);
        Assert.False(ES2.Exists("FBProfilePic.png"));
        Command("call Settings SettingsHandler Toggle 5");
        Command("call popupFBLogin PopupFBLogin Login");
        Seconds(2);
        // The login finds the cloud save and its popup is exited without loading. The next login
        // must offer it again with every button enabled, and local gold stays 7 until LoadProgress
        // brings back 5 and returns to the Garage.
        Command("call popupFBCloudFound PopupFBCloudFound Exit");
        Seconds(1);
        Command("call Settings SettingsHandler Toggle 5");
        Command("call popupFBLogin PopupFBLogin Login");
        Seconds(2);
        Assert.All(PopupHandler.singleton.popupFBCloudFound.buttons, b => Assert.True(b.enabled));
        Assert.Equal(7, Load("playerGoldMoney", 0));
        Command("call popupFBCloudFound PopupFBCloudFound LoadProgress");
        Seconds(1);
        Assert.Equal(5, Load("playerGoldMoney", 0));
        Assert.Equal("Garage", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void OnlineRaceExchangesCarsInputAndFinishTimes()
    {
        Frames(5);
        FacebookLogin();
        OnlineRace();
        // The peer races the same car under the name PEER, its picture is saved, and the fee took
        // cash from 5000 to 3750.
        Assert.Equal("vehicleAudiS3", Global("RaceOpponentCar"));
        Assert.Equal("PEER", Global("RaceOpponentDisplayName"));
        Assert.True(ES2.Exists("OpponentProfilePic.png"));
        Assert.Equal(3750, Load("playerCashMoney", 0));
        InGameInput input = GameObject.Find("InGameInput").GetComponent<InGameInput>();
        // The race start is set about ten seconds after the current time, compared to zero
        // decimals.
        Assert.Equal(10, input.realRaceStartTime - Time.time, 0);

        // Pressing accelerate must give full accel to both the player car and the opponent car.
        Command("call InGameInput InGameInput AccelButton true");
        Frames(3);
        Assert.Equal(1f, Car("OpponentSpawn").GetComponent<UnityCarController>().accel);
        Assert.Equal(1f, Car("PlayerSpawn").GetComponent<UnityCarController>().accel);

        // A finish time of 12.5 must come back as an opponent end time of realRaceStartTime +
        // 12.5, mark the opponent finished and end the game.
        GameSparksManager.SendFinishTime(12.5f);
        Frames(3);
        Assert.Equal(input.realRaceStartTime + 12.5f, input.opponentRaceEndTime, 3);
        Assert.True(input.multiplayerRaceOpponentFinished);
        Assert.False(GameSparksManager.GameActive);
    }

    [Fact]
    public void AFriendsChallengeShowsTheTierMismatchOrIsDeclinedOrRacedOnTheMap()
    {
        // A tier-2 challenger against the device's tier 1 shows both tiers and is declined with
        // wrongTier and the device's tier 1 in the log.
        Challenged("Bo,2,DE");
        Assert.Equal("TIER1 TIER2", Text("myTierText") + " " + Text("theirTierText"));
        Assert.Contains("[GameSparks] Bo's challenge declined: wrongTier,1,", log);
        // A matching tier opens the challenge popup with name, country DE shown as GERMANY, and
        // tier; its second button declines with reason user.
        Challenged("Bo,1,DE");
        Assert.Equal("Bo GERMANY TIER1", Text("challengerNameText") + " " + Text("countryText") + " " + Text("tierText"));
        Command("call challengePopup PopupChallenge Button2Press");
        Assert.Contains("[GameSparks] Bo's challenge declined: user", log);

        Challenged("Bo,1,DE");
        // Accepting moves to the map, which starts the race against the challenger, and six
        // seconds later the scene is back in the Garage.
        Command("call challengePopup PopupChallenge Button1Press");
        Assert.Equal("GameModeSelection", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Seconds(3);
        Assert.Contains("SHOWRACE", GameObject.Find("GameModeSelectionFSM").GetComponent<PlayMakerFSM>().receivedEvents);
        Assert.Equal("Bo", Global("RaceOpponentDisplayName"));
        Seconds(6);
        Assert.Equal("Garage", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SeasonRpGoesToTheServerAndTheTopBar()
    {
        Garage();
        // The rival holds 50 RP and the device sends 120 season RP and 300 total. The calls with
        // true and false are read back as one win out of two races.
        Rival("Bo", 50);
        Assert.Equal(1, FirebaseHandler.ThisSeasonInfo.seasonNumber);
        Assert.Equal(1, Load("mulitplayerCurrentSeason", 0));
        Command("put playerSeason1RP 120");
        Command("put playerTotalRP 300");
        Command("put playerLevel 4");
        GameSparksManager.SendRPUpdate(true);
        GameSparksManager.SendRPUpdate(false);
        Seconds(61);
        // With 120 against 50 the device ranks first of two players, shown as TOP 50%.
        Assert.Equal("<b>+</b>120", Text("TopBar/RP/rpText"));
        Assert.Equal("TOP 50%", Text("TopBar/RP/percentileText"));
        Assert.True(Load("submittedToSEASON_LEADERBOARD.SEASON.1", false));
        GSData player = Ask(new LogEventRequest().SetEventKey("PLAYER_GET").SetEventAttribute("SEASON", 1).SetEventAttribute("PLAYERID", Load("playerGSID", ""))).GetGSData("scriptData");
        Assert.Equal(120, player.GetGSData("seasonData").GetInt("RP"));
        Assert.Equal(300, player.GetGSData("leaderboardData").GetInt("TOTALRP"));
        Assert.Equal(1, player.GetGSData("raceData").GetInt("season1racesWon"));
        Assert.Equal(2, player.GetGSData("raceData").GetInt("racesTotal"));

        Command("action ShowSeasonInfo");
        Assert.True(PopupHandler.singleton.seasonInfoHandler.gameObject.activeSelf);
        Assert.Equal("120", Text("seasonInfoHandler/rpText"));
    }

    [Fact]
    public void LeaderboardRowsOpenThePlayersDetailsAndRenameThePlayer()
    {
        Frames(5);
        // The rival's 500 RP ranks above the device's 120, so the rival is Entry1 and the device
        // Entry2 with the player background. A rival's details show the country but no name field.
        Rival("Bo", 500);
        Command("put playerSeason1RP 120");
        Command("put playerTotalRP 300");
        GameSparksManager.SendRPUpdate(true);
        Map();
        Command("call SelectionHandler SelectionHandler Select LeaderboardsPin");
        Frames(3);
        Assert.Equal("Bo 500 PLAYER 120", Text("Entry1/nameText") + " " + Text("Entry1/rpText") + " " + Text("Entry2/nameText") + " " + Text("Entry2/rpText"));
        Assert.Equal("playerBackground", GameObject.Find("Entry2/backgroundImage").GetComponent<Image>().sprite.name);
        GameObject.Find("Entry1").GetComponent<Button>().onClick.Invoke();
        Frames(3);
        Assert.Equal("GERMANY", Text("LeaderboardsDetails/countryText"));
        Assert.Null(GameObject.Find("LeaderboardsDetails/nameInputField"));

        GameObject.Find("Entry2").GetComponent<Button>().onClick.Invoke();
        Frames(3);
        // The device's own details read rank 2 on both boards, one win from one race for 100%, and
        // an unchanged rank trend.
        foreach (string[] shown in new[] { new[] { "seasonRank", "2" }, new[] { "seasonRP", "120" }, new[] { "seasonWins", "1" }, new[] { "seasonWinPercentage", "100%" },
            new[] { "seasonWinstreak", "1" }, new[] { "totalRank", "2" }, new[] { "totalRP", "300" }, new[] { "totalWinPercentage", "100%" } })
            Assert.Equal(shown[1], Text("LeaderboardsDetails/" + shown[0]));
        Assert.Equal("trendSame", GameObject.Find("LeaderboardsDetails/seasonRankTrend").GetComponent<Image>().sprite.name);
        // The name is edited in two steps and then committed: " Ace " plus "Bo " gives " Ace Bo ",
        // which is saved trimmed as "Ace Bo".
        InputField name = GameObject.Find("LeaderboardsDetails/nameInputField").GetComponent<InputField>();
        name.text = " Ace ";
        Frames(1);
        name.text += "Bo ";
        Frames(1);
        name.onEndEdit.Invoke(name.text);
        Frames(3);
        Assert.Equal("Ace Bo", Load("playerName", ""));

        // With 900 RP and a lost race, the device moves to Entry1 with an up trend, and its win
        // rate falls to one win in two, 50%.
        Command("put playerSeason1RP 900");
        GameSparksManager.SendRPUpdate(false);
        Frames(2);
        Command("call LeaderboardsHandler LeaderboardsHandler Display");
        Frames(3);
        Assert.Equal("Ace Bo", Text("Entry1/nameText"));
        Assert.Equal("trendUp", GameObject.Find("Entry1/trendImage").GetComponent<Image>().sprite.name);
        GameObject.Find("Entry1").GetComponent<Button>().onClick.Invoke();
        Frames(3);
        Assert.Equal("50%", Text("LeaderboardsDetails/seasonWinPercentage"));
        Assert.Equal("trendUp", GameObject.Find("LeaderboardsDetails/seasonRankTrend").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void ChatSendsShowsMessagesAndExpands()
    {
        // The host restarts with the Android platform setting before the Garage loads.
        HostApp.Start(new[] { "--save", saveFolder, "--platform", "Android" });
        Garage();
        Command("put playerName Ace");
        Frames(2);
        InputField input = GameObject.Find("ChatPanel/inputField").GetComponent<InputField>();
        // A newline in the field sends the text at once and clears the field. The blank text sent
        // next through SendMessage adds no line, so exactly one line exists.
        input.text = "hello all\n";
        Assert.Equal("", input.text);
        input.text = "   ";
        Command("call ChatPanel ChatHandler SendMessage");
        Frames(3);
        ChatMessageObject[] lines = GameObject.Find("Messages/Content").GetComponentsInChildren<ChatMessageObject>();
        Assert.Single(lines);
        Assert.Equal("hello all", lines[0].content.text);
        Assert.Equal("Ace:", lines[0].username.text);
        // Each line shows the content, the name with a colon, and the local time as [HH:mm].
        Assert.Equal("[" + DateTime.Now.ToString("HH:mm") + "]", lines[0].time.text);
        // After the panel is turned off and on, a message added through Firebase must still appear
        // as a second line.
        Command("active ChatPanel false");
        Command("active ChatPanel true");
        FirebaseHandler.AddPublicMessage("hi", 0, "Bo");
        Frames(3);
        Assert.Equal(2, GameObject.Find("Messages/Content").GetComponentsInChildren<ChatMessageObject>().Length);

        // A background tap expands the panel above its closed top of 230 and turns the arrow to
        // 180 degrees.
        Command("call ChatPanel ChatHandler BackgroundClick");
        Seconds(1);
        RectTransform panel = (RectTransform)GameObject.Find("ChatPanel").transform;
        Assert.True(panel.offsetMax.y > 231);
        Assert.Equal(180f, GameObject.Find("ChatPanel/arrowTransform").transform.localEulerAngles.z, 1);
        // A tap inside the panel, raised over the keyboard, near its top keeps it open.
        input.ActivateInputField();
        Frames(1);
        // Converts the panel top to screen pixels by the smaller of width/2048 and height/1536,
        // then adds 100. For example, on a 1024 by 768 screen the scale is 0.5.
        Vector3 tap = new Vector3(640, panel.offsetMax.y * Mathf.Min(Screen.width / 2048f, Screen.height / 1536f) + 100, 0);
        Input.SetMouse(tap, true);
        Frames(1);
        Input.SetMouse(tap, false);
        Seconds(1);
        Assert.True(panel.offsetMax.y > 231);
        // A second background tap closes the panel back to a top of 230.
        Command("call ChatPanel ChatHandler BackgroundClick");
        Seconds(1);
        Assert.Equal(230f, panel.offsetMax.y, 1);
    }

    [Fact]
    public void GameCenterSignsInAndReportsScoresAndAchievements()
    {
        Frames(5);
        // After start-up the social sign-in has stored the player name, saved the photo and turned
        // cloud sync on.
        Assert.Equal("Player", SocialHandler.playerName);
        Assert.True(ES2.Exists("playerPhoto.png"));
        Assert.True(SocialHandler.syncCloud);

        // A time of 14.5 completes DragKingII but not DragKingIII, and two reports of 30 add up to
        // 60 for VeteranI.
        Command("action ReportScore achievedTime=14.5");
        Command("action ReportAchievementProgress achievementID=VeteranI progress=30");
        Command("action ReportAchievementProgress achievementID=VeteranI progress=30");
        Assert.Equal(100f, GameCenterManager.GetAchievementProgress("DragKingII"));
        Assert.Equal(0f, GameCenterManager.GetAchievementProgress("DragKingIII"));
        Assert.Equal(60f, GameCenterManager.GetAchievementProgress("VeteranI"));
        Assert.Equal("ran ShowLeaderboards (finished)", Command("action ShowLeaderboards"));
        Assert.Equal("ran ShowAchievements (finished)", Command("action ShowAchievements"));
    }

    [Fact]
    public void CloudSaveKeepsEachTagsTypeBothWays()
    {
        Frames(5);
        Command("put playerCashMoney 1500");
        Command("put playerCondition 40");
        Command("put playerLevelTime 2.5");
        Command("put ftue_finished true");
        // The name holds a comma, a semicolon and a literal %2C to test escaping, and the long
        // value lies beyond the int range.
        FTUEHandler.Save<string>("playerName", "Ace, Jr; 5%2C");
        FTUEHandler.Save<long>("lastRegenTimestamp", 12345678901L);
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // The German culture writes decimals with a comma, so the cloud text must still hold 2.5
        // for the float.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        GameSparksManager.OverwriteCloudSave();
        Frames(2);
        string cloud = Ask(new LogEventRequest().SetEventKey("LOAD_CLOUD")).GetGSData("scriptData").GetGSData("cloudData").GetString("save");
        // Entries are tag;type;value separated by commas. In values % becomes %25, comma %2C and
        // semicolon %3B, which keeps the literal %2C apart from an escaped comma. Condition 40
        // appears as 100.
        foreach (string tag in new[] { "playerCashMoney;int;1500", "playerCondition;int;100", "playerLevelTime;float;2.5", "ftue_finished;bool;True",
            "playerName;string;Ace%2C Jr%3B 5%252C", "lastRegenTimestamp;long;12345678901" })
            Assert.Contains(tag, cloud.Split(','));
        // mulitplayerCurrentSeason is left out of the cloud save and is not restored by the load.
        Assert.DoesNotContain("mulitplayerCurrentSeason", cloud);

        // Cash is changed locally so the load visibly restores 1500 and reports success.
        Command("put playerCashMoney 9");
        bool? loaded = null;
        GameSparksManager.LoadCloudSave(ok => loaded = ok);
        Frames(3);
        Assert.True(loaded);
        Assert.Equal(1500, Load("playerCashMoney", 0));
        Assert.Equal(100, Load("playerCondition", 0));
        Assert.Equal(2.5f, Load("playerLevelTime", 0f));
        Assert.Equal("Ace, Jr; 5%2C", Load("playerName", ""));
        Assert.True(Load("ftue_finished", false));
        Assert.Equal(12345678901L, Load("lastRegenTimestamp", 0L));
        Assert.False(ES2.Exists("defaultFile.txt?tag=mulitplayerCurrentSeason"));
        System.Globalization.CultureInfo.CurrentCulture = culture;
    }

    [Fact]
    public void ChallengeIsDeclinedWhenTiersDifferOrAPopupIsOpenAndClosedWhenWithdrawn()
    {
        // The selected car decides the device's tier, and the saved avatar id img7 is sent with
        // its answers.
        Command("put playerSelectedCarName vehicleAudiTT");
        Command("put FBAvatarUploadID img7");
        Frames(5);
        // A tier-1 challenge mismatches the device's tier 2, so the mismatch popup opens and the
        // answer is wrongTier True, tier 2, image img7.
        Challenge(1);
        Assert.True(PopupHandler.singleton.tierMismatchPopup.gameObject.activeSelf);
        Frames(2);
        Assert.Equal("True,2,img7", challengeAnswer);

        // A tier-2 challenge opens the challenge popup, and withdrawing the challenge closes it.
        Challenge(2);
        Assert.True(PopupHandler.singleton.challengePopup.gameObject.activeSelf);
        GameSparksManager.WithdrawChallenge();
        Seconds(1);
        Assert.False(PopupHandler.singleton.challengePopup.gameObject.activeSelf);

        // While one challenge popup is open, a second challenge is declined at once with False,0
        // and no image, and the first popup stays open.
        Challenge(2);
        challengeAnswer = null;
        Challenge(2);
        Frames(2);
        Assert.Equal("False,0,", challengeAnswer);
        Assert.True(PopupHandler.singleton.challengePopup.gameObject.activeSelf);
        // Cancelling the search must leave no game active.
        GameSparksManager.CancelMatchSearch();
        Seconds(3);
        Assert.False(GameSparksManager.GameActive);
    }

    [Theory]
    [InlineData("Disconnect", "noInternetPopup")]
    [InlineData("HostPeerLeaves", "opponentDisconnectPopup")]
    public void ALostRaceOpensItsPopupThatRefundsAndGoesToTheGarage(string cut, string popup)
    {
        // Two seconds into the race the connection is cut or the host peer leaves. The game pauses
        // with timeScale 0 and the matching popup opens, both popups using PopupNoInternet. The
        // first button refunds cash to 5000 and returns to the Garage.
        OnlineRace();
        Seconds(2);
        Command("call GameSparksManager GameSparksRTUnity " + cut);
        Seconds(3);
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(GameObject.Find("Popups/" + popup));
        Command("call " + popup + " PopupNoInternet Button1Press");
        Assert.Equal(5000, Load("playerCashMoney", 0));
        Assert.Equal("Garage", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CancelledSearchFindsNoMatchKeepsTheFeeAndCountsThePlayerInTheLeague()
    {
        Map();
        Command("call SelectionHandler SelectionHandler Select MultiplayerPin1");
        Command("call SelectionHandler SelectionHandler DoMultiplayerSearch");
        // The search popup's first button cancels at once. The map returns with SHOWPREVIOUS, no
        // game stays active, cash stays 5000, and the season info counts one player.
        Command("call multiplayerSearchPopup PopupMultiplayerSearch Button1Press");
        Seconds(5);
        Assert.Equal("SHOWPREVIOUS", GameObject.Find("GameModeSelectionFSM").GetComponent<PlayMakerFSM>().receivedEvents.Last());
        Assert.False(GameSparksManager.GameActive);
        Assert.Equal(5000, Load("playerCashMoney", 0));
        Command("action ShowSeasonInfo");
        Assert.Equal("1", Text("playerCount0"));
    }

    [Fact]
    public void SyncedPositionCorrectsTheOpponentsHistoryOnce()
    {
        OnlineRace();
        InGameInput input = GameObject.Find("InGameInput").GetComponent<InGameInput>();
        // Waits until two seconds after the start so the opponent history holds samples.
        while (Time.time < input.realRaceStartTime + 2f)
            Frames(1);
        AIHandler ai = GameObject.Find("AIHandler").GetComponent<AIHandler>();
        // The private history holds time-keyed Vector4 samples. Converting one to Vector3 drops w,
        // which UpdateSync's third argument replaces.
        var history = (System.Collections.Generic.LinkedList<System.Collections.Generic.KeyValuePair<float, Vector4>>)typeof(AIHandler)
            .GetField("multiplayerVelocityPosition", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ai);
        var entry = history.Last.Previous.Value;
        Vector3 velocity = entry.Value;
        Rigidbody body = Car("OpponentSpawn").GetComponent<Rigidbody>();
        // A sync for an existing sample time, with w raised by 3, corrects the body once.
        // Repeating it leaves the velocity unchanged, and the sample keeps the new w and the old
        // z.
        ai.UpdateSync(entry.Key, velocity, entry.Value.w + 3f);
        Vector3 corrected = body.velocity;
        ai.UpdateSync(entry.Key, velocity, entry.Value.w + 3f);
        Assert.Equal(corrected, body.velocity);
        Assert.Equal(entry.Value.w + 3f, history.Last.Previous.Value.Value.w, 3);
        Assert.Equal(entry.Value.z, history.Last.Previous.Value.Value.z, 3);
        int samples = history.Count;
        // A sync older than the first sample must add nothing to the history.
        ai.UpdateSync(history.First.Value.Key - 0.1f, velocity, entry.Value.w);
        Assert.Equal(samples, history.Count);
    }

    [Fact]
    public void ChatStaysClosedDuringTheTutorial()
    {
        // At tutorial state 5 the Garage's chat panel has no ChatHandler, and an incoming public
        // message adds no line.
        Command("put ftue_state 5");
        Frames(5);
        Command("scene Garage");
        Frames(2);
        Assert.Null(GameObject.Find("ChatPanel").GetComponent<ChatHandler>());
        FirebaseHandler.AddPublicMessage("hi", 0, "Bo");
        Frames(3);
        Assert.Empty(GameObject.Find("Messages/Content").GetComponentsInChildren<ChatMessageObject>());
    }
}
