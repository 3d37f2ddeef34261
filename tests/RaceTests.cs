/*
 * Tests the levelTier1 race scene from the host's start. Race stands in for the map screen: it
 * stores an opponent row and race settings as PlayMaker globals, then loads the scene. ToStart,
 * Drive and Finish then move a race to the green light, through a scripted drive, or straight to a
 * chosen result. The lookup helpers search the scene by name on every call, so they always reach
 * the objects of the scene loaded last. Saved values are read back through the host's "save"
 * command, whose reply has the form "tag = value".
 */
using System.IO;
using Google2u;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The race (levelTier1) from the host's start: the race set up by the globals a map choice sets, the player's input
// through InGameInput's buttons, the AI, the card effects, and the results screen with its payout.
public class RaceTests : HostTest
{
    /// <summary>
    /// Looked up again on every access, so it stays valid after Race loads a new scene.
    /// </summary>
    static InGameInput Input { get { return GameObject.Find("InGameInput").GetComponent<InGameInput>(); } }

    /// <summary>
    /// The car is the first child of the named spawn object, so the spawn must hold its car at
    /// child index 0.
    /// </summary>
    static UnityCarController Car(string spawn)
    {
        return GameObject.Find(spawn).transform.GetChild(0).GetComponent<UnityCarController>();
    }

    /// <summary>
    /// The path is relative to RaceCanvas and may hold several levels, for example
    /// "FinishStats/playerMoney".
    /// </summary>
    static string Shown(string path)
    {
        return GameObject.Find("RaceCanvas/" + path).GetComponent<Text>().text;
    }

