/*
 * Exercises the first-race cutscene and the Garage scene: each test puts save tags, loads a scene,
 * presses popup buttons through console commands and waits, then checks which objects are active,
 * UI texts and values read back with FTUEHandler.Load. The helpers search EngineLoop.AllObjects
 * rather than GameObject.Find, so they also reach inactive objects; Active keeps only the ones
 * shown.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GarageTests : HostTest
{
    /// <summary>
    /// Returns null when no object of that name is active; with duplicate names the first active
    /// one wins.
    /// </summary>
    static GameObject Active(string name)
    {
        return EngineLoop.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    /// <summary>
    /// Unlike Active, this includes inactive objects, and First throws when the name doesn't exist.
    /// </summary>
    static T Get<T>(string name) where T : Component
    {
        return EngineLoop.AllObjects().First(g => g.name == name).GetComponent<T>();
    }

    [Fact]
    public void AfterTheFirstRaceTheCutsceneShowsTheBossAndOpensTheMap()
    {
        Command("scene cutscene_FTUE_001");
        Seconds(12f);
        // The reply "called Popup.Button1Press" confirms the call reached the popup.
        Assert.Equal("called Popup.Button1Press", Command("call Popup Popup Button1Press"));
        Seconds(6f);
        Assert.True(FTUEHandler.Load<bool>("FTUEDisplayGameModeCutscene", false));
        Assert.Equal("GameModeSelection", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheNameIsAskedForThenTheStartingCashCountsIntoTheTopBar()
    {
        Command("scene Garage");
        Seconds(1f);
        InputField field = Get<InputField>("nameInputField");
        // Pressed with an empty field, the popup stays open; only after text is entered does the
        // second press save the name and advance to StateBuyCar.
        Command("call nameInputPopup PopupNameInput Button1Press");
        Assert.NotNull(Active("nameInputPopup"));
        field.text = "Ann";
        Command("call nameInputPopup PopupNameInput Button1Press");
        Seconds(1f);
        Assert.Equal("Ann", FTUEHandler.Load<string>("playerName", null));
        Assert.Equal(FTUEHandler.StateBuyCar, FTUEHandler.Load<int>("ftue_state", 0));
        Assert.NotNull(Active("Highlight"));
        Command("call generalPopup Popup Button1Press");
        Seconds(2f);
        // Starting cash of 25,000 is saved and counted into the top bar with thousands separators.
        Assert.Equal(25000, FTUEHandler.Load<int>("playerCashMoney", 0));
        Assert.Equal("25,000", Get<Text>("CashText").text);
        Assert.NotNull(Active("carDealerMessage"));
        Assert.Null(Active("Highlight"));
    }

    /// <summary>
    /// In the rows with managerFirst a manager popup shows first, and the highlight appears only
    /// after it is dismissed.
    /// </summary>
    [Theory]
    [InlineData(3, false, "carDealerMessage")]
    [InlineData(5, false, "garageNextButton")]
    [InlineData(6, true, "upgradeButton")]
    [InlineData(7, true, "powerUpsButton")]
    [InlineData(9, false, "garageNextButton")]
    public void EachTutorialStepShowsItsGarageHighlight(int state, bool managerFirst, string highlight)
    {
        Command("put ftue_state " + state);
        Command("scene Garage");
        Seconds(1.5f);
        if (managerFirst)
        {
            Assert.Null(Active(highlight));
            Command("call generalPopup Popup Button1Press");
        }
        Assert.NotNull(Active(highlight));
    }

    [Fact]
    public void TheCardInfoHookLeadsFromTheUpgradeToThePowerUpsAndTheStepsAreReported()
    {
        Command("put ftue_state 6");
        Command("scene Garage");
        Seconds(1f);
        Command("call generalPopup Popup Button1Press");
        // At step 6 the card-info hook doesn't lead on; after moving to step 7 it does, once its
        // popup is dismissed.
        Command("call FTUEHandler FTUEHandler GarageShowCardInfo");
        Assert.Null(Active("powerUpsButton"));
        Command("put ftue_state 7");
        Command("call FTUEHandler FTUEHandler GarageShowCardInfo");
        Seconds(1f);
        Command("call generalPopup Popup Button1Press");
        Assert.NotNull(Active("powerUpsButton"));
        // Each call reports the step it left as completed and the step it enters as started;
        // entering StateIntroduceDaily is reported as StateFTUEFinished started, and leaving step
        // 1 reports nothing.
        FTUEHandler.AnalyticsStateUpdate(1, FTUEHandler.StateBuyCar);
        FTUEHandler.AnalyticsStateUpdate(FTUEHandler.StateCardUpgraded, FTUEHandler.StateIntroduceDaily);
        Assert.Equal(new[] { "ftue:StateBuyCar:started", "ftue:StateCardUpgraded:completed", "ftue:StateFTUEFinished:started" },
            log.Where(m => m.StartsWith("[GameAnalytics] design")).Select(m => m.Substring(23)));
    }

    [Fact]
    public void TheTutorialEndsWithTheManagersLastWord()
    {
        // Dismissing the manager's popup at step 11 ends the tutorial and sets finishedBaseFTUE.
        Command("put ftue_state 11");
        Command("scene Garage");
        Seconds(1f);
        Command("call generalPopup Popup Button1Press");
        Assert.Equal(FTUEHandler.StateFTUEFinished, FTUEHandler.Load<int>("ftue_state", 0));
        Assert.True(FTUEHandler.Load<bool>("finishedBaseFTUE", false));
    }

    [Fact]
    public void ThreeStraightLossesBringTheSpecialOfferOnce()
    {
        Command("put ftue_state 999");
        Command("put finishedBaseFTUE true");
        // Three losses in a row open the special offer on load, and showedSpecialOffer is saved so
        // it isn't offered again.
        Command("put consecutiveRacesLost 3");
        Command("scene Garage");
        Frames(2);
        Assert.NotNull(Active("specialOfferPopup"));
        Assert.True(FTUEHandler.Load<bool>("showedSpecialOffer", false));
    }

    [Theory]
    [InlineData("later", 4, 4, false)]
    [InlineData("no", 15, 15, true)]
    [InlineData("yes", 5, 0, false)]
    public void TheRatePromptComesOnItsLevelsAndADeclineEndsIt(string answer, int level, int shownAt, bool dontShow)
    {
        // Restarts the host with the save folder and an automatic dialog answer: "later" at level
        // 4 records 4, "no" at 15 records 15 and sets dontShowRate, "yes" at 5 leaves
        // lastShownRatePopup at 0.
        HostApp.Start(new[] { "--save", saveFolder, "--dialog-button", answer });
        Command("put ftue_state 999");
        Command("put finishedBaseFTUE true");
        Command("put playerLevel " + level);
        Command("scene Garage");
        Frames(3);
        Assert.Equal(shownAt, FTUEHandler.Load<int>("lastShownRatePopup", 0));
        Assert.Equal(dontShow, FTUEHandler.Load<bool>("dontShowRate", false));
    }

    [Fact]
    public void TheGarageShowsTheEquippedCardsTheKeysBadgeAndOpensTheDrawer()
    {
        Command("put ftue_state 999");
        Command("put finishedBaseFTUE true");
        // Stops the rate prompt from covering the garage.
        Command("put dontShowRate true");
        Command("put playerCardSlot2 armor");
        Command("put bronzeKeys 30");
        Command("scene Garage");
        Frames(2);
        Assert.Equal("Armor", Get<CardObject>("Slot2").nameText.text);
        Assert.NotNull(Active("KeysBadge"));
        Assert.NotNull(Active("defaultImageObject"));
        // A 300-pixel drag to the right must move the drawer's x past its closed position.
        float closed = Get<RectTransform>("SideDrawer").anchoredPosition.x;
        Command("drag SideDrawer/dragArea 300 0");
        Seconds(1f);
        Assert.True(Get<RectTransform>("SideDrawer").anchoredPosition.x > closed);
    }

    [Fact]
    public void TheCheatsGiveMoneyAndUnlockATier()
    {
        Command("put ftue_state 999");
        Command("scene Garage");
        Frames(2);
        Command("call Cheats Cheats GiveMoney");
        Command("call Cheats Cheats UnlockTier 3");
        // From a save with no cash put, GiveMoney yields 10,000 cash and 500 gold, and UnlockTier
        // 3 saves tier 3.
        Assert.Equal(10000, FTUEHandler.Load<int>("playerCashMoney", 0));
        Assert.Equal(500, FTUEHandler.Load<int>("playerGoldMoney", 0));
        Assert.Equal(3, FTUEHandler.Load<int>("playerUnlockedTier", 0));
    }
}
