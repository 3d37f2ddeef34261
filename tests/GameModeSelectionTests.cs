/*
 * Drives the game-mode selection map through console-style commands and checks the scene objects,
 * the selection state machine's variables and last events, saved values and PlayMaker globals.
 * Most tests first put save tags through Open, then load the scene and wait a few frames before
 * reading pins and texts, so the scene builds itself from those tags on start. The helpers look
 * objects up by name on every call, so they keep working across scene reloads. The last tests run
 * the opponent-selection actions directly on the "FSM" object's state machine and look up the
 * chosen names in the opponent table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firebase.Database;
using Google2u;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameModeSelectionTests : HostTest
{
    /// <summary>
    /// Looked up on every access rather than cached, so it follows scene reloads; GameObject.Find
    /// returns null for missing or inactive objects, which makes this throw.
    /// </summary>
    static PlayMakerFSM Fsm { get { return GameObject.Find("GameModeSelectionFSM").GetComponent<PlayMakerFSM>(); } }

    /// <summary>
    /// FindFsmInt returns null for an unknown name, so a misspelled variable shows up as a
    /// NullReferenceException, not a failed assertion.
    /// </summary>
    static int FsmInt(string name) { return Fsm.FsmVariables.FindFsmInt(name).Value; }

    /// <summary>
    /// Reads the PlayMaker globals, not the selection FSM, so values written by actions on any
    /// state machine appear here.
    /// </summary>
    static string Global(string name) { return PlayMakerGlobals.Instance.Variables.GetFsmString(name).Value; }

    static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    /// <summary>
    /// Builds e.g. "call SelectionHandler SelectionHandler Select GamblingPin2"; Trim drops the
    /// trailing space when no arguments are given, as with Deselect.
    /// </summary>
    static string Call(string method, string args = "") { return Command(("call SelectionHandler SelectionHandler " + method + " " + args).Trim()); }

    // Waits for the season the boot scene's Firebase handler reads, saves the given tags and opens the map.
    static void Open(params string[] puts)
    {
        Frames(30);
        // The value lies beyond every tutorial step used here; tests that need a tutorial step put
        // their own ftue_state and load the scene themselves instead of calling Open.
        Command("put ftue_state 999");
        foreach (string put in puts)
            Command("put " + put);
        // The scene is loaded after the puts so it reads them on start; the five frames give it
        // time to build the pins.
        Command("scene GameModeSelection");
        Frames(5);
    }

    static Transform Pins { get { return GameObject.Find("PinContainer").transform; } }

    [Fact]
    public void TheMapShowsAPinPerUnlockedTierWithItsPrizeOnItsAnchor()
    {
        // Cooldown tags are stored as absolute Unix seconds, so now + 90 ends 90 seconds from now,
        // which the pin shows as "2 MIN".
        int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        Open("playerUnlockedTier 2", "playerTier2CurrentRank 30", "gamblingTier1RaceCooldown " + (now + 90));

        // The count grows by four pins for each unlocked tier plus a fixed eight; with two tiers
        // that is 16.
        Assert.Equal(2 * 4 + 1 + 7, Pins.childCount);
        // Tier 3 isn't unlocked, so none of its pins is built.
        Assert.Null(GameObject.Find("PaycheckPin3"));
        Assert.Equal("1,500", Text("PaycheckPin2/prizeText"));
        Assert.Equal("2,000", Text("GamblingPin1/prizeText"));
        Assert.Equal("2 MIN", Text("GamblingPin1/cooldownText"));
        // GameObject.Find skips inactive objects, so this passes whether the container is hidden
        // or absent while the cooldown runs.
        Assert.Null(GameObject.Find("GamblingPin1/availableContainer"));
        // Rank 30 is shown as "24 / 24", so the displayed progress is capped at 24.
        Assert.Equal("24 / 24", Text("RankingPin2/progressText"));
        Assert.Equal("30,000", Text("TournamentPin2/prizeText"));
        Assert.Equal("5,250", Text("MultiplayerPin3/entryFeeText"));
        // The multiplayer prize is twice the entry fee: 2 × 5,250 = 10,500.
        Assert.Equal("10,500", Text("MultiplayerPin3/prizeText"));
        Assert.Equal("EAST", Text("MultiplayerPin3/multiplayerTitle1"));
        // Collects the z of each pin's map anchor in child order; sorting must leave it unchanged,
        // so sibling order follows anchor depth, and that order decides which UI pins draw over
        // others.
        float[] z = Pins.Cast<Transform>().Select(p => p.GetComponent<SelectionPinObject>().attachedMapPinTransform.localPosition.z).ToArray();
        Assert.Equal(z.OrderBy(v => v), z);
        RectTransform pin = (RectTransform)GameObject.Find("GamblingPin2").transform;
        // Viewport coordinates run 0 to 1 across the camera view; the pin's anchors must match the
        // projected map anchor to three decimals.
        Vector3 anchor = Camera.main.WorldToViewportPoint(GameObject.Find("Tier2GR").transform.position);
        Assert.Equal(anchor.x, pin.anchorMin.x, 3);
        Assert.Equal(anchor.y, pin.anchorMax.y, 3);
    }

    [Fact]
    public void TheLastChosenPinComesBackWithItsDetails()
    {
        // Tag value 6 is what selecting GamblingPin2 saves in the next test, so that pin is
        // restored with its tier and the gambling event.
        Open("playerUnlockedTier 2", "playerSelectedPin 6");

        Assert.Equal(2, FsmInt("currentTier"));
        Assert.Equal("SWITCHTOGAMBLING", Fsm.receivedEvents.Last());
        Assert.Equal(-40, ((RectTransform)GameObject.Find("SelectionHandler/Details").transform).anchoredPosition.x);
        // The camera container is centred in x on Tier2GR, the map anchor GamblingPin2 sits on.
        Assert.Equal(GameObject.Find("Tier2GR").transform.position.x, GameObject.Find("CameraContainer").transform.position.x, 3);
    }

    [Fact]
    public void DragPansTheMapAndScrollAndPinchZoomIt()
    {
        Open();
        Transform container = GameObject.Find("CameraContainer").transform, camera = Camera.main.transform;
        Vector3 start = container.localPosition;
        // A 300-pixel horizontal drag; the 60 frames let the movement settle before it is
        // measured.
        Command("drag SelectionHandler 300 0");
        Frames(60);
        Assert.NotEqual(start.x, container.localPosition.x, 2);
        // Panning moves only x; y stays at 1.
        Assert.Equal(1, container.localPosition.y);

        Command("scroll 120");
        Frames(60);
        // The magnitude of the camera's local position is its distance from the container, so
        // scroll 120 leaves it 3 units away.
        Assert.Equal(3f, camera.localPosition.magnitude, 2);
        Command("pinch 20");
        Frames(60);
        // A pinch of 20 moves the camera 20 × 0.035 = 0.7 units closer, to 2.3.
        Assert.Equal(3f - 20 * 0.035f, camera.localPosition.magnitude, 2);
    }

    [Fact]
    public void SelectShowsTheRaceDetailsAndDeselectForgetsIt()
    {
        Open("playerUnlockedTier 2", "playerTier2CurrentRank 7", "dailyProgress 4");

        Call("Select", "GamblingPin2");
        // From tier 2 nextTier becomes 3; rank 7 and daily progress 4 come from the puts.
        Assert.Equal(new[] { 2, 3, 7, 4 }, new[] { "currentTier", "nextTier", "playerRank", "playerDailyProgress" }.Select(FsmInt));
        Assert.Equal("SWITCHTOGAMBLING", Fsm.receivedEvents.Last());
        // The save command answers "key = value"; after Deselect it answers "(none)", so the tag
        // is removed, not zeroed.
        Assert.Equal("playerSelectedPin = 6", Command("save playerSelectedPin"));

        Call("Deselect");
        Assert.Equal("DISABLEBUTTON", Fsm.receivedEvents.Last());
        Assert.Equal("playerSelectedPin = (none)", Command("save playerSelectedPin"));
    }

    [Theory]
    [InlineData("LeaderboardsPin", "LeaderboardsHandler")]
    [InlineData("SeasonInfoPin", "Popups/seasonInfoHandler")]
    public void TheMultiplayerInfoPinsOpenTheirPanels(string pin, string panel)
    {
        Open();
        Call("Select", pin);
        Frames(30);
        Assert.NotNull(GameObject.Find(panel));
        Assert.Equal("DISABLEBUTTON", Fsm.receivedEvents.Last());
    }

    [Fact]
    public void ALockedTierShowsTheLockedPopup()
    {
        Open();
        // Runs the ShowLockedPopup action directly with named parameters instead of tapping a
        // locked pin.
        Command("action ShowLockedPopup eventObject=GameModeSelectionFSM multiplayer=false");
        Frames(30);
        Assert.NotNull(GameObject.Find("Popups/lockedPopup"));
    }

    [Fact]
    public void PaycheckDifficultyAndBetAreSavedAndPriceThePin()
    {
        Open("playerUnlockedTier 3");

        // Arguments are choice then tier: "2 3" saves difficulty 2 under
        // playerSelectedPaycheckPin3, "1 2" saves bet 1 under playerSelectedBettingPin2.
        Call("SelectPaycheckDifficulty", "2 3");
        Call("SelectBetAmount", "1 2");
        Assert.Equal("playerSelectedPaycheckPin3 = 2", Command("save playerSelectedPaycheckPin3"));
        Assert.Equal("playerSelectedBettingPin2 = 1", Command("save playerSelectedBettingPin2"));
        Assert.Equal("8,000", Text("PaycheckPin3/prizeText"));
        Assert.Equal("10,000", Text("GamblingPin2/prizeText"));

        // After a reload the prices must come back from the saved choices, not from defaults.
        Command("scene GameModeSelection");
        Frames(5);
        Assert.Equal("8,000", Text("PaycheckPin3/prizeText"));
        Assert.Equal("10,000", Text("GamblingPin2/prizeText"));
    }

    [Fact]
    public void TheDailyRaceShowsItsNextRewardAndCooldown()
    {
        int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        // now + 5400 is 90 minutes away, which the pin shows as "2 H".
        Open("dailyProgress 5", "dailyRaceCooldown " + (now + 5400));

        Assert.Equal("4,000", Text("DailyPin/prizeText"));
        Assert.Equal("2 H", Text("DailyPin/cooldownText"));
        Assert.Null(GameObject.Find("DailyPin/availableContainer"));
        Call("Select", "DailyPin");
        Assert.Equal(5, FsmInt("playerDailyProgress"));
        Assert.Equal("SWITCHTODAILY", Fsm.receivedEvents.Last());
    }

    [Fact]
    public void DailyProgressPastTheLastRaceStartsOver()
    {
        // Progress 31 is past the last daily race, so loading rewrites it to 1 and shows the first
        // reward as available.
        Open("dailyProgress 31");
        Assert.Equal("dailyProgress = 1", Command("save dailyProgress"));
        Assert.Equal("1,000", Text("DailyPin/prizeText"));
        Assert.NotNull(GameObject.Find("DailyPin/availableContainer"));
    }

    [Fact]
    public void ALeagueRaceTakesTheFeeAndJoinsTheLeague()
    {
        Command("global PlayerVehicleName vehicleAudiS3");
        Open("playerCashMoney 5000");
        Call("Select", "MultiplayerPin1");
        // The last event is no longer SWITCHMULTIPLAYER because selecting sends one more event
        // after it.
        Assert.Equal("SWITCHMULTIPLAYER", Fsm.receivedEvents[Fsm.receivedEvents.Count - 2]);

        Call("DoMultiplayerSearch");
        // The fee is saved when the search starts; cash is only taken when the race starts: 5,000
        // − 1,250 = 3,750 after five seconds.
        Assert.Equal("activeMultiplayerRaceSettingsEntryFee = 1250", Command("save activeMultiplayerRaceSettingsEntryFee"));
        Assert.Equal("activeMultiplayerRaceSettingsRPGain = 10", Command("save activeMultiplayerRaceSettingsRPGain"));
        Assert.Equal("Multiplayer", Global("RaceType"));
        Assert.NotNull(GameObject.Find("Popups/multiplayerSearchPopup"));
        Seconds(5);
        Assert.Equal("playerCashMoney = 3750", Command("save playerCashMoney"));
        Assert.Equal("SHOWRACE", Fsm.receivedEvents.Last());
    }

    [Fact]
    public void ALeagueRaceShortOfFundsOpensItsPopup()
    {
        // 1,000 is below the 1,250 fee, so the funds popup opens instead of the search, and this
        // scene's name is stored in IAPShopPreviousLevel.
        Open("playerCashMoney 1000");
        Call("Select", "MultiplayerPin1");
        Call("DoMultiplayerSearch");
        Assert.NotNull(GameObject.Find("Popups/shortOfFundsPopup"));
        Assert.Null(GameObject.Find("Popups/multiplayerSearchPopup"));
        Assert.Equal("GameModeSelection", Global("IAPShopPreviousLevel"));
    }

    [Fact]
    public void TheTutorialLeagueRaceIsFreeAgainstTheScriptedOpponent()
    {
        // Open is not used because it forces ftue_state 999; state 10 is the tutorial's
        // league-race step.
        Frames(30);
        Command("put ftue_state 10");
        Command("scene GameModeSelection");
        Frames(5);
        Assert.Equal("FREE", Text("MultiplayerPin1/entryFeeText"));
        Call("Select", "MultiplayerPin1");
        Call("DoMultiplayerSearch");
        // Starting the search advances the tutorial from 10 to 11.
        Assert.Equal("ftue_state = 11", Command("save ftue_state"));
        Assert.Equal("Sabrina", Global("RaceOpponentDisplayName"));
        Seconds(5);
        // No cash was put and the race is free, so cash stays at 0.
        Assert.Equal("playerCashMoney = 0", Command("save playerCashMoney"));
        Assert.Equal("SHOWRACE", Fsm.receivedEvents.Last());
    }

    [Fact]
    public void TheFirstVisitCutsceneFliesOverTheMapToItsEnd()
    {
        // The cutscene builds pins for all five tiers (5 × 4 + 8 = 28) whatever the unlocked tier,
        // and hides the top bar.
        Open("FTUEDisplayGameModeCutscene true");
        Assert.Null(GameObject.Find("TopBar"));
        Assert.Equal(5 * 4 + 1 + 7, Pins.childCount);
        Frames(30);
        Command("call generalPopup Popup Button1Press");
        Seconds(10);
        Assert.Equal(1f, GameObject.Find("ftueCutSceneButtonCG").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(1f, GameObject.Find("TournamentPin5/canvas").GetComponent<CanvasGroup>().alpha);

        // Each continue moves the flight on; after the third the flag is saved false and
        // SHOWPREVIOUS is sent.
        Call("FTUECutsceneContinue");
        Seconds(4);
        Assert.Equal(1f, GameObject.Find("MultiplayerPin5/canvas").GetComponent<CanvasGroup>().alpha);
        Call("FTUECutsceneContinue");
        Call("FTUECutsceneContinue");
        Assert.Equal("FTUEDisplayGameModeCutscene = False", Command("save FTUEDisplayGameModeCutscene"));
        Assert.Equal("SHOWPREVIOUS", Fsm.receivedEvents.Last());
    }

    /// <summary>
    /// Each row gives the step, the pin it points at and the saved state after selecting it; steps
    /// 17 and 19 advance, the others keep their state.
    /// </summary>
    [Theory]
    [InlineData(3, "PaycheckPin1", 3)]
    [InlineData(6, "RankingPin1", 6)]
    [InlineData(10, "MultiplayerPin1", 10)]
    [InlineData(17, "GamblingPin1", 18)]
    [InlineData(19, "TournamentPin1", 20)]
    public void ATutorialStepPointsAtItsPin(int state, string pin, int next)
    {
        Frames(30);
        Command("put ftue_state " + state);
        Command("put playerUnlockedTier 3");
        Command("scene GameModeSelection");
        Frames(5);
        // The pointed-at pin is moved out of the container under FTUEHandler, so the expected
        // total of 12 counts both parents.
        Assert.Equal(4 + 1 + 7, GameObject.Find("FTUEHandler").transform.GetComponentsInChildren<SelectionPinObject>().Length + Pins.childCount);
        Assert.Equal("FTUEHandler", GameObject.Find(pin).transform.parent.name);
        Assert.NotNull(GameObject.Find(pin + "/ftueArrow"));
        // The camera is centred in x on the pointed-at pin's map anchor.
        Assert.Equal(GameObject.Find(pin).GetComponent<SelectionPinObject>().attachedMapPinTransform.position.x, GameObject.Find("CameraContainer").transform.position.x, 3);

        Call("Select", pin);
        Assert.Equal("ftue_state = " + next, Command("save ftue_state"));
    }

    [Fact]
    public void TheFirstRaceIsSetUpAndStartsAfterTheScreenshot()
    {
        // With no ftue_state put and no Open, the scene takes the first-race path: it sets the
        // opponent, the chosen car and its engine tier, and enables PlayerSpawn.
        Command("global PlayerVehicleName vehicleFordShelbyGT500");
        Command("scene GameModeSelection");
        Frames(5);
        Assert.Equal("EVA", Global("RaceOpponentName"));
        Assert.Equal("playerSelectedCarName = vehicleFordShelbyGT500", Command("save playerSelectedCarName"));
        Assert.Equal("vehicleFordShelbyGT500EngineTierOwned = 5", Command("save vehicleFordShelbyGT500EngineTierOwned"));
        Assert.True(GameObject.Find("FSM").GetComponents<PlayMakerFSM>().Single(f => f.FsmName == "PlayerSpawn").enabled);
        Assert.Null(GameObject.Find("DailyPin"));

        Frames(60);
        Command("call generalPopup Popup Button1Press");
        Frames(10);
        // Dismissing the popup saves the car's screenshot under the vehicle name before
        // STARTFTUERACE is sent.
        Assert.True(ES2.Exists("vehicleFordShelbyGT500UserImage.png"));
        Assert.Equal("STARTFTUERACE", Fsm.receivedEvents.Last());
    }

    [Fact]
    public void LastSeasonsRewardIsOfferedOncePerSeason()
    {
        Frames(30);
        Command("put playerSeason1RP 500");
        // RP is earned in season 1 and pushed; then the current season is set to 2 with an end ten
        // days ahead in DateTime ticks, so season 1 counts as last season.
        GameSparksManager.SendRPUpdate(true);
        FirebaseDatabase.DefaultInstance.GetReference("seasons/current").SetValueAsync(new Dictionary<string, object> {
            { "number", 2 }, { "timeEnd", DateTime.UtcNow.AddDays(10).Ticks }, { "playerCounts", new int[5] } });
        Frames(5);
        Open();
        Frames(30);
        // The popup text must mention 100; claiming sets cash to 5,000.
        Assert.Contains("100", Text("seasonRewardPopup/Container/contentText"));

        Command("call seasonRewardPopup PopupSeasonReward Button1Press");
        Assert.Equal("playerCashMoney = 5000", Command("save playerCashMoney"));
        // After claiming, a reload in the same season must not offer the reward again.
        Command("scene GameModeSelection");
        Frames(30);
        Assert.Null(GameObject.Find("seasonRewardPopup"));
    }

    /// <summary>
    /// Initialises the action against the "FSM" object's state machine, enters it and allows two
    /// frames; an action that needs longer to finish fails the assertion.
    /// </summary>
    static T Run<T>(T action) where T : FsmStateAction
    {
        action.Init(GameObject.Find("FSM").GetComponent<PlayMakerFSM>().Fsm);
        action.OnEnter();
        Frames(2);
        Assert.True(action.Finished);
        return action;
    }

    /// <summary>
    /// Resolves the chosen name to its row in the Opponents table on the "Data" object.
    /// </summary>
    static OpponentsRow Row(FsmString name) { return GameObject.Find("Data").GetComponent<Opponents>().GetRow(name.Value); }

    [Fact]
    public void TheActionsPickTheOpponentTheStateMachineAsksFor()
    {
        // Tier 7 is written back as 5, so out-of-range tiers are clamped to 5 before the skill
        // range 60–70 is applied.
        SelectOpponent pick = Run(new SelectOpponent { tier = 7, minSkill = 60, maxSkill = 70, selectedName = new FsmString() });
        Assert.Equal(5, pick.tier.Value);
        Assert.Equal(5, Row(pick.selectedName)._Tier);
        Assert.InRange(Row(pick.selectedName)._Skill, 60, 70);
        SelectDailyOpponent daily = Run(new SelectDailyOpponent { tier = 2, selectedName = new FsmString() });
        Assert.Equal(2, Row(daily.selectedName)._Tier);
        Assert.InRange(Row(daily.selectedName)._Position, 1, 22);
        // minRank = maxRank = 5 asks for exactly position 5 in tier 3.
        SelectOpponentByRank rank = Run(new SelectOpponentByRank { tier = 3, minRank = 5, maxRank = 5, selectedName = new FsmString() });
        Assert.Equal(new[] { 3, 5 }, new[] { Row(rank.selectedName)._Tier, Row(rank.selectedName)._Position });
        Assert.Equal(2, Run(new GetDifficultyBySkill { skill = 80, difficulty = new FsmInt() }).difficulty.Value);
    }

    [Fact]
    public void WithNoMatchTheSelectorsFallBackToTheTierThenTheFirstRow()
    {
        // Skill 200–300 and rank 30–40 match no row, so the selectors fall back to any row of the
        // tier; tier 9 matches nothing at all and gives the first row, "EVA".
        Assert.Equal(2, Row(Run(new SelectOpponent { tier = 2, minSkill = 200, maxSkill = 300, selectedName = new FsmString() }).selectedName)._Tier);
        Assert.Equal(2, Row(Run(new SelectOpponentByRank { tier = 2, minRank = 30, maxRank = 40, selectedName = new FsmString() }).selectedName)._Tier);
        Assert.Equal("EVA", Run(new SelectOpponentByRank { tier = 9, minRank = 1, maxRank = 24, selectedName = new FsmString() }).selectedName.Value);
        Opponents data = GameObject.Find("Data").GetComponent<Opponents>();
        // Moves every tier-4 row to position 23, outside the daily range of 1 to 22 checked
        // earlier, so the daily selector has to fall back to the tier; this edits the shared table
        // in place.
        foreach (OpponentsRow row in data.Rows.Where(r => r._Tier == 4))
            row._Position = 23;
        Assert.Equal(4, Row(Run(new SelectDailyOpponent { tier = 4, selectedName = new FsmString() }).selectedName)._Tier);
    }

    /// <summary>
    /// The bands are: skill 70 and up gives 2, 40 to 69 gives 1, below 40 gives 0.
    /// </summary>
    [Theory]
    [InlineData(70, 2)]
    [InlineData(69, 1)]
    [InlineData(40, 1)]
    [InlineData(39, 0)]
    public void SkillGivesTheDifficultyBand(int skill, int difficulty)
    {
        Assert.Equal(difficulty, Run(new GetDifficultyBySkill { skill = skill, difficulty = new FsmInt() }).difficulty.Value);
    }
}
