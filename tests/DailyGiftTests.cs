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
    static int Now()
    {
        return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

    static string[] Deck()
    {
        return Enumerable.Range(0, 10).Select(i => FTUEHandler.Load<string>("dailyGiftDeckCard" + i, null)).ToArray();
    }

    static void PutDeck(string card, int progress)
    {
        Command("put dailyGiftListCreated true");
        for (int i = 0; i < 10; i++)
            Command("put dailyGiftDeckCard" + i + " " + (i == progress ? card : "cash1"));
        Command("put dailyGiftProgress " + progress);
    }

    // Loads the deck, waits for the deal, and taps a card.
    static void Flip()
    {
        Command("put ftue_state 999");
        Command("scene DailyGiftDealer");
        Seconds(7f);
        Command("call DailyGiftCard(Clone) DailyGiftCard ClickBack");
    }

    [Fact]
    public void FirstVisitDealsTenCardsByRarityAndKeepsThemAcrossVisits()
    {
        Command("put ftue_state 999");
        Command("scene DailyGiftDealer");
        Seconds(1f);
        string[] deck = Deck();

        CardsDailyGift db = GameObject.Find("Data").GetComponent<CardsDailyGift>();
        Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 1, 2, 2, 2 }, deck.Select(c => db.GetRow(c)._Rarity));
        Assert.Equal("car", db.GetRow(deck[9])._Class);
        Assert.Equal("1/10", GameObject.Find("remainingCards").GetComponent<Text>().text);
        Assert.Equal(10, GameObject.Find("DailyGiftDealer").transform.Cast<Transform>().Count(t => t.name == "DailyGiftCard(Clone)"));

        Command("scene DailyGiftDealer");
        Seconds(1f);
        Assert.Equal(deck, Deck());
    }

    [Fact]
    public void AnUnflippedCarCardWhoseCarIsNowOwnedIsReplacedByAnotherCar()
    {
        PutDeck("carNissan370Z", 4);
        Command("put vehicleNissan370ZOwned true");
        Command("put ftue_state 999");
        Command("scene DailyGiftDealer");
        Frames(2);

        Assert.Equal("carMiniCooperS", Deck()[4]);
    }

    [Fact]
    public void FlippingACardRevealsTheNextOfTheDeckAndStagesItsReward()
    {
        Flip();

        Assert.Equal(1, FTUEHandler.Load("dailyGiftProgress", 0));
        Assert.Equal(30, FTUEHandler.Load("dailyGiftAwardBronzeKeys", 0));
        Assert.All(GameObject.Find("DailyGiftDealer").GetComponentsInChildren<DailyGiftCard>(), c => Assert.Null(c.backClick));
        Seconds(4f);
        Assert.Equal("Garage", SceneManager.GetActiveScene().name);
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
        PutDeck(card, 3);
        Command("put fuelNotificationID 7");
        Command("put playerCondition 20");
        int now = Now();
        Flip();

        int staged = FTUEHandler.Load(tag, 0);
        Assert.InRange(staged - (tag.EndsWith("Timestamp") ? now : 0), value, value + 30);
        Assert.Equal(card == "fuel", !ES2.Exists("defaultFile.txt?tag=fuelNotificationID"));
        Assert.Equal(card == "fuel" ? 100 : 20, FTUEHandler.Load("playerCondition", 0));
    }

    [Fact]
    public void ACarCardUnlocksItsCarAtTheDealer()
    {
        PutDeck("carMercedesAMGGT", 0);
        Flip();

        Assert.Equal("vehicleMercedesAMGGT", FTUEHandler.Load<string>("dailyUnlockCarID", null));
        Assert.True(FTUEHandler.Load("dailyUnlockCar", false));
    }

    [Fact]
    public void TheTenthFlipRetiresTheDeckAndBlocksClaimsForADayFromItsCreation()
    {
        PutDeck("gold1", 9);
        Command("put dailyGiftTimestamp 1000");
        Flip();

        Assert.False(ES2.Exists("defaultFile.txt?tag=dailyGiftListCreated"));
        Assert.False(ES2.Exists("defaultFile.txt?tag=dailyGiftgold1Opened"));
        Assert.Equal(87400, FTUEHandler.Load("dailyGiftDelay", 0));
    }
}
