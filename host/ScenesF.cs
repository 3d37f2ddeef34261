/*
 * Builds the map scene where game modes are picked. It first makes sure the FSM object carries a
 * disabled state machine named PlayerSpawn. It then lays out a 12 by 12 map with a tilted camera
 * and a named empty anchor for each pin, plus a disabled screenshot camera and a player car far
 * off at (100, 0, 100). On the canvas, a SelectionHandler receives pin prefabs from Pin, blank
 * image sets, a details panel with two sliders, the leaderboards and the popups.
 * GameModeSelectionOfM adds its parts to the same canvas last, and PinName renames each pin at
 * Start from its type and tier.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Indexed by a pin's type number: type 0 gives Paycheck, 4 gives Daily and 7 gives
    /// Leaderboards.
    /// </summary>
    static readonly string[] pinTypes = { "Paycheck", "Ranking", "Gambling", "Tournament", "Daily", "Multiplayer", "SeasonInfo", "Leaderboards" };

    // The map scene: the 3-D city with its pin anchors and camera, the selection canvas with the pin prefabs and the
    // details panel, the leaderboards and season panels and the popups.
    static void BuildGameModeSelection()
    {
        Common();
        // GameObject.Find returns null if nothing is named FSM, so an object with that name must
        // already exist here.
        GameObject fsmObject = GameObject.Find("FSM");
        // The Any check stops a second PlayerSpawn machine from being added when one is already
        // present. The machine added here starts disabled.
        if (!fsmObject.GetComponents<PlayMakerFSM>().Any(f => f.FsmName == "PlayerSpawn"))
        {
            PlayMakerFSM spawnFsm = fsmObject.AddComponent<PlayMakerFSM>();
            spawnFsm.FsmName = "PlayerSpawn";
            spawnFsm.enabled = false;
        }

        GameObject map = Go("Map");
        map.AddComponent<BoxCollider>().size = new Vector3(12, 0.01f, 12);
        Transform cameraContainer = Go("CameraContainer", map.transform).transform;
        cameraContainer.localPosition = Vector3.up;
        Camera camera = Go("MapCamera", cameraContainer).AddComponent<Camera>();
        camera.gameObject.tag = "MainCamera";
        // The camera sits one unit above the map, tilted 35 degrees down and turned 180 degrees
        // about y.
        camera.transform.localRotation = Quaternion.Euler(35, 180, 0);
        Transform pins = Go("Pins", map.transform).transform;
        // Makes twenty anchors, Tier1S to Tier5Boss. Column j sets x = -2.4 + 1.6j and row i sets
        // z = 3.4 - 1.2i + 0.1j. For example, Tier2RR (i = 2, j = 1) sits at (-0.8, 0, 1.1).
        string[] tierPins = { "S", "RR", "GR", "Boss" };
        for (int i = 1; i <= 5; i++)
            for (int j = 0; j < 4; j++)
                Go("Tier" + i + tierPins[j], pins).transform.localPosition = new Vector3(-2.4f + 1.6f * j, 0, 3.4f - 1.2f * i + 0.1f * j);
        Go("MultiplayerSeasonInfo", pins).transform.localPosition = new Vector3(3, 0, 2.4f);
        Go("MultiplayerLeaderboards", pins).transform.localPosition = new Vector3(3, 0, 1.6f);
        // The five multiplayer race anchors run down the line x = 3, from z = 0.8 for tier 1 to z
        // = -2.8 for tier 5, below the season info and leaderboards anchors at 2.4 and 1.6.
        for (int i = 1; i <= 5; i++)
            Go("MultiplayerRaceTier" + i, pins).transform.localPosition = new Vector3(3, 0, 1.7f - 0.9f * i);
        // The daily race anchor is kept in a variable because the daily pin below is tied to it
        // directly.
        Transform dailyAnchor = Go("DailyRace", pins).transform;
        dailyAnchor.localPosition = new Vector3(0, 0, -3.6f);

        // The screenshot camera renders into a 256 by 256 texture with a 24-bit depth buffer and
        // starts disabled.
        Camera screenshot = Go("ScreenshotCamera_2").AddComponent<Camera>();
        screenshot.targetTexture = new RenderTexture(256, 256, 24);
        screenshot.enabled = false;
        GameObject spawn = Go("PlayerSpawn");
        // The spawn sits at (100, 0, 100), well away from the 12 by 12 map around the origin.
        spawn.transform.position = new Vector3(100, 0, 100);
        VehicleInformation car = Go("PlayerCar", spawn.transform).AddComponent<VehicleInformation>();
        car.bodyMeshRenderer = Go("Body", car.transform).AddComponent<MeshRenderer>();
        Go("groundAlignedPlane", car.transform);

        RectTransform canvas = Canvas("GameModeSelectionCanvas");
        PlayMakerFSM controller = Fsm("GameModeSelectionFSM");
        FTUEHandler ftue = Wire(Ui<FTUEHandler>("FTUEHandler", canvas));
        ftue.dimBackground.gameObject.SetActive(false);
        ftue.raceButton.gameObject.SetActive(false);

        // The handler's size is copied from the canvas's sizeDelta at build time.
        SelectionHandler sh = Ui<SelectionHandler>("SelectionHandler", canvas);
        ((RectTransform)sh.transform).sizeDelta = canvas.sizeDelta;
        sh.controllerFSM = controller;
        sh.pinContainer = Ui("PinContainer", sh.transform);
        // The pin prefabs live under an inactive PinPrefabs object. Each prefab is inactive in the
        // hierarchy even though Pin leaves the pin itself active.
        GameObject prefabs = Go("PinPrefabs");
        prefabs.SetActive(false);
        sh.selectionPinPrefab = Pin("SelectionPin", prefabs.transform);
        sh.tournamentPinPrefab = Pin("TournamentPin", prefabs.transform);
        sh.multiplayerSeasonInfoPinPrefab = Pin("SeasonInfoPin", prefabs.transform);
        sh.multiplayerLeaderboardsPinPrefab = Pin("LeaderboardsPin", prefabs.transform);
        sh.multiplayerRacePinPrefab = Pin("MultiplayerRacePin", prefabs.transform);
        // The daily pin is the exception. It is built directly in the pin container, bound to the
        // DailyRace anchor, and hidden by itself because its parent is active.
        sh.dailyRacePinPrefab = Pin("DailyRacePin", sh.pinContainer);
        sh.dailyRacePinPrefab.GetComponent<SelectionPinObject>().attachedMapPinTransform = dailyAnchor;
        sh.dailyRacePinPrefab.SetActive(false);
        sh.gameModeSprites = Blanks("gameMode", 20);
        sh.tierImages = Blanks("tier", 5);
        sh.multiplayerTierImages = Blanks("multiplayerTier", 5);
        sh.multiplayerSeasonImages = Blanks("season", 10);
        sh.multiplayerLeagueImages = Blanks("league", 5);
        sh.detailsTransform = Ui("Details", sh.transform);
        sh.paycheckSlider = Ui<Slider>("PaycheckSlider", sh.detailsTransform);
        sh.bettingSlider = Ui<Slider>("BettingSlider", sh.detailsTransform);
        // These three buttons are created only as children of the handler; no reference to them is
        // kept here.
        foreach (string child in new[] { "ChatContainer", "BackButton", "RaceButton" })
            Ui<Button>(child, sh.transform);
        // blockerObject and ftueCutSceneButtonCG are touched only after Wire(sh).
        Wire(sh);
        sh.blockerObject.SetActive(false);
        sh.ftueCutSceneButtonCG.alpha = 0;
        TopBar(canvas);

        // The leaderboards start with an empty entry array and hidden. GameModeSelectionOfM later
        // finds this object by name on the canvas and fills its entries.
        LeaderboardsHandler boards = Wire(Ui<LeaderboardsHandler>("LeaderboardsHandler", canvas));
        boards.entries = new LeaderboardsEntry[0];
        boards.gameObject.SetActive(false);
        sh.leaderboardsHandler = boards;

        // The casts on the popup set's members throw InvalidCastException if those popups are of
        // another type.
        PopupHandler popups = Popups(canvas);
        sh.seasonInfoHandler = popups.seasonInfoHandler;
        sh.popupMultiplayerSearch = (PopupMultiplayerSearch)popups.multiplayerSearchPopup;
        sh.seasonRewardPopup = (PopupSeasonReward)Popup("seasonRewardPopup", typeof(PopupSeasonReward), popups.transform);
        // Called last, so the leaderboards handler already sits on the canvas for it to find.
        GameModeSelectionOfM(canvas);
    }

    /// <summary>
    /// This is a partial method declaration; ScenesM supplies its body.
    /// </summary>
    static partial void GameModeSelectionOfM(Transform canvas);

    /// <summary>
    /// The progress bar is made and wired before the pin itself is wired. The ftueArrow is used
    /// only after Wire(p), which gives it a CanvasGroup and hides it.
    /// </summary>
    static GameObject Pin(string name, Transform parent)
    {
        RectTransform pin = Ui(name, parent);
        SelectionPinObject p = pin.gameObject.AddComponent<SelectionPinObject>();
        pin.gameObject.AddComponent<PinName>();
        p.progressBar = Wire(Ui<AdvancedProgressBar>("progressBar", pin));
        Wire(p);
        p.ftueArrow.AddComponent<CanvasGroup>();
        p.ftueArrow.SetActive(false);
        return pin.gameObject;
    }

    // Names each pin on the map after its type and tier (e.g. "GamblingPin2", "DailyPin"), so a command can pick it.
    class PinName : MonoBehaviour
    {
        /// <summary>
        /// The tier is appended only when it is above 0 and the type is not 4. For example, type 1
        /// with tier 5 gives "RankingPin5" and type 0 with tier 0 gives "PaycheckPin". A type
        /// outside 0 to 7 throws an index error.
        /// </summary>
        void Start()
        {
            SelectionPinObject p = GetComponent<SelectionPinObject>();
            name = pinTypes[p.type] + "Pin" + (p.tier > 0 && p.type != 4 ? p.tier.ToString() : "");
        }
    }
}
