/*
 * Tests the weapon store scene and the weapon picker through the host. Store writes each "key
 * value" pair to the save, loads WeaponStoreHandler and runs two frames before cards are read;
 * Card finds a weapon's WeaponCard by its object name. The store tests cover snapping and
 * scrolling of the card list, each card's buttons and lock from tier, ownership and selection,
 * upgrade stats and their preview, and the info popup. The picker test checks its buttons, its
 * locks and the pick sent after a drag.
 */
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue J: the weapon store and the weapon picker.
public class WeaponsTests : HostTest
{
    static WeaponStoreHandler Store(params string[] puts)
    {
        foreach (string p in puts)
            Command("put " + p);
        Command("scene WeaponStoreHandler");
        Frames(2);
        return GameObject.Find("WeaponStoreHandler").GetComponent<WeaponStoreHandler>();
    }

    static WeaponCard Card(string weapon)
    {
        return GameObject.Find(weapon).GetComponent<WeaponCard>();
    }

    [Fact]
    public void StoreListsEveryWeaponSnapsToOneAndScrollsToTheNamedCard()
    {
        WeaponStoreHandler store = Store();
        RectTransform content = store.scrollRect.content;

        // Active cards appear in the Weapons data's row order.
        Assert.Equal(GameObject.Find("Data").GetComponent<Weapons>().rowNames, content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        Assert.Equal("weaponSlingshot", store.scrollRect.selectedObject);
        Assert.Contains("WEAPONSELECTED", store.GetComponent<PlayMakerFSM>().receivedEvents);

        Command("drag WeaponList -700 0");
        Seconds(4f);
        // Cards are 570 apart, so the card index is the content offset over -570, rounded; the
        // offset must sit exactly on that card.
        int at = Mathf.RoundToInt(-content.anchoredPosition.x / 570f);
        Assert.Equal(-570f * at, content.anchoredPosition.x, 1);
        Assert.Equal(GameObject.Find("Data").GetComponent<Weapons>().rowNames[at], store.scrollRect.selectedObject);

        Command("call WeaponStoreHandler WeaponStoreHandler ScrollTo weaponHarpoon");
        Seconds(1f);
        Assert.Equal("weaponHarpoon", store.scrollRect.selectedObject);
        // -1710 is 3 × 570, and the -570 after ScrollToObject is card 1.
        Assert.Equal(-1710f, content.anchoredPosition.x, 1);

        Command("call WeaponStoreHandler WeaponStoreHandler ScrollToObject weaponNailGun");
        Seconds(1f);
        Assert.Equal("weaponNailGun", store.scrollRect.selectedObject);
        Assert.Equal(-570f, content.anchoredPosition.x, 1);
    }

    [Fact]
    public void CardStateComesFromTheTierThenOwnershipThenSelection()
    {
        // Tier 2; slingshot, nail gun and crossbow owned; slingshot selected.
        Store("playerCurrentTier 2", "weaponSlingshotOwned true", "weaponNailGunOwned true", "weaponCrossbowOwned true", "playerSelectedWeapon weaponSlingshot");

        WeaponCard selected = Card("weaponSlingshot"), selectable = Card("weaponNailGun"), forSale = Card("weaponPaintballGun"), locked = Card("weaponCrossbow");
        Assert.True(selected.selectedButton.activeSelf && !selected.selectButton.activeSelf && !selected.lockObject.activeSelf);
        Assert.True(selectable.selectButton.activeSelf && !selectable.selectedButton.activeSelf && !selectable.lockObject.activeSelf);
        Assert.True(!forSale.selectButton.activeSelf && !forSale.selectedButton.activeSelf && !forSale.lockObject.activeSelf);
        // The crossbow is owned yet shows the lock and no select button, so the lock outranks
        // ownership.
        Assert.True(locked.lockObject.activeSelf && !locked.selectButton.activeSelf);
        Assert.Equal(0.6f, locked.cardCanvasGroup.alpha);
        Assert.Equal(1f, forSale.cardCanvasGroup.alpha);
    }

    [Fact]
    public void UpgradePreviewAddsTheNextTierToTheBoughtOnes()
    {
        Store("weaponSlingshotOwned true", "weaponSlingshotUpgradeLevel 2");

        Command("call WeaponStoreHandler WeaponStoreHandler UpdateWeaponToWeapon weaponSlingshot");

        WeaponCard card = Card("weaponSlingshot");
        Assert.Equal(new[] { "15", "17", "10" }, new[] { card.damageText.text, card.precisionText.text, card.fireRateText.text });
        Assert.Equal("35", card.totalPointsText.text);
        // Preview values 15 + 17 + 10 = 42, which is the 35 shown plus the 7 upgrade points.
        Assert.Equal("7", card.totalUpgradePoints.text);
        Assert.True(card.upgradeDamageObject.activeSelf && card.totalUpgradeObject.activeSelf);
    }

    // Slingshot: damage 8; tiers 1-10 add 2,2,3,3,4,4,5,5,6,6.
    [Theory]
    [InlineData(false, 3, "8", "8")]
    [InlineData(true, 0, "8", "8")]
    [InlineData(true, 3, "15", "18")]
    [InlineData(true, 10, "48", "48")]
    public void StatsSumTheBoughtTiersOfAnOwnedWeaponAndPreviewOnlyLevelsOneToNine(bool owned, int level, string shown, string previewed)
    {
        if (owned)
            Command("put weaponSlingshotOwned true");
        Store("weaponSlingshotUpgradeLevel " + level);
        WeaponCard card = Card("weaponSlingshot");
        Assert.Equal(shown, card.damageText.text);

        Command("call WeaponStoreHandler WeaponStoreHandler UpdateWeaponToWeapon weaponSlingshot");

        Assert.Equal(previewed, card.damageText.text);
        // The upgrade marker shows exactly when the preview differs.
        Assert.Equal(shown != previewed, card.upgradeDamageObject.activeSelf);
    }

    [Fact]
    public void WeaponInfoOpensFromTheStoreAndFromTheStateMachineAction()
    {
        Store("weaponCrossbowOwned true", "weaponCrossbowUpgradeLevel 1");
        PopupWeaponInfo popup = PopupHandler.singleton.weaponInfoPopup;

        Command("call WeaponStoreHandler WeaponStoreHandler ShowWeaponInfo weaponCrossbow");
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Crossbow", popup.titleText.text);
        // The crossbow at level 1 shows 26; the action then refills the same popup for the
        // harpoon.
        Assert.Equal("26", popup.damageText.text);

        Command("action ShowWeaponInfoPopup weaponID=weaponHarpoon eventObject=WeaponStoreHandler");
        Assert.Equal("Harpoon", popup.titleText.text);
        Assert.Equal("20", popup.damageText.text);
    }

    [Fact]
    public void PickerHasAButtonPerWeaponLockedAboveTheTierAndSendsTheSnappedPick()
    {
        Command("put playerUnlockedTier 2");
        Command("scene HireABangerWeaponSlider");
        Frames(2);
        HireABangerWeaponSlider slider = GameObject.Find("WeaponSlider").GetComponent<HireABangerWeaponSlider>();
        RectTransform container = slider.slideContainerRectTransform;
        Weapons weapons = GameObject.Find("Data").GetComponent<Weapons>();

        // Both sides are sorted, so only the set of names is compared.
        Assert.Equal(weapons.rowNames.OrderBy(n => n), container.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
        foreach (EndlessButtonElement b in container.GetComponentsInChildren<EndlessButtonElement>())
            Assert.Equal(weapons.GetRow(b.name)._Tier > 2, b.image.transform.GetChild(0).gameObject.activeSelf);

        Command("drag WeaponSlider -300 0");
        Seconds(2f);

        Assert.Equal("WEAPONSELECTED", GameObject.Find("HireABanger").GetComponent<PlayMakerFSM>().receivedEvents.Last());
        // The snapped item is the single child centred within 1 unit, as in the upgrade slider
        // test.
        Transform picked = container.Cast<RectTransform>().Single(c => Mathf.Abs(c.anchoredPosition.x + container.anchoredPosition.x - container.sizeDelta.x / 2) < 1f);
        Assert.Equal(picked.name, slider.CurrentlySelectedObject);
    }
}