    /// <summary>
    /// Takes the text after '=' in the "tag = value" reply. float.Parse ignores the leading space,
    /// and the invariant culture keeps '.' as the decimal point on any machine.
    /// </summary>
    static float Saved(string tag)
    {
        return float.Parse(Command("save " + tag).Split('=')[1], System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Blends g0 and g6 by the square of gear/5. Gear 0 gives g0. Gear 1 gives i = 0.04, so 96% of
    /// g0 and 4% of g6. Gear 5 gives i = 1, so exactly g6. Gear 6 gives i = 1.44, which goes beyond
    /// g6.
    /// </summary>
    static float Gear(float g0, float g6, int gear)
    {
        float i = gear / 5f * (gear / 5f);
        return g0 * (1f - i) + g6 * i;
    }

    // The globals a map choice sets for a ranking race against an opponent row, then the race scene.
    static void Race(string opponent = "ACE", string type = "RankingRace", int ftue = 999)
    {
        // Read before the scene loads, so the row comes from the Data object that already exists.
        OpponentsRow row = GameObject.Find("Data").GetComponent<Opponents>().GetRow(opponent);
        // An ftue_state of 999 takes the race out of the tutorial. The tutorial-win test passes 4
        // instead.
        Command("put ftue_state " + ftue);
        Command("global PlayerVehicleName vehicleAudiS3");
        Command("global PlayerName YOU");
        Command("global RaceOpponentName " + opponent);
        Command("global RaceOpponentCar " + row._Vehicle);
        Command("global RaceOpponentDisplayName " + row._Name);
        Command("global RaceOpponentSkill " + row._Skill);
        Command("global RaceType " + type);
        Command("global RacePrize 650");
        Command("scene levelTier1");
        Frames(2);
    }

    // Runs to one frame before the green light.
    static void ToStart()
    {
        // Stops once the next frame would reach realRaceStartTime, so one more frame crosses the
        // green light.
        while (Time.time + EngineLoop.frameTime < Input.realRaceStartTime)
            Frames(1);
    }

    // Revs into the perfect launch window, then shifts each gear as it enters its perfect window, until the results show.
    static void Drive()
    {
        InGameInput input = Input;
        UnityCarController car = Car("PlayerSpawn");
        Drivetrain engine = car.Drivetrain;
        bool held = false;
        // Ends after 3600 steps, when the scene changes (the tutorial leaves for a cutscene), or
        // when the results appear. A step that sends a command does not advance a frame.
        for (int i = 0; i < 3600 && SceneManager.GetActiveScene().name == "levelTier1" && !input.finishStats.gameObject.activeSelf; i++)
        {
            // Comparison binds tighter than !=, so the accelerator is toggled only when "held"
            // differs from "rpm < 5300". Before the green light it is pressed below 5300 and
            // released at or above, holding the rpm near 5300. Upshifts wait half a second after
            // the start, then fire when no gear change is running and the rpm reaches the current
            // gear's threshold.
            if (Time.time < input.realRaceStartTime && held != engine.rpm < 5300f)
                Command("call InGameInput InGameInput AccelButton " + (held = !held));
            else if (Time.time > input.realRaceStartTime + 0.5f && !engine.changingGear && engine.rpm >= Gear(input.perfectShiftStartGear0, input.perfectShiftStartGear6, car.Gear))
                Command("call InGameInput InGameInput UpshiftButton");
            else
                Frames(1);
        }
    }

    // Ends the race as InGameInput does at the finish line, with the given times from the green light.
    static void Finish(float playerTime, float opponentTime)
    {
        InGameInput input = Input;
        // Both finish times are measured from realRaceStartTime. Every test that wins uses
        // Finish(12f, 13f), which puts the player one second ahead.
        input.playerRaceEndTime = input.realRaceStartTime + playerTime;
        input.SetOpponentFinishTime(opponentTime, true);
        // The results are shown only after both finish times are set.
        input.finishStats.gameObject.SetActive(true);
    }

    [Fact]
    public void RaceRunsFromTheCountdownToTheFinishForBothCars()
    {
        Race("OTTO");
        Seconds(3f);
        Assert.Equal("1", Shown("InGameInput/countdownText"));
        // Lerp(3500, 5400, 0.3 + 0.266 = 0.566) comes to about 4575 rpm. The opponent's revving
        // must lie within 300 of that.
        float aim = Mathf.Lerp(3500f, 5400f, 0.3f + 0.38f * 0.7f);
        Assert.InRange(Car("OpponentSpawn").Drivetrain.rpm, aim - 300f, aim + 300f);
        Drive();
        Assert.True(Input.perfectStart);
        Assert.True(Input.perfectReactions >= 4);
        Assert.True(Input.beingShot);
        Assert.True(Car("OpponentSpawn").Gear >= 4);
        // The player's position is measured at the car front, so carFrontOffset is added to the
        // body's z.
        Assert.True(Car("PlayerSpawn").transform.localPosition.z + Input.carFrontOffset > 398.97f);
        Assert.True(Car("OpponentSpawn").transform.localPosition.z > 390f);
        Assert.True(Input.finishStats.gameObject.activeSelf);
    }

    [Fact]
    public void TutorialRaceStopsTimeForTheFirstShiftAndEndsInTheCutscene()
    {
        // An ftue_state of 1 runs the first tutorial race, with the player vehicle and opponent
        // set here rather than through Race.
        Command("put ftue_state 1");
        Command("global RaceOpponentName EVA");
        Command("global RaceOpponentCar vehicleNissanGTR");
        Command("global RaceOpponentSkill 90");
        Command("global RaceOpponentDisplayName Eva");
        Command("global RaceType RankingRace");
        Command("global PlayerVehicleName vehicleFordShelbyGT500");
        Command("scene levelTier1");
        Frames(2);
        Assert.NotNull(GameObject.Find("FTUEHandler/revMessage"));
        Seconds(5f);
        // No countdown text is found in the tutorial race, even after five seconds.
        Assert.Null(GameObject.Find("InGameInput/countdownText"));
        Command("call InGameInput InGameInput AccelButton true");
        Assert.NotNull(GameObject.Find("FTUEHandler/engineSpeedMessage"));
        // Waits up to 600 frames for the tutorial to set timeScale to zero at the first shift
        // prompt.
        for (int i = 0; i < 600 && Time.timeScale > 0f; i++)
            Frames(1);
        Assert.NotNull(GameObject.Find("FTUEHandler/shiftUpMessage"));
        Command("call InGameInput InGameInput UpshiftButton");
        // The upshift must restore full time at once, before another frame passes.
        Assert.Equal(1f, Time.timeScale);
        Drive();
        // Drive returns here because the scene changed, not because of the results screen.
        Assert.Equal("cutscene_FTUE_001", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(3000f, false, 0f)]
    [InlineData(4500f, false, 0.1f)]
    [InlineData(5400f, true, 0.3f)]
    [InlineData(6500f, false, -0.4f)]
    public void StartIsJudgedByTheRpmAtTheGreenLight(float rpm, bool perfect, float gripOffset)
    {
        Race();
        Axles axles = Car("PlayerSpawn").GetComponent<Axles>();
        // The front grip is set to 1.2 so the final check can show that the launch changes only
        // the rear axle.
        axles.frontAxle.forwardGripFactor = 1.2f;
        ToStart();
        // Overrides the rpm on the frame before the green light. The start is judged two frames
        // later from this value: 5400 is the only perfect start, 3000 leaves the grip at 1, 4500
        // adds 0.1 and 6500 takes 0.4 away.
        Car("PlayerSpawn").Drivetrain.rpm = rpm;
        Frames(2);
        Assert.Equal(1, Car("PlayerSpawn").Gear);
        Assert.Equal(perfect, Input.perfectStart);
        Assert.Equal(1f + gripOffset, axles.rearAxle.forwardGripFactor, 3);
        Seconds(2f);
        // Two seconds after the start the rear grip is back at 1, and the front keeps its 1.2.
        Assert.Equal(new[] { 1.2f, 1f }, new[] { axles.frontAxle.forwardGripFactor, axles.rearAxle.forwardGripFactor });
    }

    [Theory]
    [InlineData(3500f, 0, -0.4f, -0.1f)]
    [InlineData(4500f, 0, 0.1f, 0.3f)]
    [InlineData(5400f, 1, 0.3f, 0.6f)]
    [InlineData(6500f, 0, -0.4f, -0.1f)]
    public void ShiftIsJudgedByTheRpmAndBoostsOrSlowsTheCar(float rpm, int perfect, float minGain, float maxGain)
    {
        Race();
        ToStart();
        // The upshift is tested from first gear, 1.5 seconds into the race.
        Seconds(1.5f);
        UnityCarController car = Car("PlayerSpawn");
        // The x velocity before the shift. The change over the next 14 frames is the boost or drag
        // being tested.
        float speed = car.GetComponent<Rigidbody>().velocity.x;
        car.Drivetrain.rpm = rpm;
        Command("call InGameInput InGameInput UpshiftButton");
        Frames(14);
        Assert.Equal(2, car.Gear);
        // Only the 5400 rpm shift counts as a perfect reaction. It gains between 0.3 and 0.6,
        // while 3500 and 6500 lose between 0.1 and 0.4.
        Assert.Equal(perfect, Input.perfectReactions);
        Assert.InRange(car.GetComponent<Rigidbody>().velocity.x - speed, minGain, maxGain);
    }

    [Fact]
    public void EquippedCardsFire()
    {
        Command("put playerCardSlot0 pistolJ22");
        Command("put playerCardSlot1 nitrousSmall");
        Command("put playerCardSlot2 armor");
        Race();
        // The armor card in slot 2 takes effect when the race loads, before the green light.
        Assert.True(Input.deflectChance > 0f);
        ToStart();
        Seconds(1f);
        // Card 0 is the pistol. It sets the opponent AI as shot and leaves particle systems on the
        // opponent car.
        Command("call InGameInput InGameInput UseCard 0");
        Seconds(1f);
        Assert.True(GameObject.Find("AIHandler").GetComponent<AIHandler>().beingShot);
        Assert.NotEmpty(Car("OpponentSpawn").GetComponentsInChildren<ParticleSystem>());
        Seconds(2f);
        // Card 1, nitrous, takes effect at once: it raises the power multiplier and shows the
        // flare under the player car.
        Command("call InGameInput InGameInput UseCard 1");
        Assert.True(Car("PlayerSpawn").Drivetrain.powerMultiplier > 1f);
        Assert.NotNull(GameObject.Find("PlayerSpawn/Car/NitrousFlareLeft"));
    }

    [Fact]
    public void ResultsShowTheRaceAndPayItsPrize()
    {
        Command("put playerCashMoney 1000");
        Race();
        Drive();
        Assert.Equal("T1", Shown("FinishStats/playerCarEntry/tierText"));
        Assert.Equal("T1", Shown("FinishStats/opponentCarEntry/tierText"));
        Assert.Equal("YOU", Shown("FinishStats/playerRaceName"));
        // The opponent name comes from the row's display name, not the "ACE" key.
        Assert.Equal("Ace", Shown("FinishStats/opponentRaceName"));
        Assert.NotNull(GameObject.Find("FinishStats/playerWonTag"));
        Assert.NotNull(GameObject.Find("FinishStats/opponentLostTag"));
        Assert.Null(GameObject.Find("FinishStats/playerLostTag"));
        Assert.Equal("650", Shown("FinishStats/racePrizeRow/priceText"));
        // The 650 race prize, plus 500 for the perfect start that Drive makes, plus 100 for each
        // perfect shift.
        int total = 650 + 500 + Input.perfectReactions * 100;
        // Formatted with "n0", so group separators follow the current culture, as the screen shows
        // them.
        Assert.Equal(total.ToString("n0"), Shown("FinishStats/totalPrizeRow/priceText"));
        // Four seconds let the money counter reach its final value.
        Seconds(4f);
        Assert.Equal((1000 + total).ToString("n0"), Shown("FinishStats/playerMoney"));
        Assert.Equal("10", Shown("FinishStats/bronzeKeysText"));
        Assert.Equal("playerCashMoney = " + (1000 + total), Command("save playerCashMoney"));
        Assert.Equal("bronzeKeys = 10", Command("save bronzeKeys"));
        Command("call FinishStats FinishStatsHandler TakeScreenshot");
        // The screenshot is written into the save folder.
        Assert.True(File.Exists(Path.Combine(saveFolder, "latestFinishStats.png")));
    }

    [Theory]
    [InlineData(false, 1800)]
    [InlineData(true, 3600)]
    public void PrizeSumsTheRowsTimesTheMultiplier(bool doubleRewards, int total)
    {
        Command("put playerCashMoney 0");
        Command("put playerCardSlot0 pistolJ22");
        Command("put playerCardSlot1 nitrousSmall");
        Command("put vehicleAudiS3OwnsHeightModifier true");
        // An end timestamp of int.MaxValue doubles the total, and 0 leaves it as it is. 650 + 500
        // + 300 + 100 + 250 = 1800, doubled to 3600.
        Command("put raceRewardEndTimestamp " + (doubleRewards ? int.MaxValue : 0));
        Race();
        // Set after the scene loads but before Finish, so the results use these values instead of
        // any the race produced.
        Input.perfectStart = true;
        Input.perfectReactions = 3;
        Finish(12f, 13f);
        Assert.Equal("500", Shown("FinishStats/perfectStartPrizeRow/priceText"));
        Assert.Equal("300", Shown("FinishStats/perfectReactionPrizeRow/priceText"));
        Assert.Equal("100", Shown("FinishStats/cardBonusPrizeRow/priceText"));
        Assert.Equal("250", Shown("FinishStats/styleBonusPrizeRow/priceText"));
        Assert.Equal(total.ToString("n0"), Shown("FinishStats/totalPrizeRow/priceText"));
        Assert.Equal("playerCashMoney = " + total, Command("save playerCashMoney"));
    }

    [Theory]
    [InlineData(20.5f, 12f, true)]
    [InlineData(10.5f, 10.5f, false)]
    public void BestTimesKeepTheFastest(float before, float after, bool badge)
    {
        // Both best times start from the same value. 20.5 is beaten by the 12 second finish and
        // gets the badge, while 10.5 is kept and gets no badge.
        Command("put playerHighestTimeInTier1 " + before);
        Command("put playerHighestTime " + before);
        Race();
        Finish(12f, 13f);
        Assert.Equal(after, Saved("playerHighestTimeInTier1"), 3);
        Assert.Equal(after, Saved("playerHighestTime"), 3);
        Assert.Equal(badge, GameObject.Find("FinishStats/playerBestTimeObject") != null);
    }

    [Fact]
    public void RankingWinLevelsUpAndThePopupPaysItsGold()
    {
        // A winning ranking race takes a level 1 player with 1 experience to level 2 and resets
        // the experience to 0.
        Command("put playerLevel 1");
        Command("put playerExperience 1");
        Command("put playerGoldMoney 5");
        Race();
        Finish(12f, 13f);
        Assert.Equal("playerLevel = 2", Command("save playerLevel"));
        Assert.Equal("playerExperience = 0", Command("save playerExperience"));
        // The level-up popup appears only after six seconds. Its 10 gold is paid when Button1 is
        // pressed, making 5 + 10 = 15.
        Seconds(6f);
        Assert.Equal("10", Shown("Popups/experienceLevelPopup/rewardValueText"));
        Command("call experienceLevelPopup PopupExperienceLevel Button1Press");
        Assert.Equal("playerGoldMoney = 15", Command("save playerGoldMoney"));
    }

    [Fact]
    public void TournamentStageResultIsSaved()
    {
        Race("ACE", "Tournament");
        Finish(12f, 13f);
        // A tournament win records stage 0 as won and moves the player to stage 1.
        Assert.Equal("tournament1Stage0Result = Win", Command("save tournament1Stage0Result"));
        Assert.Equal("playerTournament1Stage = 1", Command("save playerTournament1Stage"));
    }

    [Fact]
    public void MultiplayerWinSavesAndSendsRP()
    {
        Command("put activeMultiplayerRaceSettingsRPGain 25");
        // The opponent's three card globals are set to the text "null" before the multiplayer race
        // loads.
        for (int i = 0; i < 3; i++)
            Command("global RaceOpponentCard" + i + " null");
        Race("ACE", "Multiplayer");
        Finish(12f, 13f);
        Seconds(4f);
        Assert.Equal("<b>+</b>25", Shown("FinishStats/rpText"));
        Assert.Equal("playerTotalRP = 25", Command("save playerTotalRP"));
        // The season RP tag and the leaderboard flag are keyed by the current season number, so
        // the expected strings are built from it.
        Assert.Equal("playerSeason" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "RP = 25", Command("save playerSeason" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "RP"));
        Assert.Equal("submittedToSEASON_LEADERBOARD.SEASON." + FirebaseHandler.ThisSeasonInfo.seasonNumber + " = True", Command("save submittedToSEASON_LEADERBOARD.SEASON." + FirebaseHandler.ThisSeasonInfo.seasonNumber));
    }

    [Fact]
    public void TutorialWinPaysThirtyKeysCountedFromTheOldCountAndShowsTheOpponentsCards()
    {
        // An ftue_state of 4 is the tutorial race against TOBIAS. Winning it moves the state to 5.
        Race("TOBIAS", "RankingRace", 4);
        Finish(12f, 13f);
        Assert.Equal("ftue_state = 5", Command("save ftue_state"));
        Assert.Equal("Pistol J22", Shown("FinishStats/opponentCardContainer/Card0/nameText"));
        // Waits up to 300 frames for the key counter to show any text. It shows 0 first and counts
        // up to 30 within a second.
        for (int i = 0; i < 300 && Shown("FinishStats/bronzeKeysText") == ""; i++)
            Frames(1);
        Assert.Equal("0", Shown("FinishStats/bronzeKeysText"));
        Seconds(1f);
        Assert.Equal("30", Shown("FinishStats/bronzeKeysText"));
    }

    [Fact]
    public void PauseOpensThePopupWhoseButtonsResumeOrLeave()
    {
        Race();
        // The popup is opened with FSM as its event object, so its buttons send their events to
        // the FSM object's PlayMakerFSM.
        Command("action ShowPausePopup eventObject=FSM");
        Assert.NotEqual("", Shown("Popups/ingamePausePopup/bigButton2Text"));
        // Button1 sends POPUPEVENT1. The popup is opened again so that Button2 can send
        // POPUPEVENT2.
        Command("call ingamePausePopup PopupIngamePause Button1Press");
        Command("action ShowPausePopup eventObject=FSM");
        Command("call ingamePausePopup PopupIngamePause Button2Press");
        PlayMakerFSM fsm = GameObject.Find("FSM").GetComponent<PlayMakerFSM>();
        Assert.Contains("POPUPEVENT1", fsm.receivedEvents);
        Assert.Contains("POPUPEVENT2", fsm.receivedEvents);
    }

    [Fact]
    public void LosingStreakCountsUpAndAWinResetsIt()
    {
        // Each race reloads the scene. A 14 second finish against 13 is a loss, so two of them
        // make a streak of 2.
        foreach (float time in new[] { 14f, 14f })
        {
            Race();
            Finish(time, 13f);
        }
        Assert.Equal("consecutiveRacesLost = 2", Command("save consecutiveRacesLost"));
        Race();
        Finish(12f, 13f);
        Assert.Equal("consecutiveRacesLost = 0", Command("save consecutiveRacesLost"));
    }
}
