using Google2u;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Issue L: the store pages, the special offer and the weekend bundle.
public class StoreTests : HostTest
{
    static string TextOf(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    static float Overlay() { return GameObject.Find("Overlay").GetComponent<CanvasGroup>().alpha; }

    void Store()
    {
        Command("put ftue_state 999");
        Command("put playerCashMoney 1000");
        Command("put playerGoldMoney 10");
        Assert.Equal("scene IAPStoreHandler", Command("scene IAPStoreHandler"));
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
        Seconds(1.5f);
        Assert.Equal(before + amount, FTUEHandler.Load<int>(tag, 0));
        Assert.Equal(shown, TextOf(counter));
        Assert.Equal(0f, Overlay());
    }

    [Fact]
    public void UnpaidPackAddsNothingAndTheOverlayGoes()
    {
        Store();
        Command("call GoldStore IAPStoreHandler PurchaseClick goldIAD1");
        Assert.True(Overlay() > 0f);
        Seconds(1);
        Assert.Equal(10, FTUEHandler.Load<int>("playerGoldMoney", 0));
        Assert.Equal(0f, Overlay());
        Assert.Equal("", TextOf("Money/GoldText"));
    }
}
