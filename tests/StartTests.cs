/*
 * Tests what the host's start does with the save it finds: a fresh save, one past the tutorial,
 * and the opening cutscene that deals the starter cards. Restart starts the host again on the same
 * save folder, and Find returns the first component of a type on an active object.
 */
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : HostTest
{
    static string Scene { get { return SceneManager.GetActiveScene().name; } }

    void Restart() { HostApp.Start(new[] { "--save", saveFolder }); }

    static T Find<T>() where T : Component
    {
        // First throws if no active object has a T.
        return EngineLoop.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).First(c => c != null);
    }

    [Fact]
    public void AFreshSaveShowsATipResetsTheCurrenciesAndOpensTheFirstCutscene()
    {
        Seconds(1f);
        Assert.NotEqual("", Find<FTUEHandler>().splashScreenTipText.text);
        // The -1 default would show if the key were missing, so 0 proves the cash was written.
        Assert.Equal(0, FTUEHandler.Load<int>("playerCashMoney", -1));
        Assert.Equal(1, FTUEHandler.Load<int>("playerUnlockedTier", 0));
        Seconds(4f);
        Assert.Equal("cutscene_FTUE_Start", Scene);
    }

    [Theory]
    [InlineData(3, null)]
    [InlineData(4, "pistolJ22")]
    public void ASavePastTheTutorialOpensTheGarageAndWipesTheCardSlotsOfOldVersionsOnce(int version, string slotAfter)
    {
        Command("put ftue_state 999");
        Command("put currentDevVersion " + version);
        Command("put playerCardSlot0 pistolJ22");
        Restart();
        Seconds(9f);
        Assert.Equal("Garage", Scene);
        Assert.Equal(slotAfter, FTUEHandler.Load<string>("playerCardSlot0", null));
    }

    // A save that already holds nitrousSmall gets a second copy of it.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheOpeningCutsceneDealsTheStarterCardsAndSetsUpTheFirstRace(bool ownsNitrous)
    {
        if (ownsNitrous)
        {
            Command("put cardnitrousSmallOwned true");
            Command("put cardnitrousSmallCardCount 1");
        }
        Command("scene cutscene_FTUE_Start");
        Seconds(1f);
        Command("call CutscenePopup PopupCutscene Button1Press");
        Seconds(1f);
        Command("call CutscenePopup PopupCutscene Button1Press");
        Command("call Cutscene FTUECutScene OpenCase CaseButton");
        Seconds(8f);
        // Each pass takes the first matching card, so the card clicked in the first pass must stop
        // matching before the second pass can reach the other one.
        for (int flip = 0; flip < 2; flip++)
        {
            CardObject card = EngineLoop.AllObjects().Select(g => g.GetComponent<CardObject>())
                .First(c => c != null && c.gameObject.activeInHierarchy && c.backClick != null && Mathf.Abs(c.transform.localEulerAngles.y) < 1f && c.level == 0);
            card.ClickBack();
            Seconds(3f);
        }
        Assert.Equal(ownsNitrous ? 2 : 1, FTUEHandler.Load("cardnitrousSmallCardCount", 0));
        Assert.Equal("pistolJ22", FTUEHandler.Load<string>("playerCardSlot0", null));
        Assert.Equal("nitrousSmall", FTUEHandler.Load<string>("playerCardSlot1", null));
        Seconds(3f);
        Command("call CutscenePopup PopupCutscene Button1Press");
        Seconds(1f);
        Assert.Equal("LoadingScreen", Scene);
        FsmVariables v = PlayMakerGlobals.Instance.Variables;
        Assert.Equal("EVA", v.GetFsmString("RaceOpponentName").Value);
        // The tutorial's player vehicle is saved as the selected car and given an engine tier of
        // 5.
        Assert.Equal(v.GetFsmString("PlayerVehicleName").Value, FTUEHandler.Load<string>("playerSelectedCarName", null));
        Assert.Equal(5, FTUEHandler.Load<int>(v.GetFsmString("PlayerVehicleName").Value + "EngineTierOwned", 0));
    }
}
