/*
 * Drives the settings scene through text commands to check audio playback, the notification
 * schedulers and the state-machine actions, reading results back from the scene, the saved values
 * and the captured log. The constructor sets ftue_state to 999 and loads the scene before every
 * fact, so each one starts from the same state. Popup actions send their callbacks to the object
 * named FSM, whose received events are read in order. Notification actions are checked only
 * through the log lines they leave. Waits in frames or seconds let fades, popup closing and scene
 * start finish before the asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

// The state machines' actions and the sounds, run in the settings scene: its "FSM" object receives the popups' events.
public class ActionsTests : HostTest
{
    /// <summary>
    /// Only log lines starting with "[Pushwoosh]" count, kept in the order written, so an index
    /// such as notes[0] depends on which scheduling command ran first.
    /// </summary>
    List<string> notes { get { return log.Where(m => m.StartsWith("[Pushwoosh]")).ToList(); } }

    public ActionsTests()
    {
        Command("put ftue_state 999");
        Command("scene SettingsHandler");
        // Three frames let the loaded scene start its objects before a fact looks them up by name.
        Frames(3);
    }

    static List<string> Events() { return GameObject.Find("FSM").GetComponent<PlayMakerFSM>().receivedEvents.ToList(); }

    /// <summary>
    /// Each playing sound is counted as a child of the object named after it, so zero means every
    /// copy has finished and been removed.
    /// </summary>
    static int Sources(string sound) { return GameObject.Find(sound).transform.childCount; }

    /// <summary>
    /// Whole UTC seconds since 1970, the same scale as the saved lastRegenTimestamp that the facts
    /// push back by a number of seconds.
    /// </summary>
    static int Now() { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }

    [Fact]
    public void SoundsPlayOnTheirOwnSourcesAndTheTrackFades()
    {
        AudioSystem.Play("cardFlipped");
        AudioSystem.PlayRandom("dealCards");
        Assert.True(GameObject.Find("Audio: cardFlipped").GetComponent<AudioSource>().isPlaying);
        // PlayRandom still leaves exactly one child source under dealCards.
        Assert.Equal(1, Sources("dealCards"));
        AudioSystem.SwitchToTrack("cityAmbience");
        Seconds(0.7f);
        // After 0.7 s the short cardFlipped source is gone, even though the track was switched
        // while it played.
        Assert.Equal(0, Sources("cardFlipped"));
        AudioSource track = GameObject.Find("cityAmbience").GetComponent<AudioSource>();
        Assert.True(track.isPlaying && track.loop);
        Assert.Equal(1f, track.volume);
        AudioSystem.AdjustTrackVolume(0.4f);
        Seconds(0.6f);
        // The volume moves over time, so after 0.6 s it is compared to three decimals.
        Assert.Equal(0.4f, track.volume, 3);
    }

    [Fact]
    public void SwitchedOffMusicAndSoundStaySilent()
    {
        // With index 0 toggled once, switching the track leaves the track object without an
        // AudioSource.
        Command("call Settings SettingsHandler Toggle 0");
        AudioSystem.SwitchToTrack("cityAmbience");
        Assert.Null(GameObject.Find("cityAmbience").GetComponent<AudioSource>());
        // A second toggle of index 0 comes before the next switch, after which the track object
        // does have a source, read at the end.
        Command("call Settings SettingsHandler Toggle 0");
        AudioSystem.SwitchToTrack("cityAmbience");
        Seconds(0.6f);
        // Once index 1 is toggled, neither sound leaves a source behind and the track's volume
        // reads 0.
        Command("call Settings SettingsHandler Toggle 1");
        AudioSystem.Play("cardFlipped");
        AudioSystem.PlayRandom("dealCards");
        Seconds(0.6f);
        Assert.Equal(0, Sources("cardFlipped") + Sources("dealCards"));
        Assert.Equal(0f, GameObject.Find("cityAmbience").GetComponent<AudioSource>().volume);
    }

    [Fact]
    public void NotificationActionsScheduleThroughPushwoosh()
    {
        Command("action ScheduleDailyNotification");
        // delay=15 is expected as 900 s, fifteen times sixty; the daily note is 86400 s, one day.
        Command("action ScheduleGamblingNotification delay=15");
        Command("put playerCondition 75");
        // Condition 75 lacks 25 points, two whole steps of 600 s, so the refill is 1200 s after
        // lastRegenTimestamp; set 500 s back, 700 s remain, or 699 if a second ticks before the
        // action reads the clock.
        Command("put lastRegenTimestamp " + (Now() - 500));
        Command("action ScheduleGasTankNotification condition=75");
        Assert.Matches(@"daily race is ready.*\(in 86400 s\)", notes[0]);
        Assert.Matches(@"betting race.*\(in 900 s\)", notes[1]);
        Assert.Matches(@"repaired.*\(in (699|700) s\)", notes.Last());
        // Scheduling the gas-tank note leaves a saved fuelNotificationID other than the -1
        // default.
        Assert.NotEqual(-1, FTUEHandler.Load("fuelNotificationID", -1));
    }

    // Each missing 10 points take 600 s from the last refill; a part step or a passed refill schedules nothing.
    [Theory]
    [InlineData(100, 0, 0)]
    [InlineData(95, 0, 0)]
    [InlineData(40, 3000, 600)]
    [InlineData(80, 1300, 0)]
    public void GasTankNotificationWaitsForTheRefill(int condition, int secondsAgo, int expected)
    {
        Command("put lastRegenTimestamp " + (Now() - secondsAgo));
        Command("action ScheduleGasTankNotification condition=" + condition);
        // With no note or no match, the wait reads as 0, which is what the cases that schedule
        // nothing expect.
        Match m = Regex.Match(notes.LastOrDefault() ?? "", @"in (\d+) s");
        // Condition 40 lacks 60 points, six steps or 3600 s, and 3000 s have passed, leaving 600.
        // Condition 80 lacks 20, or 1200 s, already passed after 1300. Condition 95 lacks only a
        // part step. The range expected-1 to expected allows one second of clock drift.
        Assert.InRange(m.Success ? int.Parse(m.Groups[1].Value) : 0, expected - 1, expected);
    }

    [Theory]
    [InlineData("ShowPopup dataObject=Data characterSpriteHashTable=popupCharacterSprites characterSpriteName=manager characterNameText=characterNameManager characterRoleText=characterRoleManager headerText=tierLockedHeader contentText=tierLockedContent button1Text=popupTierLockedButtonText eventObject=FSM", "generalPopup", "Locked", "manager", "POPUPEVENT1")]
    [InlineData("ShowFTUEPopup dataObject=Data characterSpriteHashTable=popupCharacterSprites characterSpriteName=mechanic characterNameText=characterNameUpgrader characterRoleText= headerText=ftueUpgradeIntroTitle contentText= button1Text=ftueUpgradeIntroButton eventObject=FSM", "ftuePopup", "Upgrades", "mechanic", "POPUPEVENT1")]
    [InlineData("ShowPurchasePopup purchasetype=car cashPrice=500 goldPrice=20 showCashPrice=true amount=1 eventObject=FSM", "purchasePopup", "Buy car", null, "POPUPEVENT1")]
    [InlineData("ShowConditionPopup eventObject=FSM tournamentConditionPopup=false", "conditionPopup", "Car condition", null, "POPUPEVENT1")]
    [InlineData("ShowLockedPopup eventObject=FSM multiplayer=false", "lockedPopup", "Locked", null, "POPUPEVENT1")]
    [InlineData("ShowLockedPopup eventObject=FSM multiplayer=true", "multiplayerPopup", "Online races locked", null, "POPUPEVENT1")]
    [InlineData("ShowCarUnavailablePopup eventObject=FSM playerCarName=vehicleAudiTT canProceedEvent=PROCEED", "lockedPopup", "Wrong tier", null, "POPUPEVENT1")]
    [InlineData("ShowShortOfFundsPopup eventObject=FSM", "shortOfFundsPopup", "Not enough money", null, "POPUPEVENT1")]
    [InlineData("ShowWeaponInfoPopup eventObject=FSM weaponID=weaponNailGun", "weaponInfoPopup", "Nail Gun", null, "POPUPEVENT1")]
    [InlineData("ShowRankingCompletedPopup eventObject=FSM tier=2", "rankingCompletedPopup", "Ranking complete", null, "POPUPEVENT1")]
    [InlineData("ShoTournamentExitPopup eventObject=FSM", "tournamentExitConfirmPopup", "Leave tournament?", null, "POPUPEVENT1")]
    [InlineData("ShowPurchaseCardsPopup eventObject=FSM price=5 type=0 amount=3", "cardPurchasePopup", "Card pack", null, "POPUPEVENT1")]
    [InlineData("ShowSuperNitrousPopup eventObject=FSM tier=1", "nitrousPopup", "Super nitrous", null, "CLOSEPOPUP")]
    [InlineData("ShowExperienceInfoPopup eventObject=FSM", "experienceInfoPopup", "Experience", null, "POPUPEVENT1")]
    [InlineData("ShowPausePopup eventObject=FSM", "ingamePausePopup", "Paused", null, "POPUPEVENT1")]
    public void PopupActionsShowTheirPopupAndCallBack(string action, string field, string title, string sprite, string ev)
    {
        Command("put playerCashMoney 1000");
        Command("put playerGoldMoney 100");
        Command("put bronzeKeys 10");
        Command("put playerCardSlot1 nitrousSmall");
        Command("global PlayerCurrentTier 1");
        // The reply names the action and reports it finished, so the action ran to its end within
        // the command.
        Assert.Equal("ran " + action.Split(' ')[0] + " (finished)", Command("action " + action));
        // The field name doubles as the object name in the Button1Press call below; reflection
        // reads that field from the PopupHandler singleton.
        Popup popup = (Popup)typeof(PopupHandler).GetField(field).GetValue(PopupHandler.singleton);
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal(title, popup.titleText.text);
        // Popups without a character sprite give a null name, matching the null sprite cases.
        Assert.Equal(sprite, popup.characterImage.sprite?.name);
        Command("call " + field + " " + popup.GetType().Name + " Button1Press");
        // Most popups answer the first button with POPUPEVENT1; the super nitrous popup sends
        // CLOSEPOPUP.
        Assert.Equal(ev, Events().Last());
        // Half a second lets the popup finish closing before it is checked inactive.
        Seconds(0.5f);
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void CarOfTheCurrentTierProceedsWithoutPopup()
    {
        // At tier 2 the Audi TT goes straight to canProceedEvent with no popup, while at tier 1
        // the same action shows the "Wrong tier" locked popup.
        Command("global PlayerCurrentTier 2");
        Command("action ShowCarUnavailablePopup eventObject=FSM playerCarName=vehicleAudiTT canProceedEvent=PROCEED");
        Assert.Equal("PROCEED", Events().Last());
        Assert.False(PopupHandler.singleton.lockedPopup.gameObject.activeSelf);
    }

    [Fact]
    public void SeasonInfoShowsTheRunningSeason()
    {
        Seconds(1f);
        Assert.Equal("ran ShowSeasonInfo (finished)", Command("action ShowSeasonInfo"));
        Assert.True(PopupHandler.singleton.seasonInfoHandler.gameObject.activeSelf);
        Assert.Equal("SEASON 1", PopupHandler.singleton.seasonInfoHandler.seasonText.text);
    }

    // Either slot counts from ftue_state 10 on; without a booster the race goes on at once.
    [Theory]
    [InlineData("nitrousSmall", "pistolJ22", 999, true)]
    [InlineData("nitrousSmall", "pistolJ22", 5, false)]
    [InlineData("pistolJ22", "afterburner", 999, true)]
    [InlineData("pistolJ22", "nitrousSmall", 5, false)]
    [InlineData("pistolJ22", "smgMAC12", 999, false)]
    public void SuperNitrousOffersItselfForAnEquippedBooster(string slot0, string slot1, int ftueState, bool shown)
    {
        // At ftue_state 5 a booster in either slot is ignored, so the popup stays hidden and
        // CLOSEPOPUP is sent, just as in the smgMAC12 case with no booster.
        Command("put playerCardSlot0 " + slot0);
        Command("put playerCardSlot1 " + slot1);
        Command("put ftue_state " + ftueState);
        Command("action ShowSuperNitrousPopup eventObject=FSM tier=1");
        Assert.Equal(shown, PopupHandler.singleton.nitrousPopup.gameObject.activeSelf);
        Assert.Equal(!shown, Events().Contains("CLOSEPOPUP"));
        // Whether shown or not, superNitrousTimeFactor stays saved at 1 after the action.
        Assert.Equal("superNitrousTimeFactor = 1", Command("save superNitrousTimeFactor"));
    }

    [Fact]
    public void OtherActionsSetTheirTargets()
    {
        // The number 2 sits at index 1 of numbers, so strings[1], "b", goes to the global Picked.
        Command("action SelectStringByInt number=2 strings=a,b,c numbers=1,2,3 storeString=$Picked");
        Assert.Equal("b", PlayMakerGlobals.Instance.Variables.GetFsmString("Picked").Value);
        Command("action SetImageFromHashTable dataObject=Data imageObject=Logo reference=cardImages key=nitrousSmall");
        Assert.Equal("nitrousSmall", GameObject.Find("Logo").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Command("action SetImageSpriteFromHashtable gameObject=soundImage dataObject=Data hashtableReference=colorSprites hashtableKey=red");
        Assert.Equal("red", GameObject.Find("soundImage").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Command("action SetOrbitCamFOV cameraObject=MainCamera fov=35");
        Assert.Equal(35f, GameObject.Find("MainCamera").GetComponent<Camera>().fieldOfView);
        Command("action RotationInterpolation gameObject=Skybox startRotation=0,0,0 endRotation=0,90,0 lerpFactor=0.5");
        // Halfway from 0 to 90 degrees about y gives 45, checked to one decimal.
        Assert.Equal(45f, GameObject.Find("Skybox").transform.eulerAngles.y, 1);
    }
}
