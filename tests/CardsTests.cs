/*
 * Sets up owned cards, slots, keys and cash as saved values, loads the Cards, GetCards or Garage
 * scene, and calls the card handler, dealer and tutorial methods by name. Results are checked
 * through saved values read back with Saved, the events the scenes' state machines receive, and
 * the popups shown. Cards are saved under "card" plus the id plus Owned, Level and CardCount, and
 * slots under playerCardSlot0 to 2. Dealt cards go through Turn, which also closes the new-card
 * popup, so dealing and owning proceed as they would for a player. Tutorial cases start at a given
 * ftue_state and check that it advances.
 */
using System.Collections.Generic;
using System.Linq;
using Google2u;
using UnityEngine;
using Xunit;

// Issue H: the card collection, card packs, the garage strip and their tutorial steps.
public class CardsTests : HostTest
{
    static Cards Db { get { return GameObject.Find("Data").GetComponent<Cards>(); } }
    static CardHandler Handler { get { return GameObject.Find("Cards").GetComponent<CardHandler>(); } }
    static PopupHandler Popups { get { return PopupHandler.singleton; } }
    static FTUEHandler Ftue { get { return FTUEHandler.singleton; } }

    /// <summary>
    /// Own("pistolJ22", 2, 3) saves cardpistolJ22Owned true, cardpistolJ22Level 2 and
    /// cardpistolJ22CardCount 3.
    /// </summary>
    static void Own(string id, int level, int copies)
    {
        Command("put card" + id + "Owned true");
        Command("put card" + id + "Level " + level);
        Command("put card" + id + "CardCount " + copies);
    }

    static void Load(string scene, int ftueState = 999)
    {
        Command("put ftue_state " + ftueState);
        Command("scene " + scene);
        Frames(3);
    }

    /// <summary>
    /// The reply reads "tag = value", so dropping the tag and three more characters leaves the
    /// value: "bronzeKeys = 0" gives "0".
    /// </summary>
    static string Saved(string tag) { return Command("save " + tag).Substring(tag.Length + 3); }

    static IReadOnlyList<string> Events(string name) { return GameObject.Find(name).GetComponent<PlayMakerFSM>().receivedEvents; }

    /// <summary>
    /// First throws if the id is not in the collection.
    /// </summary>
    static CardObject InSlider(string id) { return GameObject.Find("Container").GetComponentsInChildren<CardObject>().First(c => c.identifier == id); }

    static CardObject[] Dealt() { return GameObject.Find("CardDealer").GetComponentsInChildren<CardObject>(); }

    // A tap on a dealt card's back; a new card's information popup is closed as the player would.
    static void Turn(CardObject card)
    {
        card.ClickBack();
        // Two and a half seconds cover the turn before the popup is looked for.
        Seconds(2.5f);
        if (Popups.cardInformationPopup.gameObject.activeSelf)
        {
            Assert.Equal(card.cardRow._Name, Popups.cardInformationPopup.titleText.text);
            Assert.False(string.IsNullOrEmpty(Popups.cardInformationPopup.cardTypeText.text));
            Command("call cardInformationPopup PopupCardInformation Button1Press");
            // The dealer's new-card effect is removed as well, as after the player closes the
            // popup.
            Command("call CardDealer CardDealer RemoveNewCardEffect");
        }
    }

    [Fact]
    public void CollectionShowsEveryCardByTierAndRarityLockedOrNotFound()
    {
        Own("pistolJ22", 2, 3);
        Load("Cards");

        CardObject[] cards = GameObject.Find("Container").GetComponentsInChildren<CardObject>();
        // Tier times 10 plus rarity gives one sort key, so tier 2 with rarity 1 becomes 21; this
        // holds while rarity stays below 10.
        int[] order = cards.Select(c => c.cardRow._Tier * 10 + c.cardRow._Rarity).ToArray();
        Assert.Equal(Db.rowNames.Length, cards.Length);
        Assert.Equal(order.OrderBy(o => o), order);
        CardObject pistol = InSlider("pistolJ22");
        // Level 2 with 3 copies shows "3/4", 4 being the number of copies level 2 asks for to
        // upgrade.
        Assert.Equal(new[] { "Pistol J22", "2", "3/4" }, new[] { pistol.nameText.text, pistol.cardLevel.text, pistol.progressText.text });
        Assert.Equal("NOT FOUND YET", InSlider("burnout").nameText.text);
        // An unowned card of a locked tier shows its tier instead of "NOT FOUND YET".
        Assert.Equal("TIER 2 CARD", InSlider("armor").nameText.text);

        Handler.SelectCard(InSlider("armor"));
        Assert.True(Popups.lockedPopup.gameObject.activeSelf);
        Assert.Equal("Win the Tier 1 tournament to unlock this card.", Popups.lockedPopup.contentText.text);
    }

