using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Issue H: the card collection ("Cards") and the card pack dealer ("GetCards").
public static partial class Scenes
{
    static void BuildCards()
    {
        Common();
        RectTransform canvas = Canvas("CardsCanvas");
        TopBar(canvas);
        Transform templates = Go("Templates").transform;
        templates.gameObject.SetActive(false);

        CardHandler h = Ui<CardHandler>("Cards", canvas);
        h.gameObject.AddComponent<PlayMakerFSM>();
        ScrollRect slider = Ui<ScrollRect>("CardSlider", canvas);
        h.scrollRectContainer = slider.content = Ui("Container", slider.transform);
        h.horizontalLayoutGroup = h.scrollRectContainer.gameObject.AddComponent<HorizontalLayoutGroup>();

        // A slider card's child 1 is its selection overlay: "needs copies" (0) and "upgrade" (1).
        CardObject card = Card("Card", templates);
        RectTransform overlay = Ui<CanvasGroup>("Selection", card.transform).GetComponent<RectTransform>();
        overlay.SetSiblingIndex(1);
        overlay.GetComponent<CanvasGroup>().alpha = 0f;
        Ui("Info", overlay);
        Ui("Upgrade", overlay);
        h.cardPrefab = card.gameObject;
        h.bigCardPrefab = Card("BigCard", templates).gameObject;

        // Slots/SlotN (layout child, moved under the tutorial overlay)/FieldN (the slot)/SelectionN (info 0, upgrade 1).
        RectTransform slots = Ui<HorizontalLayoutGroup>("Slots", canvas).GetComponent<RectTransform>();
        h.slotTransforms = new RectTransform[3];
        h.selectionCanvasGroups = new CanvasGroup[3];
        for (int i = 0; i < 3; i++)
        {
            h.slotTransforms[i] = Ui("Field" + i, Ui("Slot" + i, slots));
            h.selectionCanvasGroups[i] = Ui<CanvasGroup>("Selection" + i, h.slotTransforms[i]);
            h.selectionCanvasGroups[i].alpha = 0f;
            Ui("Info", h.selectionCanvasGroups[i].transform);
            Ui("Upgrade", h.selectionCanvasGroups[i].transform);
        }
        h.centerParticlePrefab = Go("CenterParticles", templates);
        h.levelParticlePrefab = Go("LevelParticles", templates);
        Wire(h);
        h.cardArrow.gameObject.SetActive(false);
        h.fieldArrow.gameObject.SetActive(false);
        Tutorial(canvas);
        CardPopups(Popups());
    }

    static void BuildGetCards()
    {
        Common();
        RectTransform canvas = Canvas("GetCardsCanvas");
        TopBar(canvas);
        Transform templates = Go("Templates").transform;
        templates.gameObject.SetActive(false);

        // Dealt cards go in at sibling 2, above the two overlays.
        CardDealer d = Ui<CardDealer>("CardDealer", canvas);
        d.gameObject.AddComponent<PlayMakerFSM>();
        d.darkenCanvasGroup = Ui<CanvasGroup>("Darken", d.transform);
        d.newCardCanvasGroup = Ui<CanvasGroup>("NewCard", d.transform);
        d.darkenCanvasGroup.alpha = d.newCardCanvasGroup.alpha = 0f;
        d.cardPrefab = Card("Card", templates).gameObject;
        d.textCanvasGroup = Ui<CanvasGroup>("Texts", canvas);
        d.remainingCards = Ui<Text>("RemainingCards", Ui("Counter", d.textCanvasGroup.transform));
        d.cardOverlayGroup = Ui<CanvasGroup>("MaxLevelOverlay", d.transform);
        d.cardOverlayGroup.alpha = 0f;
        d.rewardText = Ui<Text>("RewardText", d.cardOverlayGroup.transform);
        Wire(d);
        Tutorial(canvas);
        CardPopups(Popups());
    }

    // The tutorial overlay; its parts stay hidden until a step shows them.
    static void Tutorial(Transform canvas)
    {
        FTUEHandler ftue = Wire(Ui<FTUEHandler>("FTUEHandler", canvas));
        foreach (Transform part in ftue.transform)
            part.gameObject.SetActive(false);
    }

    static void CardPopups(PopupHandler popups)
    {
        popups.cardInformationPopup.cardObject = Card("cardObject", popups.cardInformationPopup.popupContainerTransform);
        popups.cardUpgradePopup.cardObject = Card("cardObject", popups.cardUpgradePopup.popupContainerTransform);
        popups.cardInformationPopup.cardObject.ShowFront();
        popups.cardUpgradePopup.cardObject.ShowFront();
        popups.cardPurchasePopup.keySprites = new[] { "bronze", "silver", "gold" }.Select(Blank).ToArray();
    }
}
