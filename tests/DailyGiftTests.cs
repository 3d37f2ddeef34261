/*
 * Drives the daily gift flow end to end through the host's text commands. Save tags are written
 * with put, a scene is loaded, and the host is advanced by frames or seconds. Results are then
 * read back from the save through FTUEHandler.Load and from live scene objects. The helpers build
 * the two entry points: the Garage button, and the dealer scene with an optional preset deck. Each
 * test checks button state, countdown text, popups, staged rewards, or how the deck is dealt, kept
 * and retired. Deadlines are Unix seconds, so each one is written relative to Now().
 */
using System;
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Issue I: the daily gift button in the Garage and the daily deck scene.
public class DailyGiftTests : HostTest
{
    /// <summary>
    /// Returns the current UTC time as whole Unix seconds, the unit the gift deadlines are saved
    /// and compared in; the cast drops the fraction.
    /// </summary>
    static int Now()
    {
        return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// Reads the ten deck slots dailyGiftDeckCard0 to dailyGiftDeckCard9 in slot order; a missing
    /// slot reads as null, so comparing two reads shows whether the deck was kept.
    /// </summary>
    static string[] Deck()
    {
        return Enumerable.Range(0, 10).Select(i => FTUEHandler.Load<string>("dailyGiftDeckCard" + i, null)).ToArray();
    }

    /// <summary>
    /// Writes a ready deck: every slot holds cash1 except slot progress, which holds card, and
    /// progress marks that slot as the next one revealed. For example, PutDeck("gold1", 9) fills
    /// slots 0 to 8 with cash1 and makes gold1 the tenth flip.
    /// </summary>
    static void PutDeck(string card, int progress)
    {
        // The deck counts as existing only while this flag is set; the tenth flip deletes it
        // again.
        Command("put dailyGiftListCreated true");
        for (int i = 0; i < 10; i++)
            Command("put dailyGiftDeckCard" + i + " " + (i == progress ? card : "cash1"));
        Command("put dailyGiftProgress " + progress);
    }

    // Loads the deck, waits for the deal (or some of it), and taps a card that is dealt.
    static void Flip(float wait = 7f)
    {
        // The tests expect the gift to be offered under ftue_state 999; with 3 the button theory
        // expects no gift at all.
        Command("put ftue_state 999");
        Command("scene DailyGiftDealer");
        // The default seven seconds lets the whole deal finish; a shorter wait taps while later
        // cards are still arriving.
        Seconds(wait);
        // Only a card whose backClick is set can be tapped, so the first such card is taken; First
        // throws if none has been dealt yet.
        GameObject.Find("DailyGiftDealer").GetComponentsInChildren<DailyGiftCard>().First(c => c.backClick != null).ClickBack();
    }

    /// <summary>
    /// Writes the extra tags before loading the Garage, then waits two frames so the gift object
    /// has set its buttons. The search includes inactive objects, so a hidden gift is still
    /// returned.
    /// </summary>
    static DailyGiftObject Garage(params string[] puts)
    {
        Command("put ftue_state 999");
        Command("put finishedBaseFTUE true");
        foreach (string p in puts)
            Command("put " + p);
        Command("scene Garage");
        Frames(2);
        return GameObject.Find("GarageCanvas").GetComponentInChildren<DailyGiftObject>(true);
    }

    [Fact]
    public void GarageButtonFollowsTheFreeDeadlineEverySecond()
    {
        // 2700 seconds ahead shows as 45 MIN, and with the free deadline still ahead only the gold
        // purchase button is offered.
        DailyGiftObject gift = Garage("nextFreeGift " + (Now() + 2700));
        Assert.True(gift.goldPurchaseButton.activeSelf && !gift.freeClaimButton.activeSelf);
        Assert.Equal("45 MIN", gift.remainingTimeText.text);

        // The deadline is moved into the past without reloading the scene, so the one-second wait
        // checks that the button rereads the deadline on its own.
        Command("put nextFreeGift " + (Now() - 10));
        Seconds(1f);
        Assert.True(gift.freeClaimButton.activeSelf && !gift.goldPurchaseButton.activeSelf);
        Assert.False(gift.remainingTimeText.transform.parent.gameObject.activeSelf);
    }

    // The deck delay outranks the free deadline; the countdown shows the later of the two.
    [Theory]
    [InlineData(3, 0, 0, null, null)]
    [InlineData(999, 5400, 1800, "disabledButton", "2 H")]
    [InlineData(999, 0, 1800, "goldPurchaseButton", "30 MIN")]
    [InlineData(999, 0, -1, "freeClaimButton", null)]
    public void ButtonStateByTutorialStepDeckDelayAndFreeDeadline(int ftue, int delay, int free, string shown, string countdown)
    {
        // Offsets are added to Now(). With delay 5400 and free 1800, the deck delay is the later
        // deadline, so the disabled button shows with 2 H. With delay 0, the free deadline alone
        // decides: gold purchase at 30 MIN, or the free claim with no countdown once it has passed
        // at -1.
        DailyGiftObject gift = Garage("dailyGiftDelay " + (Now() + delay), "nextFreeGift " + (Now() + free), "ftue_state " + ftue);

        // A null shown means the gift must be missing or inactive; the null guard lets that case
        // pass when no object is found.
        Assert.Equal(shown != null, gift != null && gift.gameObject.activeSelf);
        if (shown == null)
            return;
        // Exactly one of the three buttons may be active, matched by its GameObject name against
        // shown.
        foreach (GameObject button in new[] { gift.disabledButton, gift.goldPurchaseButton, gift.freeClaimButton })
            Assert.Equal(button.name == shown, button.activeSelf);
        // The countdown is hidden through its parent, so visibility is checked there and not on
        // the text itself.
        Assert.Equal(countdown != null, gift.remainingTimeText.transform.parent.gameObject.activeSelf);
        if (countdown != null)
            Assert.Equal(countdown, gift.remainingTimeText.text);
    }

    [Fact]
    public void TheFreeGiftPopupShowsOncePerDeadline()
    {
        // A deadline already past opens the available popup on the first visit; the second visit
        // without a new deadline must not open it again.
        Garage("nextFreeGift " + (Now() - 60));
        Assert.True(PopupHandler.singleton.dailyCardAvailablePopup.gameObject.activeSelf);

        Garage();
        Assert.False(PopupHandler.singleton.dailyCardAvailablePopup.gameObject.activeSelf);
    }

    [Fact]
    public void ClaimingForFreeSetsTheNextFreeTimeAndOpensTheDeck()
    {
        Garage();
        // now is taken before the claim, so the new deadline minus now must lie between one day
        // (86400) and one day plus 30 seconds of slack.
        int now = Now();
        Command("call DailyGiftObject DailyGiftObject GetForFree");

        Assert.InRange(FTUEHandler.Load("nextFreeGift", 0) - now, 86400, 86430);
        // The switch to the dealer scene happens after a delay, hence the one-second wait.
        Seconds(1f);
        Assert.Equal("DailyGiftDealer", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BuyingWithGoldAsksTakesTheGoldAndOpensTheDeckOrSendsToTheStore()
    {
        Garage("nextFreeGift " + (Now() + 3600), "playerGoldMoney 5");
        Seconds(1.5f);
        // Five gold against a price of 20 is short, so the short-of-funds popup opens, set to go
        // on to the store.
        Command("call DailyGiftObject DailyGiftObject Purchase 20");
        Assert.True(PopupHandler.singleton.shortOfFundsPopup.gameObject.activeSelf);
        Assert.True(PopupHandler.singleton.shortOfFundsPopup.automaticallyGoToStoreScene);

        // With 30 gold the purchase first shows the price in a confirmation popup; only its first
        // button spends, leaving 30 - 20 = 10 in both the save and the top bar.
        Command("put playerGoldMoney 30");
        Command("call DailyGiftObject DailyGiftObject Purchase 20");
        Assert.Equal("20", PopupHandler.singleton.dailyPurchasePopup.cashPriceText.text);
        Command("call dailyPurchasePopup PopupDailyPurchase Button1Press");
        Seconds(0.6f);
        Assert.Equal(10, FTUEHandler.Load("playerGoldMoney", 0));
        Assert.Equal("10", GameObject.Find("GarageCanvas/TopBar/Money/GoldText").GetComponent<Text>().text);
        Seconds(1f);
        Assert.Equal("DailyGiftDealer", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StagedRewardsCountIntoTheSaveAndTheTopBar()
    {
        // Award tags hold rewards staged at the dealer. The Garage visit adds them to the player's
        // totals and clears them, so cash becomes 1000 + 7500 = 8500 and both award tags read back
        // as 0.
        Garage("playerCashMoney 1000", "dailyGiftAwardCash 7500", "dailyGiftAwardGold 15", "dailyGiftAwardSilverKeys 5", "dailyGiftAwardGoldKeys 2");
        Seconds(1.5f);

        Assert.Equal(new[] { 8500, 15, 5, 2, 0, 0 }, new[] { "playerCashMoney", "playerGoldMoney", "silverKeys", "goldKeys", "dailyGiftAwardCash", "dailyGiftAwardGold" }.Select(t => FTUEHandler.Load(t, -1)));
        // Cash is shown with thousands separators; Keys (1) stays at 0 while the staged silver and
        // gold keys appear in Keys (2) and Keys (3).
        Assert.Equal(new[] { "8,500", "15", "0", "5", "2" }, new[] { "Money/CashText", "Money/GoldText", "Key Center/Keys/Keys (1)/Text", "Key Center/Keys/Keys (2)/Text", "Key Center/Keys/Keys (3)/Text" }.Select(p => GameObject.Find("GarageCanvas/TopBar/" + p).GetComponent<Text>().text));
        // The cash gain also sends SHOWCASHFLARE to the Garage state machine.
        Assert.Contains("SHOWCASHFLARE", GameObject.Find("GarageFSM").GetComponent<PlayMakerFSM>().receivedEvents);
    }

    [Fact]
    public void FirstVisitDealsTenCardsByRarityAndKeepsThemAcrossVisits()
    {
        Command("put ftue_state 999");
        Command("scene DailyGiftDealer");
        Seconds(1f);
        string[] deck = Deck();

        CardsDailyGift db = GameObject.Find("Data").GetComponent<CardsDailyGift>();
        // With no saved deck, the first visit deals ten cards with rarities three 0s, four 1s and
        // three 2s in slot order, and the last slot holds a car card. Before any flip, the counter
        // reads 1/10.
        Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 1, 2, 2, 2 }, deck.Select(c => db.GetRow(c)._Rarity));
        Assert.Equal("car", db.GetRow(deck[9])._Class);
        Assert.Equal("1/10", GameObject.Find("remainingCards").GetComponent<Text>().text);
        Assert.Equal(10, GameObject.Find("DailyGiftDealer").transform.Cast<Transform>().Count(t => t.name == "DailyGiftCard(Clone)"));

        // Reloading the scene must reuse the saved deck instead of dealing a new one.
        Command("scene DailyGiftDealer");
        Seconds(1f);
        Assert.Equal(deck, Deck());
    }

    [Fact]
    public void AnUnflippedCarCardWhoseCarIsNowOwnedIsReplacedByAnotherCar()
    {
        // Slot 4 is the unflipped card at the current progress; once its car is owned, loading the
        // dealer puts a different car card in that slot.
        PutDeck("carNissan370Z", 4);
        Command("put vehicleNissan370ZOwned true");
        Command("put ftue_state 999");
        Command("scene DailyGiftDealer");
        Frames(2);

        Assert.Equal("carMiniCooperS", Deck()[4]);
    }

    // A card tapped while the later cards are still being dealt is the only one flipped.
    [Theory]
    [InlineData(7f)]
    [InlineData(4f)]
    public void FlippingACardRevealsTheNextOfTheDeckAndStagesItsReward(float wait)
    {
        Flip(wait);

        // One flip moves progress from 0 to 1 and stages the first card's 30 bronze keys in an
        // award tag, not in the key total.
        Assert.Equal(1, FTUEHandler.Load("dailyGiftProgress", 0));
        Assert.Equal(30, FTUEHandler.Load("dailyGiftAwardBronzeKeys", 0));
        Seconds(2.5f);
        // After the reveal no card accepts taps. The dealer then returns to the Garage, which
        // moves the staged keys into bronzeKeys and resets the award tag to 0.
        Assert.All(GameObject.Find("DailyGiftDealer").GetComponentsInChildren<DailyGiftCard>(), c => Assert.Null(c.backClick));
        Seconds(1.5f);
        Assert.Equal("Garage", SceneManager.GetActiveScene().name);
        Seconds(1f);
        Assert.Equal(30, FTUEHandler.Load("bronzeKeys", 0));
        Assert.Equal(0, FTUEHandler.Load("dailyGiftAwardBronzeKeys", -1));
    }

    [Theory]
    [InlineData("keysSilver1", "dailyGiftAwardSilverKeys", 10)]
    [InlineData("gold2", "dailyGiftAwardGold", 15)]
    [InlineData("cashGold", "dailyGiftAwardCash", 3750)]
    [InlineData("raceReward", "raceRewardEndTimestamp", 86400)]
    [InlineData("superNitrous", "superNitrousEndTimestamp", 86400)]
    [InlineData("fuel", "unlimitedFuelEndTimestamp", 28800)]
    public void EachCardStagesItsReward(string card, string tag, int value)
    {
        // Slot 3 holds the card under test. The fuel card deletes fuelNotificationID and sets
        // condition to 100, while every other card leaves the preset values of 7 and 20 untouched.
        PutDeck(card, 3);
        Command("put fuelNotificationID 7");
        Command("put playerCondition 20");
        int now = Now();
        Flip();

        int staged = FTUEHandler.Load(tag, 0);
        // Timed cards save an end timestamp, so now is subtracted first: raceReward must land
        // between now + 86400 and now + 86430. Amount cards save the amount itself, with the same
        // 30 of slack.
        Assert.InRange(staged - (tag.EndsWith("Timestamp") ? now : 0), value, value + 30);
        Assert.Equal(card == "fuel", !ES2.Exists("defaultFile.txt?tag=fuelNotificationID"));
        Assert.Equal(card == "fuel" ? 100 : 20, FTUEHandler.Load("playerCondition", 0));
    }

    [Fact]
    public void ACarCardUnlocksItsCarAtTheDealer()
    {
        // A car card saves the vehicle tag to unlock, made by replacing the card's car prefix with
        // vehicle, and sets the dailyUnlockCar flag.
        PutDeck("carMercedesAMGGT", 0);
        Flip();

        Assert.Equal("vehicleMercedesAMGGT", FTUEHandler.Load<string>("dailyUnlockCarID", null));
        Assert.True(FTUEHandler.Load("dailyUnlockCar", false));
    }

    [Fact]
    public void TheTenthFlipRetiresTheDeckAndBlocksClaimsForADayFromItsCreation()
    {
        // Progress 9 makes this the tenth flip. It deletes the list flag and the card's opened
        // tag, and sets the delay to creation time plus a day, 1000 + 86400 = 87400, rather than
        // now plus a day.
        PutDeck("gold1", 9);
        Command("put dailyGiftTimestamp 1000");
        Flip();

        Assert.False(ES2.Exists("defaultFile.txt?tag=dailyGiftListCreated"));
        Assert.False(ES2.Exists("defaultFile.txt?tag=dailyGiftgold1Opened"));
        Assert.Equal(87400, FTUEHandler.Load("dailyGiftDelay", 0));
    }
}