    [Fact]
    public void EquipPutsActiveCardsInSlotsZeroOrOneAndThePassiveInTwo()
    {
        Own("pistolJ22", 1, 0);
        Own("burnout", 1, 0);
        Load("Cards");

        Handler.SelectCard(InSlider("pistolJ22"));
        // Slot 2 is passive, so it refuses the pistol and slot 0 takes it; the passive burnout is
        // refused by slot 1 and taken by slot 2; after Deselect, SelectSlot 1 places nothing.
        Command("call Cards CardHandler SelectSlot 2");
        Command("call Cards CardHandler SelectSlot 0");
        Handler.SelectCard(InSlider("burnout"));
        Command("call Cards CardHandler SelectSlot 1");
        Command("call Cards CardHandler SelectSlot 2");
        Handler.SelectCard(InSlider("pistolJ22"));
        Command("call Cards CardHandler Deselect");
        Command("call Cards CardHandler SelectSlot 1");

        Assert.Equal(new[] { "pistolJ22", "(none)", "burnout" }, Enumerable.Range(0, 3).Select(i => Saved("playerCardSlot" + i)));
    }

    [Theory]
    [InlineData("nitrousSmall", "nitrousSmall")]
    [InlineData(null, "(none)")]
    public void MovingAnEquippedCardSwapsWithTheTargetOrEmptiesItsSlot(string inSlot1, string slot0After)
    {
        Own("pistolJ22", 1, 0);
        Own("nitrousSmall", 1, 0);
        Command("put playerCardSlot0 pistolJ22");
        if (inSlot1 != null)
            Command("put playerCardSlot1 " + inSlot1);
        Load("Cards");

        // With nitrousSmall in slot 1 the two cards swap; with slot 1 empty, slot 0 ends up empty.
        Handler.SelectCard(InSlider("pistolJ22"));
        Command("call Cards CardHandler SelectSlot 1");

        Assert.Equal(new[] { slot0After, "pistolJ22" }, new[] { Saved("playerCardSlot0"), Saved("playerCardSlot1") });
    }

    [Theory]
    [InlineData("UpgradeCard 0")]
    [InlineData("UpgradeSmallCard")]
    [InlineData("UpradeCurrentCard")]
    public void UpgradeConfirmedInItsPopupSpendsTheCopiesAndTheCash(string call)
    {
        Own("pistolJ22", 2, 5);
        Command("put playerCardSlot0 pistolJ22");
        Command("put playerCashMoney 1500");
        Load("Cards");
        // The same popup is reached three ways: by slot index, from the selected small card, or
        // from the card info view.
        if (call == "UpgradeSmallCard")
            Handler.SelectCard(InSlider("pistolJ22"));
        if (call == "UpradeCurrentCard")
            Handler.ShowThisCardInfo(InSlider("pistolJ22"));

        Command("call Cards CardHandler " + call);
        Assert.Equal("UPGRADEPOPUP", Events("Cards").Last());
        // Level 2 asks for 4 copies at 250 each, so 1,000 cash.
        Assert.Equal("1,000", Popups.cardUpgradePopup.cashPriceText.text);
        Command("call cardUpgradePopup PopupCardUpgrade Button1Press");
        Command("call Cards CardHandler SaveUpgrade");
        Seconds(1f);

        // 5 copies less 4 leaves 1, and 1500 less 1000 leaves 500.
        Assert.Equal(new[] { "3", "1", "500" }, new[] { Saved("cardpistolJ22Level"), Saved("cardpistolJ22CardCount"), Saved("playerCashMoney") });
        Assert.Equal("3", InSlider("pistolJ22").cardLevel.text);
    }

