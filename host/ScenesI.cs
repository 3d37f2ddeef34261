/*
 * Builds the daily gift scene, adds the daily gift button to the Garage, and builds the weapon
 * store and the weapon picker. The gift card is an inactive template with a front, image, name and
 * hidden claimed mark. It is wired and then handed to the dealer, whose wired overlays start
 * transparent. The Garage's gift object gets a countdown text and a full-canvas overlay before
 * wiring, and its buttons and arrow are set up after. The store lays out an inactive weapon card
 * template in a left-anchored row. The picker is a strip built by hand with the same fields
 * EndlessStrip sets.
 */
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.UI;

// Issue I (daily gift: its deck scene and the Garage's button) and issue J (weapon store, weapon picker).
public static partial class Scenes
{
    static void BuildDailyGiftDealer()
    {
        Common();
        RectTransform canvas = Canvas("DailyGiftCanvas");
        // The card is hidden before it is filled, so as the dealer's cardPrefab it serves as a
        // template.
        DailyGiftCard card = Ui<DailyGiftCard>("DailyGiftCard", canvas);
        card.gameObject.SetActive(false);
        card.canvasGroup = card.gameObject.AddComponent<CanvasGroup>();
        Transform front = Ui("CardFront", card.transform);
        card.cardFrontObject = front.gameObject;
        card.cardObjectImage = Ui<Image>("CardImage", front);
        card.nameText = Ui<Text>("Name", front);
        card.claimedObject = Ui("Claimed", front).gameObject;
        card.claimedObject.SetActive(false);
        // The card is wired before the dealer, so the template is complete when the dealer takes
        // it.
        Wire(card);
        DailyGiftDealer dealer = Ui<DailyGiftDealer>("DailyGiftDealer", canvas);
        dealer.cardPrefab = card.gameObject;
        Wire(dealer);
        // The two overlays are touched only after Wire(dealer).
        dealer.darkenCanvasGroup.alpha = 0f;
        dealer.newCardCanvasGroup.alpha = 0f;
    }

    static partial void GarageOfI(Transform canvas)
    {
        DailyGiftObject gift = Ui<DailyGiftObject>("DailyGiftObject", canvas);
        gift.remainingTimeText = Ui<Text>("Text", Ui("RemainingTime", gift.transform));
        // The overlay hangs on the canvas rather than under the gift. It is stretched over the
        // canvas with an Image and starts at alpha 0.
        gift.overlayCG = Ui<CanvasGroup>("DailyGiftOverlay", canvas);
        gift.overlayCG.gameObject.AddComponent<Image>();
        gift.overlayCG.alpha = 0f;
        Stretch((RectTransform)gift.overlayCG.transform);
        Wire(gift);
        // freeClaimButton, goldPurchaseButton and arrowObject are used only after Wire(gift); the
        // animator goes on the free claim button.
        gift.glowAnimator = gift.freeClaimButton.AddComponent<Animator>();
        Ui<Text>("Price", gift.goldPurchaseButton.transform).text = "20";
        gift.arrowObject.SetActive(false);
    }

    static void BuildWeaponStoreHandler()
    {
        Common();
        RectTransform canvas = Canvas("WeaponStoreCanvas");
        WeaponStoreHandler store = Ui<WeaponStoreHandler>("WeaponStoreHandler", canvas);
        store.gameObject.AddComponent<PlayMakerFSM>();
        // The list is stretched over the canvas. Its Content is anchored to the left edge from top
        // to bottom with a left pivot, and its size fitter widens it to the cards' preferred
        // width, so the row grows rightward.
        store.scrollRect = Ui<SnapScrollRect>("WeaponList", canvas);
        Stretch((RectTransform)store.scrollRect.transform);
        RectTransform content = Ui("Content", store.scrollRect.transform);
        content.anchorMin = Vector2.zero;
        content.anchorMax = new Vector2(0f, 1f);
        content.pivot = new Vector2(0f, 0.5f);
        content.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        store.scrollRect.content = content;
        store.layoutGroup = content.gameObject.AddComponent<HorizontalLayoutGroup>();
        // Cards are 420 wide with 150 between them.
        store.layoutGroup.spacing = 150f;
        WeaponCard card = Ui<WeaponCard>("WeaponCard", content);
        card.gameObject.SetActive(false);
        card.gameObject.AddComponent<LayoutElement>().preferredWidth = 420f;
        card.cardCanvasGroup = card.gameObject.AddComponent<CanvasGroup>();
        // The progress bar is wired before the card itself is wired.
        card.weaponProgressBar = Wire(Ui<AdvancedProgressBar>("WeaponProgressBar", card.transform));
        Wire(card);
        store.weaponCardPrefab = card.gameObject;
        // Unlike the other scenes here, this call passes no canvas to Popups.
        Popups();
    }

    static void BuildHireABangerWeaponSlider()
    {
        Common();
        RectTransform canvas = Canvas("HireABangerCanvas");
        // The picker's holder is stretched, its Container fits its preferred width, and the button
        // template sits under the templates.
        RectTransform slider = Ui("WeaponSlider", canvas);
        Stretch(slider);
        RectTransform container = Ui("Container", slider);
        container.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        EndlessButtonElement button = Ui<EndlessButtonElement>("WeaponButton", Templates());
        button.gameObject.AddComponent<LayoutElement>().preferredWidth = 200f;
        button.image = Ui<Image>("Icon", button.transform);
        // The template's Icon carries a Lock child, and the Name text is a sibling of Icon.
        Ui("Lock", button.image.transform);
        button.text = Ui<Text>("Name", button.transform);
        HireABangerWeaponSlider weapons = slider.gameObject.AddComponent<HireABangerWeaponSlider>();
        weapons.sliderRectTransform = slider;
        weapons.slideContainerRectTransform = container;
        weapons.prefabGameObject = button.gameObject;
        weapons.layoutGroup = container.gameObject.AddComponent<HorizontalLayoutGroup>();
        weapons.layoutGroup.spacing = 20f;
        // Events go to the HireABanger state machine's object. The weapon list comes from the
        // Weapons component on Data, which is null if Data has no such component.
        weapons.eventTargetObject = Fsm("HireABanger").gameObject;
        weapons.weaponDatabase = Data.GetComponent<Weapons>();
    }
}
