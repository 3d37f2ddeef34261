/*
 * Builds the shop with three pages, adds the weekend bundle to the Garage, and builds the
 * tournament scene. StorePage makes each page with its type, its number format, the shared fade
 * overlay and the top bar texts it updates. It fills the page with wired entries named by type and
 * index. The bundle gets a hidden image and a hidden saving image per bundle name, plus its own
 * fade overlay. The tournament scene adds a disabled OpponentSpawn state machine if one is absent,
 * then gives its handler bracket entries for three rounds, three buttons, the top bar's experience
 * fill and tier flags.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Issue L: the store pages, the weekend bundle in the Garage and the special offer popup. Issue K: the tournament.
public static partial class Scenes
{
    static void BuildIAPShop()
    {
        Common();
        RectTransform canvas = Canvas("IAPStoreCanvas");
        RectTransform bar = TopBar(canvas);
        CanvasGroup overlay = Overlay(canvas);
        // {0:n0} shows cash with group separators and no decimals; for example, 12500 becomes
        // 12,500 under an en-US style culture. Gold and keys show the plain number.
        StorePage(IAPStoreHandler.StoreType.Cash, 6, "{0:n0}", canvas, overlay, bar.Find("Money/CashText"));
        StorePage(IAPStoreHandler.StoreType.Gold, 6, "{0}", canvas, overlay, bar.Find("Money/GoldText"));
        // Keys update three texts, Keys (1) to Keys (3), under the top bar. A path that Find can't
        // match gives null, and GetComponent on that null in StorePage throws.
        StorePage(IAPStoreHandler.StoreType.Keys, 3, "{0}", canvas, overlay,
            Enumerable.Range(1, 3).Select(i => bar.Find("Key Center/Keys/Keys (" + i + ")/Text")).ToArray());
    }

    /// <summary>
    /// One overlay, transparent at first, is shared by all three pages as their fade group.
    /// </summary>
    static CanvasGroup Overlay(Transform canvas)
    {
        CanvasGroup overlay = Ui<CanvasGroup>("Overlay", canvas);
        overlay.alpha = 0;
        return overlay;
    }

    static void StorePage(IAPStoreHandler.StoreType type, int rows, string format, Transform canvas, CanvasGroup overlay, params Transform[] counters)
    {
        // Page names come from the enum value, for example CashStore. Entries are named in lower
        // case, cashIAD1 up to cashIAD6, and each is wired after its BuyButton exists.
        IAPStoreHandler page = Ui<IAPStoreHandler>(type + "Store", canvas);
        page.storeType = type;
        page.formatString = format;
        page.fadeCanvasGroup = overlay;
        page.relatedTopBarNumberText = counters.Select(t => t.GetComponent<Text>()).ToArray();
        page.entries = Enumerable.Range(1, rows).Select(i =>
        {
            IAPStoreEntry entry = Ui<IAPStoreEntry>(type.ToString().ToLower() + "IAD" + i, page.transform);
            Ui<Button>("BuyButton", entry.transform);
            return Wire(entry);
        }).ToArray();
    }

    static partial void GarageOfL(Transform canvas)
    {
        BundleOffers offer = Ui<BundleOffers>("BundleOffers", canvas);
        offer.bundleNames = new[] { "starterPack", "goldDigger", "moneyTalks", "megaBundle" };
        // The images and saving images are built in the same order as the names, so index i of
        // each array belongs to bundleNames[i].
        offer.bundleImages = offer.bundleNames.Select(n => Hidden(n + "Image", offer.transform)).ToArray();
        offer.bundleSavingImages = offer.bundleNames.Select(n => Hidden(n + "Saving", offer.transform)).ToArray();
        offer.ownCanvasGroup = offer.gameObject.AddComponent<CanvasGroup>();
        // The bundle's fade group is an Overlay of its own on the Garage canvas.
        offer.fadeCanvasGroup = Overlay(canvas);
        Wire(offer);
    }

    static GameObject Hidden(string name, Transform parent)
    {
        GameObject go = Ui<Image>(name, parent).gameObject;
        go.SetActive(false);
        return go;
    }

    static void BuildTournamentHandler()
    {
        Common();
        GameObject fsm = GameObject.Find("FSM");
        // As in the map scene, this state machine is added only once and starts disabled.
        if (!fsm.GetComponents<PlayMakerFSM>().Any(f => f.FsmName == "OpponentSpawn"))
        {
            PlayMakerFSM spawn = fsm.AddComponent<PlayMakerFSM>();
            spawn.FsmName = "OpponentSpawn";
            spawn.enabled = false;
        }
        RectTransform canvas = Canvas("TournamentCanvas");
        RectTransform bar = TopBar(canvas);
        // The fill sits four levels deep under the top bar, at
        // Health/Progress/ProgressBarPadding/ProgressBarFill, and becomes the handler's experience
        // bar.
        RectTransform fill = Ui("ProgressBarFill", Ui("ProgressBarPadding", Ui("Progress", Ui("Health", bar))));
        TournamentHandler t = Ui<TournamentHandler>("TournamentHandler", canvas);
        t.gameObject.AddComponent<PlayMakerFSM>();
        // Bracket sizes halve each round, 8, 4 and 2, giving entries named QuaterFinal1 to
        // QuaterFinal8, SemiFinal1 to SemiFinal4, and Final1 and Final2.
        t.quaterFinalEntries = Entries("QuaterFinal", 8, t.transform);
        t.semiFinalEntries = Entries("SemiFinal", 4, t.transform);
        t.finalEntries = Entries("Final", 2, t.transform);
        t.previousButtonObject = TournamentButton("previousButtonObject", t.transform);
        t.nextButtonObject = TournamentButton("nextButtonObject", t.transform);
        // Only the next button starts hidden.
        t.nextButtonObject.SetActive(false);
        t.raceButtonObject = TournamentButton("raceButtonObject", t.transform);
        t.expBarRectTransform = fill;
        t.loserParticles = Go("LoserParticles");
        t.loserParticles.SetActive(false);
        t.flags = Blanks("flagTier", 5);
        Wire(t);
        Popups(canvas);
    }

    static TournamentEntry[] Entries(string round, int n, Transform parent)
    {
        // Each entry's loser mark and inner avatar start hidden, and the entry is wired only after
        // both exist.
        return Enumerable.Range(1, n).Select(i =>
        {
            TournamentEntry e = Ui<TournamentEntry>(round + i, parent);
            e.loserMark = Ui<CanvasGroup>("loserMark", e.transform).gameObject;
            e.loserMark.SetActive(false);
            e.innerAvatar = Ui<Image>("innerAvatar", e.transform);
            e.innerAvatar.gameObject.SetActive(false);
            return Wire(e);
        }).ToArray();
    }

    static GameObject TournamentButton(string name, Transform parent)
    {
        // Each button gets an Image and a Text child.
        GameObject button = Ui<Button>(name, parent).gameObject;
        Ui<Image>("Image", button.transform);
        Ui<Text>("Text", button.transform);
        return button;
    }
}