    [Theory]
    [InlineData(999, 2, 4, 1000, 3, 0)]
    [InlineData(999, 5, 8, 2000, 6, 0)]
    [InlineData(9, 2, 4, 0, 3, 0)]
    [InlineData(999, 2, 4, 999, 2, 999)]
    [InlineData(999, 2, 3, 1000, 2, 1000)]
    public void UpgradeAsksCardRequirementCopiesAndPriceTimesThemInCash(int ftueState, int level, int copies, int cash, int levelAfter, int cashAfter)
    {
        // Level 5 asks for 8 copies and 2000. At ftue_state 9 the upgrade is free. With 999 cash,
        // one short, the level stays and the short-of-funds popup shows. With 3 copies, one short
        // of 4, nothing opens.
        Own("pistolJ22", level, copies);
        Command("put playerCardSlot0 pistolJ22");
        Command("put playerCashMoney " + cash);
        Load("Cards", ftueState);

        Command("call Cards CardHandler UpgradeCard 0");
        // SaveUpgrade runs only when the upgrade popup has opened.
        if (Popups.cardUpgradePopup.gameObject.activeSelf)
            Command("call Cards CardHandler SaveUpgrade");

        Assert.Equal(new[] { levelAfter.ToString(), cashAfter.ToString() }, new[] { Saved("cardpistolJ22Level"), Saved("playerCashMoney") });
        Assert.Equal(levelAfter == level && copies >= 4, Popups.shortOfFundsPopup.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("pistolJ22", "WEAPON", "6 SHOTS", "SHOT POWER:")]
    [InlineData("nitrousSmall", "BOOSTER", "2s", "BOOST AMOUNT:")]
    [InlineData("headStart", "WILDCARD", "", "HEAD START:")]
    public void CardInformationShowsTheStatsOfEachCardType(string id, string type, string duration, string modifier)
    {
        Own(id, 1, 0);
        Command("put playerCardSlot0 " + id);
        Load("Cards");

        Command("call Cards CardHandler ShowCardInfo 0");

        PopupCardInformation popup = Popups.cardInformationPopup;
        Assert.Equal("INFOPOPUP", Events("Cards").Last());
        // A null duration, as for the wildcard, reads as empty.
        Assert.Equal(new[] { type, duration, modifier }, new[] { popup.cardTypeText.text, popup.durationText.text ?? "", popup.modifierTypeText.text });
        // The shown value must match a fresh CardStatInformation for the same card at level 1.
        Assert.Equal(new CardHandler.CardStatInformation(id, 1).modifierValueString, popup.modifierValueText.text);
    }

    [Fact]
    public void PackBoughtWithKeysDealsCardsThatTurnUntilDealingFinished()
    {
        Command("put bronzeKeys 30");
        Load("GetCards");
        // A price of 30 against 30 bronze keys spends them all, leaving 0.
        Command("action ShowPurchaseCardsPopup price=30 type=0 amount=3");
        Assert.Equal("Open a pack of 3 cards?", Popups.cardPurchasePopup.contentText.text);
        Command("call cardPurchasePopup PopupCardPurchase Button1Press");
        Assert.Equal("0", Saved("bronzeKeys"));

        // The first number is the pack size and the last names the object whose events are read; 0
        // and 0 force no rares or epics.
        Command("call CardDealer CardDealer DealCards 3 0 0 CardDealer");
        Seconds(3f);
        CardObject[] dealt = Dealt();
        // At the default unlocked tier, every dealt card is tier 1.
        Assert.All(dealt, c => Assert.Equal(1, c.cardRow._Tier));
        foreach (CardObject card in dealt.Take(3))
            Turn(card);
        Seconds(2f);

        Assert.Equal("DEALINGFINISHED", Events("CardDealer").Last());
        Assert.All(dealt.Take(3), c => Assert.Equal("True", Saved("card" + c.identifier + "Owned")));

        Command("call CardDealer CardDealer DealCards 11 0 0 CardDealer");
        Seconds(3f);
        foreach (CardObject card in Dealt())
            Turn(card);
        Seconds(3f);
        // The last card is turned once more after the pause, and there must be two DEALINGFINISHED
        // in all, one per pack.
        Turn(Dealt().Last());
        Seconds(2f);
        Assert.Equal(2, Events("CardDealer").Count(e => e == "DEALINGFINISHED"));
    }

    [Fact]
    public void ForcedRaresAndEpicsReplaceTheCommonsOfThePack()
    {
        Command("put playerUnlockedTier 4");
        Load("GetCards");

        // Ten cards with six forced rares and four forced epics leave no room for rarity 0.
        Command("call CardDealer CardDealer DealCards 10 6 4 CardDealer");
        Seconds(3f);

        int[] rarities = Dealt().Select(c => c.cardRow._Rarity).ToArray();
        Assert.Equal(10, rarities.Length);
        Assert.DoesNotContain(0, rarities);
        Assert.True(rarities.Count(r => r == 1) >= 6 && rarities.Count(r => r == 2) >= 4);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TurningAnOwnedCardAddsACopyOrAtItsTopLevelPaysItsPrice(bool atTop)
    {
        // Every tier-1 card is owned with one copy, at level 1 or at its _MaxLevel, so any dealt
        // card is a duplicate.
        foreach (string id in Db.rowNames.Where(id => Db.GetRow(id)._Tier == 1))
            Own(id, atTop ? Db.GetRow(id)._MaxLevel : 1, 1);
        Load("GetCards");
        Command("call CardDealer CardDealer DealCards 1 0 0 CardDealer");
        Seconds(3f);

        CardObject card = Dealt()[0];
        CardsRow row = card.cardRow;
        Turn(card);
        Seconds(3f);

        // Below the top level, the copy raises the count to 2; at the top level the count stays 1
        // and playerCashMoney ends equal to the card's _Price.
        Assert.Equal(atTop ? "1" : "2", Saved("card" + card.identifier + "CardCount"));
        Assert.Equal(atTop ? row._Price.ToString() : "0", Saved("playerCashMoney"));
    }

    [Fact]
    public void TutorialPackHoldsTheScriptedCardsAndOwningEveryCardUnlocksCardCollector()
    {
        foreach (string id in Db.rowNames.Except(new[] { "burnout", "nitrousSmall" }))
            Own(id, 1, 1);
        Load("GetCards", 7);

        Command("call CardDealer CardDealer DealCards 3 0 0 CardDealer");
        // Dealing at ftue_state 7 moves it to 8 at once, before any card is turned.
        Assert.Equal("8", Saved("ftue_state"));
        Seconds(3f);
        CardObject[] dealt = Dealt();
        Turn(dealt[0]);
        // After the first turn burnout is still unowned, so CardCollector is 0; it reaches 100
        // once burnout is turned.
        Assert.Equal(0f, GameCenterManager.GetAchievementProgress("CardCollector"));
        Turn(dealt[1]);
        Turn(dealt[2]);

        Assert.Equal(new[] { "nitrousSmall", "nitrousSmall", "burnout" }, dealt.Take(3).Select(c => c.identifier));
        // Both dealt nitrousSmall copies count, giving 2.
        Assert.Equal("2", Saved("cardnitrousSmallCardCount"));
        Assert.Equal(100f, GameCenterManager.GetAchievementProgress("CardCollector"));
    }

    [Fact]
    public void GarageStripShowsTheEquippedCardsAndTheKeysBadge()
    {
        Own("pistolJ22", 3, 6);
        Command("put playerCardSlot0 pistolJ22");
        Command("put bronzeKeys 30");
        Own("rewardMultiplier", 8, 0);
        Command("put playerCardSlot1 rewardMultiplier");
        Load("Garage");
        CardObject[] strip = GameObject.Find("CardStrip").GetComponent<CardTopHandler>().cards;
        // Level 3 asks for 6 copies, and the 6 owned show "6/6".
        Assert.Equal("6/6", strip[0].progressText.text);
        Assert.NotNull(GameObject.Find("KeysBadge"));

        Command("put playerCardSlot1 nitrousSmall");
        Command("call CardStrip CardTopHandler UpdateCards");

        // Child 1 is active for the two filled slots and off for the empty slot 2.
        Assert.Equal(new[] { true, true, false }, strip.Select(c => c.transform.GetChild(1).gameObject.activeSelf));
        Assert.Equal("Small Nitrous", strip[1].nameText.text);
        // nitrousSmall has no saved level or copies, so its progress shows and the max-level mark
        // stays hidden.
        Assert.True(strip[1].progressText.gameObject.activeSelf && !strip[1].maxLevelObject.activeSelf);
    }

    [Fact]
    public void CardsTutorialWalksTheFirstCardIntoThePassiveSlot()
    {
        Own("burnout", 1, 0);
        Load("Cards", 8);
        // At ftue_state 8 the only card under the tutorial handler is burnout.
        CardObject burnout = Ftue.GetComponentsInChildren<CardObject>().Single();
        Assert.Equal("burnout", burnout.identifier);

        Handler.SelectCard(burnout);
        Seconds(1f);
        // The tutorial lifts Slot2 under its own transform; placing the card returns the slot to
        // Slots and moves ftue_state to 12.
        Assert.Equal(Ftue.transform, GameObject.Find("Slot2").transform.parent);
        Command("call Cards CardHandler SelectSlot 2");
        Seconds(1f);

        Assert.Equal("burnout", Saved("playerCardSlot2"));
        Assert.Equal("12", Saved("ftue_state"));
        Assert.Equal("Slots", GameObject.Find("Slot2").transform.parent.name);
    }

    // The other slot holds a card with no saved level or copies, which is not ready.
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void CardsTutorialLeadsToTheUpgradeOfAReadySlotCard(int slot)
    {
        Own("nitrousSmall", 1, 2);
        Command("put playerCardSlot" + slot + " nitrousSmall");
        Command("put cardpistolJ22Owned true");
        Command("put playerCardSlot" + (1 - slot) + " pistolJ22");
        Command("put playerCashMoney 500");
        Load("Cards", 16);
        // The slot holding the ready card is lifted under the tutorial handler.
        Assert.Equal(Ftue.transform, GameObject.Find("Slot" + slot).transform.parent);

        GameObject.Find("Field" + slot).GetComponentInChildren<CardObject>().ClickFront();
        Seconds(0.5f);
        // At this point the tutorial handler's last child is the Upgrade button.
        Transform upgrade = Ftue.transform.GetChild(Ftue.transform.childCount - 1);
        Assert.Equal("Upgrade", upgrade.name);
        Command("call Cards CardHandler UpgradeCard " + slot);
        Command("call Cards CardHandler SaveUpgrade");

        // Level 1 with 2 copies costs 500, leaving 0 cash at level 2; the button goes back under
        // its Selection parent and the back button shows.
        Assert.Equal(new[] { "2", "0" }, new[] { Saved("cardnitrousSmallLevel"), Saved("playerCashMoney") });
        Assert.Equal("Selection" + slot, upgrade.parent.name);
        Assert.True(Ftue.cardsBackButton.gameObject.activeSelf);
    }

    [Fact]
    public void GetCardsTutorialShowsThePurchaseButtonThenTheBackButton()
    {
        // The first popup is dismissed before the purchase button is checked.
        Load("GetCards", 7);
        Seconds(1f);
        Command("call generalPopup Popup Button1Press");
        Assert.True(Ftue.keyContainerOnePurchaseButton.gameObject.activeSelf);

        Command("call FTUEHandler FTUEHandler GetCardsPurchase");
        Seconds(0.5f);
        Assert.False(Ftue.keyContainerOnePurchaseButton.gameObject.activeSelf);
        Assert.False(Ftue.dimBackground.gameObject.activeSelf);
        Command("call CardDealer CardDealer DealCards 3 0 0 CardDealer");
        // After the pack is dealt, closing shows the back button.
        Command("call FTUEHandler FTUEHandler GetCardsClose");

        Assert.True(Ftue.getCardsBackButton.gameObject.activeSelf);
    }
}
