/*
 * Builds the card collection scene and the card pack scene. The collection's CardHandler gets a
 * scroll strip whose content is its own container, plus slider and big card templates, three slots
 * each with a hidden selection, and particle templates. It is wired only after all of these exist.
 * The pack scene's CardDealer gets two transparent overlays, a card template, a text group with a
 * counter, and a transparent max-level overlay with a reward text. Selection builds the hidden
 * choice group used by both cards and slots.
 */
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
        Transform templates = Templates();

        CardHandler h = Ui<CardHandler>("Cards", canvas);
        h.gameObject.AddComponent<PlayMakerFSM>();
        ScrollRect slider = Ui<ScrollRect>("CardSlider", canvas);
        // One container serves as both the scroll view's content and the handler's container, so
        // the cards the handler lays out scroll with it.
        h.scrollRectContainer = slider.content = Ui("Container", slider.transform);
        h.horizontalLayoutGroup = h.scrollRectContainer.gameObject.AddComponent<HorizontalLayoutGroup>();

        // A slider card's child 1 is its selection overlay.
        CardObject card = Card("Card", templates);
        // SetSiblingIndex(1) moves the selection to second place among the card's children,
        // whatever Card put there first.
        Selection("Selection", card.transform).transform.SetSiblingIndex(1);
        h.cardPrefab = card.gameObject;
        h.bigCardPrefab = Card("BigCard", templates).gameObject;

        // Slots/SlotN (layout child, moved under the tutorial overlay)/FieldN (the slot)/SelectionN.
        RectTransform slots = Ui("Slots", canvas);
        slots.gameObject.AddComponent<HorizontalLayoutGroup>();
        // Both arrays are sized 3 to match the loop below; slot i holds Field i and Selection i.
        h.slotTransforms = new RectTransform[3];
        h.selectionCanvasGroups = new CanvasGroup[3];
        for (int i = 0; i < 3; i++)
        {
            // The slot transform is the inner Field, not its Slot layout parent.
            h.slotTransforms[i] = Ui("Field" + i, Ui("Slot" + i, slots));
            h.selectionCanvasGroups[i] = Selection("Selection" + i, h.slotTransforms[i]);
        }
        h.centerParticlePrefab = Go("CenterParticles", templates);
        h.levelParticlePrefab = Go("LevelParticles", templates);
        // Wire runs after all the fields above exist; cardArrow and fieldArrow are hidden only
        // after it.
        Wire(h);
        h.cardArrow.gameObject.SetActive(false);
        h.fieldArrow.gameObject.SetActive(false);
        Ftue(canvas);
        Popups(canvas);
    }

    static void BuildGetCards()
    {
        Common();
        RectTransform canvas = Canvas("GetCardsCanvas");
        TopBar(canvas);
        Transform templates = Templates();

        // Dealt cards go in at sibling 2, above the two overlays.
        CardDealer d = Ui<CardDealer>("CardDealer", canvas);
        d.gameObject.AddComponent<PlayMakerFSM>();
        d.darkenCanvasGroup = Ui<CanvasGroup>("Darken", d.transform);
        d.newCardCanvasGroup = Ui<CanvasGroup>("NewCard", d.transform);
        // Both overlays start fully transparent.
        d.darkenCanvasGroup.alpha = d.newCardCanvasGroup.alpha = 0f;
        d.cardPrefab = Card("Card", templates).gameObject;
        d.textCanvasGroup = Ui<CanvasGroup>("Texts", canvas);
        // The counter text sits under Counter inside the text group, which hangs on the canvas
        // rather than under the dealer.
        d.remainingCards = Ui<Text>("RemainingCards", Ui("Counter", d.textCanvasGroup.transform));
        d.cardOverlayGroup = Ui<CanvasGroup>("MaxLevelOverlay", d.transform);
        d.cardOverlayGroup.alpha = 0f;
        d.rewardText = Ui<Text>("RewardText", d.cardOverlayGroup.transform);
        Ftue(canvas);
        Popups(canvas);
    }

    // A card's or slot's hidden choice: child 0 when it needs copies, child 1 (the upgrade button) when ready.
    static CanvasGroup Selection(string name, Transform parent)
    {
        CanvasGroup selection = Ui<CanvasGroup>(name, parent);
        selection.alpha = 0f;
        Ui("Info", selection.transform);
        Ui("Upgrade", selection.transform);
        return selection;
    }
}
