/*
 * Exercises the in-app store screens through the host: pack texts on the IAPShop pages, paid and
 * unpaid purchases, the special offer popup in the Garage and the weekend bundle banner. Every
 * test starts from the constructor's saves, 1000 cash and 10 gold with the tutorial flags set.
 * Each then loads a scene by command and runs frames before reading texts found by path. A
 * purchase is started with a call command and paid with UnityPurchasing.TestCompletePurchase, and
 * the asserts check save values, top-bar counters and the overlay. The weekend tests depend on the
 * real clock and, outside the window, only check that no banner exists.
 */
using System;
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Issue L: the store pages, the special offer and the weekend bundle.
public class StoreTests : HostTest
{
    public StoreTests()
    {
        // Saved before any scene loads, so every screen reads these values when it starts.
        Command("put ftue_state 999");
        Command("put finishedBaseFTUE true");
        Command("put playerCashMoney 1000");
        Command("put playerGoldMoney 10");
    }

    static string TextOf(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    static float Overlay() { return GameObject.Find("Overlay").GetComponent<CanvasGroup>().alpha; }

    void Store()
    {
        Assert.Equal("scene IAPShop", Command("scene IAPShop"));
        Frames(2);
    }

    [Fact]
    public void StorePagesShowEveryPackWithItsAmountExtraAndStorePrice()
    {
        Store();
        Assert.Equal("27,500", TextOf("cashIAD2/currencyGainText"));
        Assert.Equal("2,500", TextOf("cashIAD2/currencyExtraText"));
        Assert.Equal("240", TextOf("goldIAD3/currencyGainText"));
        Assert.Equal("40", TextOf("goldIAD3/currencyExtraText"));
        Assert.Equal("3", TextOf("keysIAD3/currencyGainText"));
        // GameObject.Find returns null for a missing or inactive object, so the keys pack shows no
        // extra.
        Assert.Null(GameObject.Find("keysIAD3/extraContainerObject"));
        Assert.Equal(Localization.GetString("iapGold3"), TextOf("goldIAD3/nameText"));
        Assert.Equal(IAPInit.singleton.GetProduct("goldIAD3").metadata.localizedPriceString, TextOf("goldIAD3/priceCostText"));
        Assert.StartsWith("$", TextOf("keysIAD1/priceCostText"));
    }

    [Theory]
    [InlineData("CashStore", "cashIAD2", "playerCashMoney", 1000, 27500, "Money/CashText", "28,500")]
    [InlineData("KeysStore", "keysIAD3", "goldKeys", 0, 3, "Keys (3)/Text", "3")]
    public void PaidPackIsAddedToTheSaveAndCountedUpOnTheTopBar(string page, string id, string tag, int before, int amount, string counter, string shown)
    {
        Store();
        Command("call " + page + " IAPStoreHandler PurchaseClick " + id);
        UnityPurchasing.TestCompletePurchase(id);
        // The purchase begins with the click and is paid by TestCompletePurchase; 1.5 s lets the
        // counter reach its total and the overlay clear.
        Seconds(1.5f);
        Assert.Equal(before + amount, FTUEHandler.Load<int>(tag, 0));
        Assert.Equal(shown, TextOf(counter));
        Assert.Equal(0f, Overlay());
    }

    [Fact]
    public void UnpaidPackAddsNothingAndTheOverlayGoes()
    {
        Store();
        // goldIAD1 is never completed: the overlay shows at once and clears within a second, gold
        // stays 10 and GoldText stays empty.
        Command("call GoldStore IAPStoreHandler PurchaseClick goldIAD1");
        Assert.True(Overlay() > 0f);
        Seconds(1);
        Assert.Equal(10, FTUEHandler.Load<int>("playerGoldMoney", 0));
        Assert.Equal(0f, Overlay());
        Assert.Equal("", TextOf("Money/GoldText"));
    }

    // The special offer: FTUEHandler shows it in the Garage after three straight losses.
    IAPStoreBase SpecialOffer(bool cashBundle)
    {
        Command("put consecutiveRacesLost 3");
        Assert.Equal("scene Garage", Command("scene Garage"));
        Frames(2);
        IAPStoreBase offer = GameObject.Find("specialOfferPopup").GetComponent<IAPStoreBase>();
        if (cashBundle)
        {
            // Deactivating and reactivating makes Unity run OnDisable and OnEnable again, so any
            // setup done on enable sees showCashBundle.
            offer.showCashBundle = true;
            offer.gameObject.SetActive(false);
            offer.gameObject.SetActive(true);
        }
        return offer;
    }

    [Fact]
    public void SpecialOfferShowsTheKickoffBundleAfterThreeLosses()
    {
        IAPStoreBase offer = SpecialOffer(false);
        Assert.True(FTUEHandler.Load<bool>("showedSpecialOffer", false));
        Assert.Equal("25,000", offer.cashOfferText.text);
        Assert.Equal("60", offer.goldOfferText.text);
        Assert.Equal("30 / 5 / 1", offer.keysOfferText.text);
        Assert.Equal(IAPInit.singleton.GetProduct("kickoffBundle").metadata.localizedPriceString, offer.priceText.text);
        Assert.True(offer.buyButton.enabled);
    }

    [Theory]
    [InlineData(false, "kickoffBundle", 26000, 70, "1")]
    [InlineData(true, "moneyTalks", 501000, 10, "0")]
    public void PaidSpecialOfferCreditsEachPart(bool cashBundle, string id, int cash, int gold, string goldKeys)
    {
        IAPStoreBase offer = SpecialOffer(cashBundle);
        Command("call specialOfferPopup IAPStoreBase PurchaseClick");
        UnityPurchasing.TestCompletePurchase(id);
        Seconds(1.5f);
        Assert.Equal(cash, FTUEHandler.Load<int>("playerCashMoney", 0));
        Assert.Equal(gold, FTUEHandler.Load<int>("playerGoldMoney", 0));
        Assert.Equal(int.Parse(goldKeys), FTUEHandler.Load<int>("goldKeys", 0));
        Assert.Equal(string.Format("{0:n0}", cash), TextOf("Money/CashText"));
        // Only moneyTalks sets IAPPurchasedBundle2 and hides the popup; after kickoffBundle the
        // popup stays active.
        Assert.Equal(cashBundle, FTUEHandler.Load<bool>("IAPPurchasedBundle2", false));
        Assert.Equal(!cashBundle, offer.gameObject.activeSelf);
        if (!cashBundle)
            Assert.Equal(goldKeys, TextOf("Keys (3)/Text"));
    }

    [Fact]
    public void ExitClosesTheSpecialOffer()
    {
        IAPStoreBase offer = SpecialOffer(false);
        // Exit is called on the PopupShortOfFunds component of the popup object.
        Command("call specialOfferPopup PopupShortOfFunds Exit");
        Seconds(0.5f);
        Assert.False(offer.gameObject.activeSelf);
        Assert.False(offer.buyButton.enabled);
        Assert.Equal(1000, FTUEHandler.Load<int>("playerCashMoney", 0));
    }

    // The weekend bundle's window is read from the device clock: Friday from 13:00 to Sunday.
    static bool Weekend()
    {
        DateTime now = DateTime.Now;
        // Hour > 12 means from 13:00 on Friday, in local time as DateTime.Now gives it.
        return now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday || (now.DayOfWeek == DayOfWeek.Friday && now.Hour > 12);
    }

    /// <summary>
    /// Unix time in whole seconds.
    /// </summary>
    static int Now() { return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }

    static BundleOffers Bundle()
    {
        Assert.Equal("scene Garage", Command("scene Garage"));
        Frames(2);
        GameObject bundle = GameObject.Find("BundleOffers");
        // The banner exists exactly inside the window; outside it, Bundle returns null and the
        // tests end early.
        Assert.Equal(Weekend(), bundle != null);
        return bundle == null ? null : bundle.GetComponent<BundleOffers>();
    }

    static string Shown(BundleOffers offer)
    {
        // Pairs names and images by index; Single requires exactly one active image.
        return offer.bundleNames.Where((n, i) => offer.bundleImages[i].activeSelf).Single();
    }

    [Fact]
    public void WeekendBundleIsOfferedWithItsCountdownAndCreditsEveryPartWhenBought()
    {
        BundleOffers offer = Bundle();
        if (offer == null)
            return;
        Assert.Equal("megaBundle", Shown(offer));
        Assert.Equal("500", offer.goldText.text);
        Assert.Equal("250,000", offer.cashText.text);
        Assert.Equal("90/30/10", offer.keyText.text);
        Assert.Equal(IAPInit.singleton.GetProduct("megaBundle").metadata.localizedPriceString, offer.priceBuyText.text);
        Seconds(2.5f);
        Assert.Equal("2 DAY(S)", offer.timeRemaining.text);
        Command("call BundleOffers BundleOffers Purchase");
        UnityPurchasing.TestCompletePurchase("megaBundle");
        Seconds(2);
        // From 10 gold, 1000 cash and no keys: 10 + 500 gold, 1000 + 250000 cash, and keys
        // 90/30/10.
        Assert.Equal(new[] { 510, 251000, 90, 30, 10 }, new[] { "playerGoldMoney", "playerCashMoney", "bronzeKeys", "silverKeys", "goldKeys" }.Select(t => FTUEHandler.Load<int>(t, 0)));
        Assert.Equal("510", TextOf("Money/GoldText"));
        Assert.True(FTUEHandler.Load<bool>("IAPPurchasedBundle3", false));
        Seconds(2);
        Assert.Null(GameObject.Find("BundleOffers"));
    }

    [Theory]
    [InlineData("", "megaBundle")]
    [InlineData("IAPPurchasedBundle2=true", "megaBundle")]
    [InlineData("IAPLastShownBundleNum=3 IAPPurchasedBundle3TimeStarted=-100", "starterPack")]
    [InlineData("IAPLastShownBundleNum=0 IAPPurchasedBundle0TimeStarted=-100 IAPPurchasedBundle1=true", "moneyTalks")]
    [InlineData("IAPLastShownBundleNum=1 IAPPurchasedBundle1TimeStarted=-30", "goldDigger")]
    public void WeekendBundleKeepsTheRunningOneElseCyclesThroughTheUnboughtOnes(string saves, string offered)
    {
        foreach (string s in saves.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = s.Split('=');
            // TimeStarted values are hours from now turned into Unix seconds. -100 puts the start
            // 100 hours back, past the 72-hour run, while -30 leaves it running, so goldDigger is
            // kept.
            Command("put " + kv[0] + " " + (kv[0].EndsWith("TimeStarted") ? (Now() + int.Parse(kv[1]) * 3600).ToString() : kv[1]));
        }
        BundleOffers offer = Bundle();
        if (offer != null)
            Assert.Equal(offered, Shown(offer));
    }

    [Fact]
    public void WeekendBundleRunsSeventyTwoHoursFromItsStartAndThenCloses()
    {
        // The run started 72 hours less 2 seconds ago, so it ends 2 s later; the 2.1 s sleep
        // passes that on the real clock before frames run.
        Command("put IAPPurchasedBundle1TimeStarted " + (Now() - 72 * 3600 + 2));
        BundleOffers offer = Bundle();
        if (offer == null)
            return;
        Assert.Equal("goldDigger", Shown(offer));
        System.Threading.Thread.Sleep(2100);
        Seconds(2.5f);
        Assert.Null(GameObject.Find("BundleOffers"));
    }
}
