/*
 * Builds the objects that scene builders share and the helpers they use to make them. The Data
 * object is created on the first lookup and found by name after that. It holds the database
 * components and the hash tables of blank sprites keyed by those databases' rows. UI helpers
 * create RectTransform objects under a parent. Wire fills each still-empty public field of a
 * listed type with a new child named after the field. Popups and Card lay out children in the
 * order their components read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Google2u;
using UnityEngine;
using UnityEngine.UI;

// What every scene holds: the "Data" object with the databases and sprite tables, the "FSM" object, the popups and
// the top bar; and the helpers that make UI objects and wire a component's scene fields.
public static partial class Scenes
{
    /// <summary>
    /// The field types Wire fills, matched exactly, so arrays such as Text[] and other types are
    /// left for callers to set.
    /// </summary>
    static readonly Type[] wired = { typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(CanvasGroup), typeof(Text),
        typeof(Image), typeof(RawImage), typeof(Button), typeof(InputField), typeof(Slider), typeof(ScrollRect), typeof(ParticleSystem),
        typeof(Camera), typeof(AudioSource), typeof(Renderer), typeof(MeshRenderer) };

    /// <summary>
    /// SetParent with worldPositionStays false keeps the child's local position, rotation and scale
    /// at their defaults under the parent.
    /// </summary>
    public static GameObject Go(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    // An inactive parent for a scene's prefabs: they stay hidden, and their copies are active.
    static Transform Templates()
    {
        GameObject templates = Go("Templates");
        templates.SetActive(false);
        return templates.transform;
    }

    public static RectTransform Ui(string name, Transform parent)
    {
        // Passing RectTransform to the constructor makes the object a UI object from the start,
        // which the cast below relies on.
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    public static T Ui<T>(string name, Transform parent) where T : Component
    {
        return Ui(name, parent).gameObject.AddComponent<T>();
    }

    // A scene's canvas as its Canvas Scaler makes it: 2048 reference units wide, the screen's aspect high, scaled
    // onto the screen (the root canvas, which the engine sizes to the screen).
    public static RectTransform Canvas(string name)
    {
        RectTransform screen = Ui("Screen", null);
        screen.gameObject.AddComponent<Canvas>();
        RectTransform canvas = Ui(name, screen);
        canvas.gameObject.AddComponent<Canvas>();
        // Example: on a 1280×720 screen the canvas is 2048×1152 units at a scale of 0.625, so its
        // units cover exactly 1280×720 pixels.
        canvas.sizeDelta = new Vector2(2048f, 2048f * Screen.height / Screen.width);
        canvas.localScale = Vector3.one * (Screen.width / 2048f);
        return canvas;
    }

    public static PlayMakerFSM Fsm(string name)
    {
        return Go(name).AddComponent<PlayMakerFSM>();
    }

    /// <summary>
    /// Only public instance fields whose type is in `wired` and whose value is null get filled,
    /// each with a new child named after the field under the component's transform. Fields already
    /// set, for example by Popup's Set, are kept. A GameObject field gets the child itself, a
    /// Transform or RectTransform field its RectTransform, a Renderer field a MeshRenderer, and any
    /// other type a component of exactly that type. Example: `public Text titleText` becomes a
    /// child `titleText` with a Text.
    /// </summary>
    public static T Wire<T>(T c) where T : Component
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!wired.Contains(f.FieldType) || (f.GetValue(c) as UnityEngine.Object) != null)
                continue;
            RectTransform child = Ui(f.Name, c.transform);
            object v = f.FieldType == typeof(GameObject) ? child.gameObject
                : f.FieldType == typeof(Transform) || f.FieldType == typeof(RectTransform) ? (object)child
                : f.FieldType == typeof(Renderer) ? child.gameObject.AddComponent<MeshRenderer>()
                : child.gameObject.AddComponent(f.FieldType);
            f.SetValue(c, v);
        }
        return c;
    }

    public static Sprite Blank(string name)
    {
        // A 4×4 texture fully covered by the sprite, with a centred pivot; sprites differ only by
        // name.
        Sprite s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    /// <summary>
    /// Numbering starts at 1: Blanks("type", 4) gives type1 to type4.
    /// </summary>
    public static Sprite[] Blanks(string name, int n)
    {
        return Enumerable.Range(1, n).Select(i => Blank(name + i)).ToArray();
    }

    /// <summary>
    /// Anchors the rectangle to the parent's full area and leaves the offsets as they are.
    /// </summary>
    public static RectTransform Stretch(RectTransform t)
    {
        t.anchorMin = Vector2.zero;
        t.anchorMax = Vector2.one;
        return t;
    }

    public static GameObject Data
    {
        // A new Data is built only when GameObject.Find sees no active object named Data, so
        // repeated reads in one scene return the same object.
        get { return GameObject.Find("Data") ?? BuildData(); }
    }

    /// <summary>
    /// The database components are added first, because the sprite tables take their keys from
    /// those databases' row names. Avatar keys come from the opponents' rows, also with a Large
    /// suffix for tournament avatars. Rim keys replace the `vehicle` prefix of each vehicle row
    /// with `wheel`, so vehicle03 gives wheel03. Card image keys are the card rows plus `daily`
    /// followed by each daily gift's class.
    /// </summary>
    static GameObject BuildData()
    {
        GameObject data = Go("Data");
        Vehicles vehicles = data.AddComponent<Vehicles>();
        Cards cards = data.AddComponent<Cards>();
        Weapons weapons = data.AddComponent<Weapons>();
        Opponents opponents = data.AddComponent<Opponents>();
        CarUpgrades upgrades = data.AddComponent<CarUpgrades>();
        CarVisuals visuals = data.AddComponent<CarVisuals>();
        Colors colors = data.AddComponent<Colors>();
        CardsDailyGift gifts = data.AddComponent<CardsDailyGift>();
        foreach (Type t in new[] { typeof(BoosterCardStats), typeof(DailyRaceRewards), typeof(ExperienceSettings),
            typeof(FinishTimes), typeof(GameModeSettings), typeof(InAppPurchases), typeof(LoadingTips), typeof(ResultScreenRewards),
            typeof(Strings), typeof(WeaponCardStats), typeof(WeaponUpgrades), typeof(WildcardCardStats) })
            data.AddComponent(t);
        // Distinct keeps one key for an avatar that several opponents share.
        string[] avatars = opponents.rowNames.Select(r => opponents.GetRow(r)._Avatar).Distinct().ToArray();
        SpriteTable(data, "popupCharacterSprites", new[] { "manager", "cardealer", "mechanic" }.Concat(avatars));
        SpriteTable(data, "tournamentAvatars", avatars.Concat(avatars.Select(a => a + "Large")));
        SpriteTable(data, "carTierImages", Enumerable.Range(1, 5).Select(i => "tier" + i));
        SpriteTable(data, "carGarageSprites", vehicles.rowNames);
        SpriteTable(data, "cardImages", cards.rowNames.Concat(gifts.rowNames.Select(id => "daily" + gifts.GetRow(id)._Class)));
        SpriteTable(data, "carRimSprites", vehicles.rowNames.Select(v => "wheel" + v.Substring("vehicle".Length)));
        SpriteTable(data, "colorSprites", colors.rowNames);
        SpriteTable(data, "carUpgradeButtonSprite", upgrades.rowNames);
        SpriteTable(data, "carVisualIcons", visuals.rowNames);
        SpriteTable(data, "weaponCardImages", weapons.rowNames);
        SpriteTable(data, "bangerWeaponIcons", weapons.rowNames);
        return data;
    }

    /// <summary>
    /// Each call adds another PlayMakerHashTableProxy to Data, and referenceName tells them apart.
    /// Keys are deduplicated, and each key gets a blank sprite named after it, so the key and
    /// sprite lists line up index by index.
    /// </summary>
    static void SpriteTable(GameObject data, string name, IEnumerable<string> keys)
    {
        PlayMakerHashTableProxy table = data.AddComponent<PlayMakerHashTableProxy>();
        table.referenceName = name;
        table.preFillKeyList = keys.Distinct().ToList();
        table.preFillSpriteList = table.preFillKeyList.Select(Blank).ToList();
    }

    // The scene's own objects every scene carries: "Data" and "FSM".
    public static void Common()
    {
        // Reading Data is what creates the Data object when the scene has none.
        GameObject data = Data;
        if (GameObject.Find("FSM") == null)
            Fsm("FSM");
    }

    /// <summary>
    /// Builds the bar: Money holds CashText and GoldText, and Key Center/Keys holds Keys (1) to
    /// Keys (3), each with a Text named Text.
    /// </summary>
    public static RectTransform TopBar(Transform parent)
    {
        RectTransform bar = Ui("TopBar", parent);
        RectTransform money = Ui("Money", bar);
        Ui<Text>("CashText", money);
        Ui<Text>("GoldText", money);
        RectTransform keys = Ui("Keys", Ui("Key Center", bar));
        for (int i = 1; i <= 3; i++)
            Ui<Text>("Text", Ui("Keys (" + i + ")", keys));
        return bar;
    }

    // The popups of PopupHandler, each laid out as Popup reads it: the container is child 1, holding the portrait,
    // the four texts, the button and (child 6) the highlight FTUEHandler shows over the button.
    public static PopupHandler Popups(Transform canvas = null)
    {
        if (canvas == null)
            canvas = Canvas("PopupCanvas");
        RectTransform root = Ui("Popups", canvas);
        PopupHandler handler = root.gameObject.AddComponent<PopupHandler>();
        // Each public field of PopupHandler gets a popup of its declared type, except
        // multiplayerSearchPopup, which gets a PopupMultiplayerSearch.
        foreach (FieldInfo f in typeof(PopupHandler).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (f.Name == "multiplayerSearchPopup")
                t = typeof(PopupMultiplayerSearch);
            f.SetValue(handler, Popup(f.Name, t, root));
        }
        PopupShortOfFunds offer = handler.specialOfferPopup;
        offer.titleKey = offer.contentKey = offer.buttonKey = null;
        // The store sits on the offer popup's own object. Its number-text array has three empty
        // slots because Wire fills no arrays, and its fade group starts transparent.
        IAPStoreBase store = Wire(offer.gameObject.AddComponent<IAPStoreBase>());
        store.keyTopBarNumberTexts = new Text[3];
        store.fadeCanvasGroup.alpha = 0;
        // Card views go inside each popup's container and are turned face up before any popup is
        // shown.
        handler.cardInformationPopup.cardObject = Card("cardObject", handler.cardInformationPopup.popupContainerTransform);
        handler.cardUpgradePopup.cardObject = Card("cardObject", handler.cardUpgradePopup.popupContainerTransform);
        handler.cardInformationPopup.cardObject.ShowFront();
        handler.cardUpgradePopup.cardObject.ShowFront();
        handler.cardPurchasePopup.keySprites = new[] { "bronze", "silver", "gold" }.Select(Blank).ToArray();
        // The buttons are elements 0 to 2 in the order Load, Overwrite, Exit.
        handler.popupFBCloudFound.buttons = new[] { "Load", "Overwrite", "Exit" }.Select(n => Ui<Button>(n, handler.popupFBCloudFound.popupContainerTransform)).ToArray();
        handler.seasonInfoHandler.playerCountTexts = Enumerable.Range(0, 5).Select(i => Ui<Text>("playerCount" + i, handler.seasonInfoHandler.popupContainerTransform)).ToArray();
        return handler;
    }

    /// <summary>
    /// The root starts inactive, so the popup's components wait until it is shown. Set assigns only
    /// the fields this popup type has and whose type fits, so one layout serves every popup class.
    /// Wire runs last and fills only what Set left null, so no field gets a second child.
    /// </summary>
    public static Component Popup(string name, Type type, Transform parent)
    {
        RectTransform root = Ui(name, parent);
        root.gameObject.SetActive(false);
        Component popup = root.gameObject.AddComponent(type);
        Ui<Image>("Dim", root);
        RectTransform container = Ui("Container", root);
        Set(popup, "mainCanvasGroup", root.gameObject.AddComponent<CanvasGroup>());
        Set(popup, "popupContainerTransform", container);
        Set(popup, "popupContainerCanvasGroup", container.gameObject.AddComponent<CanvasGroup>());
        Set(popup, "characterImage", Ui<Image>("characterImage", container));
        foreach (string text in new[] { "nameText", "roleText", "titleText", "contentText" })
            Set(popup, text, Ui<Text>(text, container));
        RectTransform button = Ui("button1GameObject", container);
        button.gameObject.AddComponent<Button>();
        Set(popup, "button1GameObject", button.gameObject);
        Set(popup, "button1Text", Ui<Text>("button1Text", button));
        Ui("Highlight", container).gameObject.SetActive(false);
        return Wire(popup);
    }

    static void Set(Component c, string field, object value)
    {
        // A missing or mismatched field is skipped without an error; GetField without flags sees
        // public members only.
        FieldInfo f = c.GetType().GetField(field);
        if (f != null && f.FieldType.IsInstanceOfType(value))
            f.SetValue(c, value);
    }

    // The scene's tutorial guide: its highlights wait hidden until a step shows them.
    public static FTUEHandler Ftue(Transform canvas)
    {
        // Wire runs first so every CanvasGroup field has an object. Every group except the
        // blocker, the car dealer purchase buttons and the intro splash is then made transparent
        // and inactive. The blocker stays active but neither blocks raycasts nor takes input.
        FTUEHandler ftue = Wire(Ui<FTUEHandler>("FTUEHandler", canvas));
        foreach (FieldInfo f in typeof(FTUEHandler).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            CanvasGroup g = f.GetValue(ftue) as CanvasGroup;
            if (g != null && g != ftue.ftueBlocker && g != ftue.carDealerPurchaseButtons && g != ftue.introSplashCanvasGroup)
            {
                g.alpha = 0f;
                g.gameObject.SetActive(false);
            }
        }
        ftue.ftueBlocker.blocksRaycasts = ftue.ftueBlocker.interactable = false;
        ftue.carDealerFreeButton.SetActive(false);
        ftue.carDealerFreeArrow.SetActive(false);
        return ftue;
    }

    // A card view as the card prefabs hold it: three rarity markers, a type sprite per card type, the progress bar.
    public static CardObject Card(string name, Transform parent)
    {
        // Fields set by hand come before Wire, so Wire only adds what is still null. The rarity
        // container holds Rarity0 to Rarity2, typeSprites holds type1 to type4, and the lock and
        // max-level markers start hidden.
        RectTransform card = Ui(name, parent);
        card.sizeDelta = new Vector2(200, 300);
        CardObject c = card.gameObject.AddComponent<CardObject>();
        c.canvasGroup = card.gameObject.AddComponent<CanvasGroup>();
        c.rarityContainerObject = Ui("rarityContainerObject", card).gameObject;
        for (int i = 0; i < 3; i++)
            Ui("Rarity" + i, c.rarityContainerObject.transform);
        c.typeSprites = Blanks("type", 4);
        c.progressBar = Wire(Ui<AdvancedProgressBar>("progressBar", card));
        c.progressArrowObject = Ui<Image>("progressArrowObject", card).gameObject;
        c.maxLevelObject = Ui("maxLevelObject", card).gameObject;
        c.maxLevelObject.SetActive(false);
        c.lockObject = Ui("lockObject", card).gameObject;
        c.lockObject.SetActive(false);
        return Wire(c);
    }

    /// <summary>
    /// A partial void method with no body anywhere in Scenes is removed together with its calls, so
    /// BuildGarage's calls do something only where another part of the class defines them.
    /// </summary>
    static partial void GarageOfE(Transform canvas);
    static partial void GarageOfI(Transform canvas);
    static partial void GarageOfL(Transform canvas);
    static partial void GarageOfM(Transform canvas);
}
