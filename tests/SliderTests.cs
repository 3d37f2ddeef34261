/*
 * Builds two snapping scroll lists by hand under a canvas, drags each through the host's drag
 * command, lets time pass, and checks which item it settled on and the event it sent to a state
 * machine. The endless slider fills a layout group from a button template and reports its
 * selection by name. The snap list selects among fixed children.
 */
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SliderTests : HostTest
{
    [Fact]
    public void EndlessSliderSnapsToTheDraggedItemAndSendsItsEvent()
    {
        Sounds("buttonTapPositive");
        GameObject data = new GameObject("Data");
        data.AddComponent<CarUpgrades>();
        data.AddComponent<PlayMakerHashTableProxy>().referenceName = "carUpgradeButtonSprite";
        PlayMakerFSM garage = Fsm("Garage");

        RectTransform canvas = Canvas();
        RectTransform slider = Ui("UpgradeSlider", canvas);
        slider.anchorMin = Vector2.zero;
        slider.anchorMax = Vector2.one;
        RectTransform container = Ui("Container", slider);
        HorizontalLayoutGroup layout = container.gameObject.AddComponent<HorizontalLayoutGroup>();
        container.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        // Inactive holder for the button template, which the slider receives as prefabGameObject.
        GameObject templates = new GameObject("Templates");
        templates.SetActive(false);
        RectTransform button = Ui("UpgradeButton", templates.transform);
        button.gameObject.AddComponent<LayoutElement>().preferredWidth = 100f;
        EndlessButtonElement element = button.gameObject.AddComponent<EndlessButtonElement>();
        element.image = Ui("Icon", button).gameObject.AddComponent<Image>();
        element.text = Ui("Label", button).gameObject.AddComponent<Text>();

        CarUpgradesSlider upgrades = slider.gameObject.AddComponent<CarUpgradesSlider>();
        upgrades.sliderRectTransform = slider;
        upgrades.slideContainerRectTransform = container;
        upgrades.prefabGameObject = button.gameObject;
        upgrades.layoutGroup = layout;
        upgrades.eventTargetObject = garage.gameObject;
        // Two frames let the slider fill its container, where at least five copies are expected.
        Frames(2);
        Assert.True(container.childCount >= 5);

        Command("drag UpgradeSlider -400 0");
        Seconds(2f);

        Assert.Equal("UPGRADESELECTED", garage.receivedEvents.Last());
        // The picked item is the single child whose position, shifted by the container's offset
        // and less half the container's width, lies within 1 unit of zero; Single fails on none or
        // several.
        RectTransform picked = container.Cast<RectTransform>().Single(c => Mathf.Abs(c.anchoredPosition.x + container.anchoredPosition.x - container.sizeDelta.x / 2) < 1f);
        Assert.Equal(upgrades.CurrentlySelectedObject, picked.name);
        Assert.Equal(upgrades.CurrentlySelectedObject.ToUpper(), picked.GetComponent<EndlessButtonElement>().text.text);
    }

    [Fact]
    public void SnapScrollListSettlesOnTheNearestItemAndReportsIt()
    {
        PlayMakerFSM store = Fsm("WeaponStore");
        RectTransform list = Ui("WeaponList", Canvas());
        RectTransform content = Ui("Content", list);
        for (int i = 0; i < 5; i++)
            Ui("weapon" + i, content);
        SnapScrollRect snap = list.gameObject.AddComponent<SnapScrollRect>();
        snap.content = content;
        // With no inertia, only the snap moves content after the drag; with no initial event, the
        // single WEAPONSELECTED can only come from the drag.
        snap.inertia = false;
        snap.fsmEventObject = store.gameObject;
        snap.eventID = "WEAPONSELECTED";
        snap.fireInitialEvent = false;
        Frames(1);

        Command("drag WeaponList -230 0");
        Seconds(1f);

        // The -200 settle and weapon2 fit a 100-unit pitch: -230 is 2.3 items, rounded to item 2.
        Assert.Equal(-200f, content.anchoredPosition.x, 1);
        Assert.Equal("weapon2", snap.selectedObject);
        Assert.Single(store.receivedEvents, "WEAPONSELECTED");
    }
}
