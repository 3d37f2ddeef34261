/*
 * Runs a map-based game mode selection screen. Start builds UI pins for every unlocked tier's four
 * race types, then a daily race pin and, when season data exists, a season-info pin, a
 * leaderboards pin and five multiplayer tier pins, each tied to a 3D map marker. LateUpdate eases
 * a camera rig toward moveToPosition, applies pinch and scroll zoom, and re-projects every pin
 * onto the screen each frame; the drag callbacks and Select change that target. Selecting a pin
 * saves its id, pushes tier and progress values into a PlayMaker FSM and sends it a mode event,
 * while bet and paycheck choices are kept per tier in encrypted ES2 tags. A saved ftue_state
 * number and a cutscene flag decide at Start which pins are built, animated or pointed at, and
 * several methods advance that state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Google2u;

/// <summary>
/// The drag interfaces let dragging anywhere on this object pan the map camera. The flags
/// disableInput and disableZoom switch panning and zooming off during tutorial flows.
/// </summary>
public class SelectionHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
  /// <summary>
  /// The four race types of a tier all use this prefab except the tournament, which uses
  /// tournamentPinPrefab. The daily pin uses dailyRacePinPrefab directly, without instantiating it.
  /// </summary>
  public GameObject selectionPinPrefab;
  public GameObject tournamentPinPrefab;
  public GameObject dailyRacePinPrefab;
  public GameObject multiplayerSeasonInfoPinPrefab;
  public GameObject multiplayerLeaderboardsPinPrefab;
  public GameObject multiplayerRacePinPrefab;

  /// <summary>
  /// Parent of all created pins. Start reorders its children by map depth, so their sibling order
  /// is not their order in selectionPins.
  /// </summary>
  public Transform pinContainer;

  /// <summary>
  /// Receives every mode, race and cutscene event this class sends, and also holds the currentTier,
  /// nextTier, playerRank and playerDailyProgress variables that ShowDetails writes.
  /// </summary>
  public PlayMakerFSM controllerFSM;

  /// <summary>
  /// Slid horizontally between x = -40, used when a pin's details are shown, and x = 460, used when
  /// they are hidden. Only the y of its anchored position is preserved.
  /// </summary>
  public RectTransform detailsTransform;

  /// <summary>
  /// Indexed as (tier-1)*4 plus an offset per type: gambling +0, ranking +1, paycheck +2,
  /// tournament +3. Tier 2 paycheck therefore uses entry 6.
  /// </summary>
  public Sprite[] gameModeSprites;

  /// <summary>
  /// Indexed by tier-1, one entry per tournament tier.
  /// </summary>
  public Sprite[] tierImages;
  public Sprite[] multiplayerTierImages;
  public Sprite[] multiplayerSeasonImages;
  public Sprite[] multiplayerLeagueImages;

  /// <summary>
  /// Set from selectedPaycheckPerTier or selectedBetPerTier when a pin's details are shown, so each
  /// slider reopens at that tier's saved choice.
  /// </summary>
  public Slider paycheckSlider;
  public Slider bettingSlider;

  /// <summary>
  /// Activated while an invited multiplayer match is being authenticated and searched from Start.
  /// </summary>
  public GameObject blockerObject;

  public RectTransform ftueCutSceneCharacter;
  public RectTransform ftueCutSceneBottomText;
  public Text ftueCutSceneDescription;

  public CanvasGroup ftueCutSceneButtonCG;

  public LeaderboardsHandler leaderboardsHandler;
  public SeasonInfoHandler seasonInfoHandler;
  public PopupSeasonReward seasonRewardPopup;
  public PopupMultiplayerSearch popupMultiplayerSearch;

  /// <summary>
  /// Assigned in Start from the scene object named CameraContainer. LateUpdate writes its local
  /// position every frame, and its parent holds the Pins markers.
  /// </summary>
  private Transform cameraContainerTransform;
  private Camera controllerCamera;

  /// <summary>
  /// Target local position for the camera rig. LateUpdate moves the rig 10% of the remaining
  /// distance toward it each frame and clamps the result, but the target itself is never clamped.
  /// </summary>
  private Vector3 moveToPosition;

  /// <summary>
  /// Distance of the camera from the rig along its tilted axis. It stays within 0.35 to 3.5 and
  /// also scales the pins and narrows the pan limits.
  /// </summary>
  private float zoomDistance = 2.0f;

  /// <summary>
  /// Last world point hit under the pointer during a drag. LateUpdate shifts it by the rig's own
  /// movement so that only finger motion moves the target.
  /// </summary>
  private Vector3 lastDragPosition;

  /// <summary>
  /// Indexed by zero-based tier. Values 0, 1 and 2 pick the Easy, Medium and Hard rows; any other
  /// value makes the reward lookup log an error and return 0.
  /// </summary>
  private int[] selectedBetPerTier = new int[5];
  private int[] selectedPaycheckPerTier = new int[5];

  /// <summary>
  /// Blocks pinch and scroll zoom only. Dragging is governed separately by disableInput.
  /// </summary>
  private bool disableZoom = false;

  /// <summary>
  /// Pin type codes. A tier pin's id is (tier-1)*4 plus its type, and because Start appends pins in
  /// this order, the id equals its index in selectionPins. Tier 3 gambling, for example, is id 10.
  /// </summary>
  private const int IDPAYCHECK = 0;
  private const int IDRANKINGRACE = 1;
  private const int IDGAMBLING = 2;
  private const int IDTOURNEY = 3;
  private const int IDDAILY = 4;
  private const int IDMULTIPLAYER = 5;
  private const int IDSEASONINFO = 6;
  private const int IDLEADERBOARDS = 7;

  /// <summary>
  /// Filled once by Start in creation order: four pins per tier, then daily, season info,
  /// leaderboards and multiplayer tiers 1 to 5. Several methods index it directly by these
  /// positions.
  /// </summary>
  List<SelectionPinObject> selectionPins;

  /// <summary>
  /// Null until a pin is selected or a saved selection is restored; Deselect clears it again.
  /// DoMultiplayerSearch reads its tier, so it needs a selection.
  /// </summary>
  SelectionPinObject selectedPin;

  private bool disableInput;

  /// <summary>
  /// Step of the game mode cutscene: 0 while tiers are revealed, 1 during the multiplayer reveal, 2
  /// after it. FTUECutsceneContinue branches on it.
  /// </summary>
  private int FTUECutsceneState;

  /// <summary>
  /// tier is zero-based here, so the row name uses tier+1. Tier index 1 with bet choice 2 reads the
  /// row gamblingRaceTier2BetHard. Callers display twice this value.
  /// </summary>
  private int GamblingRaceReward(int tier)
  {
    switch (selectedBetPerTier[tier])
    {
      case 0:
        // Each branch looks up the Data object and its settings component again; a missing row or
        // object throws here.
        return GameObject.Find("Data").GetComponent<GameModeSettings>().GetRow("gamblingRaceTier"+(tier+1)+"BetEasy")._Value;
      case 1:
        return GameObject.Find("Data").GetComponent<GameModeSettings>().GetRow("gamblingRaceTier"+(tier+1)+"BetMedium")._Value;
      case 2:
        return GameObject.Find("Data").GetComponent<GameModeSettings>().GetRow("gamblingRaceTier"+(tier+1)+"BetHard")._Value;
      default:
        Debug.LogError("Invalid selected bet per tier - "+selectedBetPerTier[tier]+" in tier "+tier);
        return 0;
    }
    
  }

  /// <summary>
  /// Same lookup scheme as GamblingRaceReward, using the Reward rows. Tier index 0 with choice 1
  /// reads paycheckRaceTier1RewardMedium.
  /// </summary>
  private int PaycheckRaceReward(int tier)
  {
    switch (selectedPaycheckPerTier[tier])
    {
      case 0:
        return GameObject.Find("Data").GetComponent<GameModeSettings>().GetRow("paycheckRaceTier"+(tier+1)+"RewardEasy")._Value;
      case 1:
        return GameObject.Find("Data").GetComponent<GameModeSettings>().GetRow("paycheckRaceTier"+(tier+1)+"RewardMedium")._Value;
      case 2:
        return GameObject.Find("Data").GetComponent<GameModeSettings>().GetRow("paycheckRaceTier"+(tier+1)+"RewardHard")._Value;
      default:
        Debug.LogError("Invalid selected paycheck type per tier - "+selectedPaycheckPerTier[tier]+" in tier "+tier);
        return 0;
    }
  }

  /// <summary>
  /// With either true, the result is rounded up to whole hours, or to whole minutes when there is
  /// less than an hour. 5400 s gives "2 H" and 90 s gives "2 MIN"; exactly 3600 s gets a minute
  /// added and gives "2 H". With either false, TotalHours is used so hours above 24 do not wrap:
  /// 90000 s gives "25:00:00".
  /// </summary>
  private string FormatTimeString(int seconds, bool either)
  {
    // Cooldowns passed in are the difference between a saved end time and Timestamp. For example,
    // 7200 s gives Hours 2, so the rounded form is "2 H".
    System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);
    if (either)
    {
      if (time.TotalMinutes == 60)
      {
        time = time.Add(new System.TimeSpan(0, 1, 0));
      }
      if (time.Hours > 0)
      {
        return Mathf.CeilToInt((float)time.TotalHours).ToString()+" H";
      }
      else
      {
        return Mathf.CeilToInt((float)time.TotalMinutes).ToString()+" MIN";
      }
    }
    else
    {
      return string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours,time.Minutes, time.Seconds);
    }
  }

  /// <summary>
  /// Picks the largest unit whose total stays under its threshold and prints only that unit's
  /// component, truncating the rest. 90 minutes left gives "1 HOUR(S)" and 36 hours gives "1
  /// DAY(S)". Once endTime has passed, the span is negative and the first branch prints a negative
  /// seconds count.
  /// </summary>
  public static string FormatSeasonTimeString(System.DateTime endTime)
  {
    System.TimeSpan time = endTime.Subtract(System.DateTime.UtcNow);
    if (time.TotalSeconds < 60)
    {
      return time.Seconds+" SECOND(S)";
    }
    else if (time.TotalMinutes < 60)
    {
      return time.Minutes+" MINUTE(S)";
    }
    else if (time.TotalHours < 24)
    {
      return time.Hours+" HOUR(S)";
    }
    else
    {
      return time.Days+" DAY(S)";
    }
  }

  /// <summary>
  /// Whole seconds since 1970-01-01 UTC. Saved cooldown tags are compared against this value.
  /// </summary>
  private int Timestamp()
  {
    var epoch = new System.DateTime(1970, 1, 1);
    var timestamp = (int) (System.DateTime.Now.ToUniversalTime() - epoch).TotalSeconds;
    return timestamp;
  }

  /// <summary>
  /// Picks a random opponent row of the tier whose position lies in the inclusive range. If none
  /// match, it picks a random row of that tier; if the tier has no rows, it returns the table's
  /// first row. Start passes the player's saved rank as both bounds to price the ranking pin.
  /// </summary>
  private Google2u.OpponentsRow SelectPlayerByRank(int minRank, int maxRank, int tier)
  {
    var data = GameObject.Find("Data").GetComponent<Google2u.Opponents>();

    List<Google2u.OpponentsRow> possiblePlayers = new List<Google2u.OpponentsRow>();

    foreach (var rowName in data.rowNames)
    {
        Google2u.OpponentsRow row = data.GetRow(rowName);
        if (row._Tier == tier && row._Position >= minRank && row._Position <= maxRank)
        {
            possiblePlayers.Add(row);
        }
    }

    if (possiblePlayers.Count > 0)
    {
        return possiblePlayers[Random.Range(0, possiblePlayers.Count)];
    }

    // possiblePlayers is still empty at this point, because the first pass returned whenever it
    // found anything.
    foreach (var rowName in data.rowNames)
    {
        Google2u.OpponentsRow row = data.GetRow(rowName);
        if (row._Tier == tier)
        {
            possiblePlayers.Add(row);
        }
    }

    if (possiblePlayers.Count > 0)
    {
        return possiblePlayers[Random.Range(0, possiblePlayers.Count)];
    }

    return data.Rows[0];
  }

  /// <summary>
  /// Captures the screenshot camera's render texture into a PNG named after the PlayMaker global
  /// PlayerVehicleName, then sends STARTFTUERACE. The camera is enabled first and the readback
  /// waits a frame and then for end of frame, so that its texture has been rendered.
  /// </summary>
  private IEnumerator TakeScreenshot()
  {
    GameObject.Find("ScreenshotCamera_2").GetComponent<Camera>().enabled = true;

    yield return null;
    yield return new WaitForEndOfFrame();
    GameObject.Find("PlayerSpawn").GetComponentInChildren<VehicleInformation>().overWriteCameraTransform = GameObject.Find("ScreenshotCamera_2").transform;

    // Cache value of RenderTexture.active, and set it to the RenderTexture camera is set to render to.
    RenderTexture oldTex = RenderTexture.active;
    // ReadPixels copies from whatever RenderTexture.active is, so it must point at the camera's
    // target texture before the read. It is restored afterwards so other rendering is not left
    // reading this texture.
    RenderTexture.active = GameObject.Find("ScreenshotCamera_2").GetComponent<Camera>().targetTexture;

    // Construct a Texture2D and read active RenderTexture into it.
    Texture2D tex = new Texture2D(RenderTexture.active.width, RenderTexture.active.height);
    tex.ReadPixels(new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height), 0, 0);
    // Apply uploads the read pixels to the texture before it is saved.
    tex.Apply();

    ES2.SaveImage(tex,PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName").Value+"UserImage.png");

    RenderTexture.active = oldTex;

    GameObject.Find("ScreenshotCamera_2").GetComponent<Camera>().enabled = false;

    // The FSM starts the first race only after the image has been saved and the camera turned off.
    controllerFSM.SendEvent("STARTFTUERACE");
  }

  /// <summary>
  /// Popup callback. The button number is ignored, so any button starts the screenshot and, through
  /// it, the first race.
  /// </summary>
  private void LoadFirstFTUERace(int num)
  {
    AudioSystem.Play("buttonTapPositive");

      StartCoroutine(TakeScreenshot());

  }

  /// <summary>
  /// Waits one frame, then fades in a full-screen black overlay over 0.3 s before loading the
  /// Garage scene, so the scene change happens behind a black screen.
  /// </summary>
  private IEnumerator LoadGarage()
  {
    yield return null;

    GameObject overlayObj = new GameObject();

    // Parented beside the popup handler and moved to the last sibling, so it draws over that
    // canvas's other children.
    overlayObj.transform.SetParent(PopupHandler.singleton.transform.parent);
    overlayObj.transform.SetAsLastSibling();

    // Adding an Image gives the new object a RectTransform, which the next line relies on. Anchors
    // 0 to 1 with zero offsets stretch it over the whole parent.
    overlayObj.AddComponent<Image>().color = Color.black;
    RectTransform rt = overlayObj.GetComponent<RectTransform>();
    rt.anchorMin = Vector2.zero;
    rt.anchorMax = Vector2.one;
    rt.anchoredPosition = Vector2.zero;
    rt.offsetMin = Vector2.zero;
    rt.offsetMax = Vector2.zero;

    CanvasGroup overlayCG = overlayObj.AddComponent<CanvasGroup>();
    overlayCG.alpha = 0.0f;
    overlayCG.gameObject.SetActive(true);
    UIAnimation.AddAlphaAnimation(overlayCG,Time.time,0.3f,1.0f,EaseType.LinearEasing);

    yield return new WaitForSeconds(0.3f);

    SceneManager.LoadScene("Garage");
  }

  /// <summary>
  /// Button 1 continues the tutorial into the first race. Any other button loads the cloud values
  /// and, once they arrive, fades to the Garage.
  /// </summary>
  private void CloudProgressEvent(int num)
  {
    if (num == 1)
    {
      FTUEHandler.ShowManagerPopup("ftueFirstRaceTitle","ftueFirstRaceContent","ftueFirstRaceButton",0.75f,LoadFirstFTUERace);
    }
    else
    {
      SocialHandler.LoadAllCloudValues(delegate() {
        StartCoroutine(LoadGarage());
      });
    }
  }

  /// <summary>
  /// Delays the first-race popup by one frame after Start reaches the first tutorial branch.
  /// </summary>
  private IEnumerator WaitForNameSelect()
  {
    yield return null;

    FTUEHandler.ShowManagerPopup("ftueFirstRaceTitle","ftueFirstRaceContent","ftueFirstRaceButton",0.75f,LoadFirstFTUERace);
  }

  /// <summary>
  /// Animates in the pins that match. Tournament pins of the tier are always included; multiplayer,
  /// season-info and leaderboard pins only when multiplayer is set; daily only when daily is set;
  /// and the tier's paycheck, ranking and gambling pins only when nontournament is set. It does not
  /// hide the pins that do not match.
  /// </summary>
  private void MakeVisible(int tier, bool nontournament, bool multiplayer, bool daily)
  {
    foreach (SelectionPinObject pin in selectionPins)
    {
      if (pin.type == IDTOURNEY && pin.tier == tier)
      {
        pin.AnimateIn(0.5f);
      }
      else if ((pin.type == IDMULTIPLAYER || pin.type == IDSEASONINFO || pin.type == IDLEADERBOARDS) && multiplayer)
      {
        // Season-info and leaderboard pins have tier 0, so they get 0.5. Multiplayer tier 5 gets
        // 0.5 + 0.4*5 = 2.5, which staggers the five tiers.
        pin.AnimateIn(0.5f + 0.4f * pin.tier);
      }
      else if (pin.type == IDDAILY && daily)
      {
        pin.AnimateIn(0.5f);
      }
      else if ((pin.type == IDRANKINGRACE || pin.type == IDPAYCHECK || pin.type == IDGAMBLING) && nontournament && pin.tier == tier)
      {
        pin.AnimateIn(0.5f);
      }
    }
  }

  /// <summary>
  /// Button handler for the cutscene. Step 0 starts the multiplayer reveal, which itself sets step
  /// 1. Step 1 moves to step 2 and returns the camera to tier 1's tournament. Step 2 clears the
  /// saved cutscene flag and returns to the previous FSM state.
  /// </summary>
  public void FTUECutsceneContinue()
  {
    AudioSystem.Play("buttonTapPositive");

    switch (FTUECutsceneState)
    {
      case 0:
        StartCoroutine(FTUECutSceneMultiplayer());
        break;
      case 1:
        FTUECutsceneState = 2;
        // Index 3 (IDTOURNEY) is tier 1's tournament pin. The z offset 0.7 - zoomDistance*0.35 is
        // 0 at the default zoom of 2.
        moveToPosition = selectionPins[IDTOURNEY].attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);
        ftueCutSceneDescription.text = Localization.GetString("FTUECutSceneGMFinishedDescription");
        break;
      case 2:
        FTUEHandler.Save<bool>("FTUEDisplayGameModeCutscene",false);
        controllerFSM.SendEvent("SHOWPREVIOUS");
        break;
    }
  }

  /// <summary>
  /// Reveals the map tier by tier. It first pans to tier 1's tournament, showing its other modes
  /// and the daily pin, then every 2 s pans to the next tier's tournament and reveals only that
  /// pin. About 9 s after starting, it fades the continue button in.
  /// </summary>
  private IEnumerator FTUECutSceneStart()
  {
    FTUECutsceneState = 0;

    moveToPosition = selectionPins[IDTOURNEY].attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);
    MakeVisible(1,true,false,true);

    yield return new WaitForSeconds(0.5f);

    UIAnimation.AddPivot(ftueCutSceneCharacter,0.5f,new Vector2(0,0),EaseType.AppleEasing);
    UIAnimation.AddPivot(ftueCutSceneBottomText,0.5f,new Vector2(0.5f,0),EaseType.AppleEasing);

    ftueCutSceneDescription.text = Localization.GetString("FTUECutSceneGMTournamentDescription");

    yield return new WaitForSeconds(2.0f);

    // Adding 4 per tier steps to the same type in the next tier: 7, 11, 15 and 19 are the
    // tournament pins of tiers 2 to 5. This requires all five tiers to have been built, which the
    // cutscene setup forces.
    moveToPosition = selectionPins[4+IDTOURNEY].attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);
    MakeVisible(2,false,false,false);

    yield return new WaitForSeconds(2.0f);

    moveToPosition = selectionPins[8+IDTOURNEY].attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);
    MakeVisible(3,false,false,false);

    yield return new WaitForSeconds(2.0f);

    moveToPosition = selectionPins[12+IDTOURNEY].attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);
    MakeVisible(4,false,false,false);

    yield return new WaitForSeconds(2.0f);

    moveToPosition = selectionPins[16+IDTOURNEY].attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);
    MakeVisible(5,false,false,false);

    yield return new WaitForSeconds(0.5f);
    UIAnimation.AddAlphaAnimation(ftueCutSceneButtonCG,Time.time,0.5f,1.0f,EaseType.LinearEasing);
  }

  /// <summary>
  /// Sets step 1 and hides the continue button while the camera pans to the multiplayer area. The
  /// button fades back in 3.5 s later, so it cannot be pressed again mid-pan.
  /// </summary>
  private IEnumerator FTUECutSceneMultiplayer()
  {
    FTUECutsceneState = 1;

    UIAnimation.AddAlphaAnimation(ftueCutSceneButtonCG,Time.time,0.5f,0.0f,EaseType.LinearEasing);

    // With five tiers built, index 21 is the season-info pin: 20 tier pins, daily at 20, season
    // info at 21.
    moveToPosition = selectionPins[21].attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);
    MakeVisible(1,false,true, false);
    ftueCutSceneDescription.text = Localization.GetString("FTUECutSceneGMMultiplayerDescription");

    yield return new WaitForSeconds(3.5f);

    UIAnimation.AddAlphaAnimation(ftueCutSceneButtonCG,Time.time,0.5f,1.0f,EaseType.LinearEasing);
  }

  /// <summary>
  /// Runs as a coroutine. It prepares the camera and reads saved progress, then, depending on the
  /// cutscene flag and ftue_state, sets up a tutorial and either ends early or limits what is
  /// built. Next it creates the pins, sorts them by map depth, places the camera, restores a saved
  /// selection, and handles a pending season reward and an invited multiplayer match.
  /// </summary>
  private IEnumerator Start()
    {

      // Every encrypted read and write in this class builds settings like these, so tags saved
      // with them can only be read back with the same settings.
      ES2Settings settings = new ES2Settings();
      settings.encrypt = true;
      settings.encryptionPassword = "YOUR_ES2_ENCRYPTION_PASSWORD";

      cameraContainerTransform = GameObject.Find("CameraContainer").transform;
      controllerCamera = cameraContainerTransform.GetComponentInChildren<Camera>();
      moveToPosition = cameraContainerTransform.localPosition;

      // Rotating up by 55 degrees about x gives roughly (0, 0.574, 0.819) per unit of zoom, so at
      // zoom 2 the camera sits about (0, 1.15, 1.64) from the rig.
      controllerCamera.transform.localPosition = Quaternion.Euler(new Vector3(55,0,0))*Vector3.up*zoomDistance;

      // 25 is only an initial capacity: five tiers of four pins, a daily pin, two multiplayer info
      // pins and five multiplayer tiers come to 28.
      selectionPins = new List<SelectionPinObject>(25);

      // Number of tiers whose four pins are built, defaulting to 1 when nothing is saved. The
      // tutorial branches below overwrite it.
      int unlockedTiers = ES2.Exists("defaultFile.txt?tag=playerUnlockedTier") ? ES2.Load<int>("defaultFile.txt?tag=playerUnlockedTier",settings) : 1;

      // Read and then cleared, so the newest-tier reveal animation plays on one visit only.
      bool animateNewest = PlayMakerGlobals.Instance.Variables.FindFsmBool("animateLastTier").Value;
      PlayMakerGlobals.Instance.Variables.FindFsmBool("animateLastTier").Value = false;

      // Index in selectionPins of the pin the tutorial points at; -1 means no target. Because ids
      // equal indices, it is compared against pin ids.
      int ftueMoveToNum = -1;

      // The limit at or above which all four pins of the newest tier animate. limitedDisplay
      // values below it animate only the pin whose type is limitedDisplay-1, and also choose the
      // camera target.
      const int lastDisplay = 6;

      int limitedDisplay = 9;

      bool FTUEKeepIconsHidden = false;

      // Game mode cutscene: all five tiers are built but left invisible with input and zoom off,
      // and a popup starts FTUECutSceneStart whichever button is pressed.
      if (FTUEHandler.Load<bool>("FTUEDisplayGameModeCutscene",false))
      {
        disableZoom = true;
        disableInput = true;

        // Found by name, so this needs an active object called TopBar in the scene.
        // GameObject.Find returns null for inactive objects, and the call would then throw.
        GameObject.Find("TopBar").SetActive(false);

        transform.Find("ChatContainer").gameObject.SetActive(false);
        transform.Find("BackButton").gameObject.SetActive(false);
        transform.Find("RaceButton").gameObject.SetActive(false);
        // Parks the details panel at the hidden x position.
        detailsTransform.anchoredPosition = new Vector2(460,detailsTransform.anchoredPosition.y);

        FTUEKeepIconsHidden = true;

        unlockedTiers = 5;

        FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
        FTUEHandler.singleton.dimBackground.alpha = 1.0f;

        FTUEHandler.ShowManagerPopup("FTUECutScene2Title","FTUECutScene2Content","FTUECutScene2Button",0.5f,delegate(int num) {
          if (num == 1)
          {
            AudioSystem.Play("buttonTapPositive");
          }

          StartCoroutine(FTUECutSceneStart());
        });

        // An empty season info is created so the multiplayer pins get built for the reveal.
        if (FirebaseHandler.ThisSeasonInfo == null)
        {
          FirebaseHandler.ThisSeasonInfo = new FirebaseHandler.SeasonInfo();
        }
      }
      else
      {
        // Before ftue_state 2: preset the first race and its opponent, set up the player's car,
        // then stop without building any pins.
        if (FTUEHandler.Load<int>("ftue_state", 1) < 2)
        {
          disableZoom = true;

          GameObject.Find("TopBar").SetActive(false);

          transform.Find("ChatContainer").gameObject.SetActive(false);
          transform.Find("BackButton").gameObject.SetActive(false);
          transform.Find("RaceButton").gameObject.SetActive(false);
          detailsTransform.anchoredPosition = new Vector2(460,detailsTransform.anchoredPosition.y);

          // The popup appears a frame later, and its button starts the screenshot and the first
          // race.
          StartCoroutine(WaitForNameSelect());

          Google2u.OpponentsRow firstOpponent = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(Google2u.Opponents.rowIds.EVA);

          // Opponent and race settings are handed to the race through PlayMaker globals. The
          // display name comes from the data row, while the other opponent values are fixed here.
          PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentName").Value = "EVA";
          PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value = "vehicleNissanGTR";
          PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentRims").Value = "wheelNissanGTR";
          PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentColor").Value = "grey";
          PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCaliperColor").Value = "red";
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value = 90;
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value = 5;
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value = 5;
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value = 5;
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value = 5;
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value = 5;
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentHeight").Value = 3;
          PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = firstOpponent._Name;
          PlayMakerGlobals.Instance.Variables.GetFsmString("RaceType").Value = "RankingRace";
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = 0;
          PlayMakerGlobals.Instance.Variables.GetFsmBool("PlayerMatchOpponent").Value = false;
          PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceDifficulty").Value = 1;

          Google2u.OpponentsRow playerOpponent = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(Google2u.Opponents.rowIds.MIKHAIL);

          // The player is given the vehicle of another data row, with fixed paint, rims and height
          // stored under keys built from that vehicle name.
          FTUEHandler.Save<string>("playerSelectedCarName",playerOpponent._Vehicle);

          FTUEHandler.Save<string>("player"+playerOpponent._Vehicle+"CurrentColor","darkRed");
          FTUEHandler.Save<string>("player"+playerOpponent._Vehicle+"CurrentCaliperColor","green");

          FTUEHandler.Save<string>("player"+playerOpponent._Vehicle+"SelectedRims","wheelLamborghiniHuracan");
          FTUEHandler.Save<int>(playerOpponent._Vehicle+"HeightModifier",3);

          CarUpgrades upgradeData = GameObject.Find("Data").GetComponent<CarUpgrades>();

          // Marks tier 5 as owned for every upgrade row on that vehicle, one key per row name.
          foreach (string name in upgradeData.rowNames)
          {
            CarUpgradesRow upgradeRow = upgradeData.GetRow(name);

            FTUEHandler.Save<int>(playerOpponent._Vehicle+name+"TierOwned",5);
          }

          // Enables only the FSM named PlayerSpawn among those on the FSM object.
          GameObject FSM = GameObject.Find("FSM");
          PlayMakerFSM[] FSMs = FSM.GetComponents<PlayMakerFSM>();
          foreach (PlayMakerFSM fsm in FSMs)
          {
            if(fsm.FsmName == "PlayerSpawn")
            {
              fsm.enabled = true;
            }
          }

          unlockedTiers = 0;

          PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerName").Value = "YOU";

          // Ends the coroutine here, so selectionPins stays empty and LateUpdate and MakeVisible
          // iterate over nothing.
          yield break;
        }
      
        // The branches below select which pins and which tutorial target each ftue_state shows: up
        // to 4 shows paycheck only, 5..8 ranking, 10 multiplayer tier 1, 11..16 two types with no
        // target, 17 gambling, 19 tournament. Any state not matched keeps the saved tier count and
        // shows all types.
        if (FTUEHandler.Load<int>("ftue_state", 1) <= 4)
        {
          disableZoom = true;

          unlockedTiers = 1;
          limitedDisplay = 1;
          ftueMoveToNum = IDPAYCHECK;

          FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
          FTUEHandler.singleton.dimBackground.alpha = 1.0f;
        }
        else if (FTUEHandler.Load<int>("ftue_state", 1) < 9)
        {
          disableZoom = true;

          unlockedTiers = 1;
          limitedDisplay = 2;
          ftueMoveToNum = IDRANKINGRACE;

          FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
          FTUEHandler.singleton.dimBackground.alpha = 1.0f;
        }
        else if (FTUEHandler.Load<int>("ftue_state", 1) == 9)
        {
          disableZoom = true;

          unlockedTiers = 1;
          limitedDisplay = 2;

          FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
          FTUEHandler.singleton.dimBackground.alpha = 1.0f;
        }
        else if (FTUEHandler.Load<int>("ftue_state", 1) < 10)
        {
          disableZoom = true;

          unlockedTiers = 1;
          limitedDisplay = 2;
          ftueMoveToNum = IDGAMBLING;

          FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
          FTUEHandler.singleton.dimBackground.alpha = 1.0f;
        }
        else if (FTUEHandler.Load<int>("ftue_state", 1) == 10)
        {
          disableZoom = true;

          unlockedTiers = 1;
          ftueMoveToNum = IDSEASONINFO+1;

          FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
          FTUEHandler.singleton.dimBackground.alpha = 1.0f;

          if (FirebaseHandler.ThisSeasonInfo == null)
          {
            FirebaseHandler.ThisSeasonInfo = new FirebaseHandler.SeasonInfo();
          }

          FTUEHandler.ShowManagerPopup("FTUEIntroduceMultiplayerAgainTitle","FTUEIntroduceMultiplayerAgainContent","FTUEIntroduceMultiplayerAgainButton",0.5f,delegate(int num) {
            if (num == 1)
            {
              AudioSystem.Play("buttonTapPositive");
            }
          });
        }
        else if (FTUEHandler.Load<int>("ftue_state", 1) < 17)
        {
          disableZoom = true;

          unlockedTiers = 1;
          limitedDisplay = 2;
        }
        else if (FTUEHandler.Load<int>("ftue_state", 1) == 17)
        {
          disableZoom = false;

          unlockedTiers = 1;
          limitedDisplay = 3;
          ftueMoveToNum = IDGAMBLING;

          FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
          FTUEHandler.singleton.dimBackground.alpha = 1.0f;
        }
        else if (FTUEHandler.Load<int>("ftue_state", 1) == 19)
        {
          disableZoom = false;

          unlockedTiers = 1;
          limitedDisplay = 4;
          ftueMoveToNum = IDTOURNEY;

          FTUEHandler.singleton.dimBackground.gameObject.SetActive(true);
          FTUEHandler.singleton.dimBackground.alpha = 1.0f;
        }
      }

      // Builds four pins per tier in the order paycheck, ranking, gambling, tournament. That order
      // is what makes each id equal its list index.
      for (int i = 1; i <= unlockedTiers; ++i)
      {
        // Guards against a limitedDisplay of 0 or less. The values set above are all at least 1.
        if (limitedDisplay < IDPAYCHECK+1)
        {
          break;
        }

        GameObject paycheckPinObj = Instantiate (selectionPinPrefab);
        paycheckPinObj.transform.SetParent(pinContainer, false);

        paycheckPinObj.SetActive(true);

        SelectionPinObject paycheckPinController = paycheckPinObj.GetComponent<SelectionPinObject>();
        paycheckPinController.gameModeNameText.text = Localization.GetString("gameModePaycheckTitle");
        paycheckPinController.gameModeImage.sprite = gameModeSprites[(i-1)*4+2];
        paycheckPinController.cooldownContainer.SetActive(false);
        paycheckPinController.availableContainer.SetActive(false);

        // Loads the tier's saved paycheck choice before the prize is priced, so the pin shows the
        // matching reward; it defaults to 0 (Easy).
        selectedPaycheckPerTier[i-1] = ES2.Exists("defaultFile.txt?tag=playerSelectedPaycheckPin"+i) ? ES2.Load<int>("defaultFile.txt?tag=playerSelectedPaycheckPin"+i,settings) : 0;

        paycheckPinController.prizeText.text = string.Format("{0:n0}",PaycheckRaceReward(i-1));

        paycheckPinController.progressContainer.SetActive(false);
        // Markers are looked up by name under the rig's parent, such as Pins/Tier2S for tier 2's
        // paycheck pin. A missing marker leaves this null and LateUpdate then throws.
        paycheckPinController.attachedMapPinTransform = cameraContainerTransform.parent.Find("Pins").Find("Tier"+i+"S");

        paycheckPinController.id = (i-1)*4+IDPAYCHECK;
        paycheckPinController.type = IDPAYCHECK;
        paycheckPinController.tier = i;

        selectionPins.Add(paycheckPinController);

        // The cutscene keeps the pin invisible with its flare showing until MakeVisible animates
        // it in.
        if (FTUEKeepIconsHidden)
        {
          paycheckPinController.canvas.alpha = 0;
          paycheckPinController.flareCanvas.alpha = 1;
        }
        else
        {
          if (animateNewest && i == unlockedTiers)
          {
            // With the default limit of 9 every newest-tier pin animates; with a limit of 1 only
            // this paycheck pin does. The canvas fades in after a short delay while the flare
            // fades out.
            if (limitedDisplay >= lastDisplay || limitedDisplay == IDPAYCHECK+1)
            {
              paycheckPinController.canvas.alpha = 0;
              paycheckPinController.flareCanvas.alpha = 1;

              UIAnimation.AddAlphaAnimation(paycheckPinController.canvas,Time.time+0.75f,0.25f,1.0f,EaseType.LinearEasing);
              UIAnimation.AddAlphaAnimation(paycheckPinController.flareCanvas,Time.time+1.0f,0.1f,0.0f,EaseType.LinearEasing);
            }
          }
          
          if (ftueMoveToNum == IDPAYCHECK)
          {
            // Reparented to the tutorial handler, keeping its screen position, so it stays above
            // the dimmed background the tutorial turned on.
            paycheckPinObj.transform.SetParent(FTUEHandler.singleton.transform,true);
            paycheckPinController.ftueArrow.SetActive(true);
          }
        }

        GameObject rankingPinObj = Instantiate (selectionPinPrefab);
        rankingPinObj.transform.SetParent(pinContainer, false);

        rankingPinObj.SetActive(true);

        SelectionPinObject rankingPinController = rankingPinObj.GetComponent<SelectionPinObject>();
        rankingPinController.gameModeNameText.text = Localization.GetString("gameModeRankingRaceTitle");
        rankingPinController.gameModeImage.sprite = gameModeSprites[(i-1)*4+1];
        rankingPinController.cooldownContainer.SetActive(false);
        rankingPinController.availableContainer.SetActive(false);

        // Rank defaults to 1 when unsaved. The prize comes from an opponent of exactly that
        // position in this tier, or from the fallbacks in SelectPlayerByRank.
        int currentRank = ES2.Exists("defaultFile.txt?tag=playerTier"+i+"CurrentRank") ? ES2.Load<int>("defaultFile.txt?tag=playerTier"+i+"CurrentRank",settings) : 1;

        rankingPinController.prizeText.text = string.Format("{0:n0}",SelectPlayerByRank(currentRank,currentRank,i)._RankingRaceReward);

        // The text is clamped to 1..24, but the progress bar receives the raw rank.
        rankingPinController.progressText.text = Mathf.Clamp(currentRank, 1, 24)+" / 24";
        rankingPinController.progressBar.SetValues(currentRank,0,24);

        rankingPinController.attachedMapPinTransform = cameraContainerTransform.parent.Find("Pins").Find("Tier"+i+"RR");

        rankingPinController.id = (i-1)*4+IDRANKINGRACE;
        rankingPinController.type = IDRANKINGRACE;
        rankingPinController.tier = i;

        selectionPins.Add(rankingPinController);

        if (FTUEKeepIconsHidden)
        {
          rankingPinController.canvas.alpha = 0;
          rankingPinController.flareCanvas.alpha = 1;
        }
        else
        {
          if (animateNewest && i == unlockedTiers)
          {
            if (limitedDisplay >= lastDisplay || limitedDisplay == IDRANKINGRACE+1)
            {
              rankingPinController.canvas.alpha = 0;
              rankingPinController.flareCanvas.alpha = 1;

              UIAnimation.AddAlphaAnimation(rankingPinController.canvas,Time.time+0.75f,0.25f,1.0f,EaseType.LinearEasing);
              UIAnimation.AddAlphaAnimation(rankingPinController.flareCanvas,Time.time+1.0f,0.1f,0.0f,EaseType.LinearEasing);
            }
          }
          
          if (ftueMoveToNum == IDRANKINGRACE)
          {
            rankingPinObj.transform.SetParent(FTUEHandler.singleton.transform,true);
            // The pin is raised above the dim in all ranking tutorial states, but the arrow is
            // shown only below state 9.
            if (FTUEHandler.Load<int>("ftue_state", 1) < 9)
            {
              rankingPinController.ftueArrow.SetActive(true);
            }
          }
        }

        GameObject gamblingPinObj = Instantiate (selectionPinPrefab);
        gamblingPinObj.transform.SetParent(pinContainer, false);

        gamblingPinObj.SetActive(true);

        SelectionPinObject gamblingPinController = gamblingPinObj.GetComponent<SelectionPinObject>();
        gamblingPinController.gameModeNameText.text = Localization.GetString("gameModeGamblingRaceTitle");
        gamblingPinController.gameModeImage.sprite = gameModeSprites[(i-1)*4];

        // Loaded before GamblingRaceReward so the shown prize uses the tier's saved bet.
        selectedBetPerTier[i-1] = ES2.Exists("defaultFile.txt?tag=playerSelectedBettingPin"+i) ? ES2.Load<int>("defaultFile.txt?tag=playerSelectedBettingPin"+i,settings) : 0;

        // The saved value is the Unix second when the cooldown ends. If it is still in the future,
        // the remaining time replaces the available label; otherwise the cooldown label is hidden.
        int lastCooldown = ES2.Exists("defaultFile.txt?tag=gamblingTier"+i+"RaceCooldown") ? ES2.Load<int>("defaultFile.txt?tag=gamblingTier"+i+"RaceCooldown",settings) : 0;

        if (lastCooldown > Timestamp())
        {
          gamblingPinController.cooldownText.text = FormatTimeString(lastCooldown - Timestamp(),true);
          gamblingPinController.availableContainer.SetActive(false);
        }
        else
        {
          gamblingPinController.cooldownContainer.SetActive(false);
        }

        // Shows twice the bet value, as SelectBetAmount does.
        gamblingPinController.prizeText.text = string.Format("{0:n0}",GamblingRaceReward(i-1)*2);

        gamblingPinController.progressContainer.SetActive(false);
        gamblingPinController.attachedMapPinTransform = cameraContainerTransform.parent.Find("Pins").Find("Tier"+i+"GR");

        gamblingPinController.id = (i-1)*4+IDGAMBLING;
        gamblingPinController.type = IDGAMBLING;
        gamblingPinController.tier = i;

        selectionPins.Add(gamblingPinController);

        if (FTUEKeepIconsHidden)
        {
          gamblingPinController.canvas.alpha = 0;
          gamblingPinController.flareCanvas.alpha = 1;
        }
        else
        {
          if (animateNewest && i == unlockedTiers)
          {
            if (limitedDisplay >= lastDisplay || limitedDisplay == IDGAMBLING+1)
            {
              gamblingPinController.canvas.alpha = 0;
              gamblingPinController.flareCanvas.alpha = 1;

              UIAnimation.AddAlphaAnimation(gamblingPinController.canvas,Time.time+0.75f,0.25f,1.0f,EaseType.LinearEasing);
              UIAnimation.AddAlphaAnimation(gamblingPinController.flareCanvas,Time.time+1.0f,0.1f,0.0f,EaseType.LinearEasing);
            }
          }
          
          if (ftueMoveToNum == IDGAMBLING)
          {
            gamblingPinObj.transform.SetParent(FTUEHandler.singleton.transform,true);
            // The arrow appears only at ftue_state 17, even though the target is set for gambling.
            if (FTUEHandler.Load<int>("ftue_state", 1) == 17)
            {
              gamblingPinController.ftueArrow.SetActive(true);
            }
          }
        }

        GameObject tournamentPinObj = Instantiate (tournamentPinPrefab);
        tournamentPinObj.transform.SetParent(pinContainer, false);

        tournamentPinObj.SetActive(true);

        SelectionPinObject tournamentPinController = tournamentPinObj.GetComponent<SelectionPinObject>();
        tournamentPinController.gameModeNameText.text = Localization.GetString("gameModeTournamentTitle");
        tournamentPinController.gameModeImage.sprite = gameModeSprites[(i-1)*4+3];
        tournamentPinController.tierImage.sprite = tierImages[i-1];
        tournamentPinController.tierText.text = "T"+i;
        tournamentPinController.cooldownContainer.SetActive(false);
        // Tournament prize is a single row per tier, such as tournamentTier3PrizeReward, and is
        // not affected by the bet or paycheck choices.
        tournamentPinController.prizeText.text = string.Format("{0:n0}", GameObject.Find("Data").GetComponent<GameModeSettings>().GetRow("tournamentTier"+i+"PrizeReward")._Value);
        tournamentPinController.progressContainer.SetActive(false);
        tournamentPinController.attachedMapPinTransform = cameraContainerTransform.parent.Find("Pins").Find("Tier"+i+"Boss");

        tournamentPinController.id = (i-1)*4+IDTOURNEY;
        tournamentPinController.type = IDTOURNEY;
        tournamentPinController.tier = i;

        selectionPins.Add(tournamentPinController);

        if (FTUEKeepIconsHidden)
        {
          tournamentPinController.canvas.alpha = 0;
          tournamentPinController.flareCanvas.alpha = 1;
        }
        else
        {
          if (animateNewest && i == unlockedTiers)
          {
            if (limitedDisplay >= lastDisplay || limitedDisplay == IDTOURNEY+1)
            {
              tournamentPinController.canvas.alpha = 0;
              tournamentPinController.flareCanvas.alpha = 1;

              UIAnimation.AddAlphaAnimation(tournamentPinController.canvas,Time.time+0.75f,0.25f,1.0f,EaseType.LinearEasing);
              UIAnimation.AddAlphaAnimation(tournamentPinController.flareCanvas,Time.time+1.0f,0.1f,0.0f,EaseType.LinearEasing);
            }
          }

          if (ftueMoveToNum == IDTOURNEY)
          {
            tournamentPinObj.transform.SetParent(FTUEHandler.singleton.transform,true);
            if (FTUEHandler.Load<int>("ftue_state", 1) == 19)
            {
              tournamentPinController.ftueArrow.SetActive(true);
            }
          }
        }
      }

      // The prefab reference itself is reparented and used, so only one daily pin exists.
      GameObject dailyPinObj = dailyRacePinPrefab;
      dailyPinObj.transform.SetParent(pinContainer, false);

      dailyPinObj.SetActive(true);

      SelectionPinObject dailyPinController = dailyPinObj.GetComponent<SelectionPinObject>();
      dailyPinController.gameModeNameText.text = Localization.GetString("gameModeDailyRaceTitle");

      // Same cooldown scheme as the gambling pins, with one global tag.
      int lastDailyCooldown = ES2.Exists("defaultFile.txt?tag=dailyRaceCooldown") ? ES2.Load<int>("defaultFile.txt?tag=dailyRaceCooldown",settings) : 0;

      // Progress above 30 wraps back to 1, keeping the reward row between race1 and race30.
      if (FTUEHandler.Load<int>("dailyProgress",1) > 30)
      {
        FTUEHandler.Save<int>("dailyProgress",1);
      }

      if (lastDailyCooldown > Timestamp())
      {
        dailyPinController.cooldownText.text = FormatTimeString(lastDailyCooldown - Timestamp(),true);
        dailyPinController.availableContainer.SetActive(false);
        dailyPinController.cooldownContainer.SetActive(true);
      }
      else
      {
        dailyPinController.cooldownContainer.SetActive(false);
        dailyPinController.availableContainer.SetActive(FTUEHandler.Load<int>("dailyProgress",1) <= 30);
      }

      dailyPinController.prizeText.text = string.Format("{0:n0}", GameObject.Find("Data").GetComponent<DailyRaceRewards>().GetRow("race"+FTUEHandler.Load<int>("dailyProgress",1))._CashReward);

      // Equals 4*unlockedTiers, the index right after the last tier pin. With three tiers the
      // daily pin is index 12.
      dailyPinController.id = (unlockedTiers-1)*4+IDDAILY;
      dailyPinController.type = IDDAILY;
      dailyPinController.tier = unlockedTiers;

      selectionPins.Add(dailyPinController);

      if (FTUEKeepIconsHidden)
      {
        dailyPinController.canvas.alpha = 0;
        dailyPinController.flareCanvas.alpha = 1;
      }
      else if (FTUEHandler.Load<int>("ftue_state", 1) == 21)
      {
        // State 21 is consumed here: the daily pin plays the reveal once and the state moves to
        // 22. Setting animateNewest with limit 5 makes the camera target formula below resolve to
        // this daily pin.
        FTUEHandler.Save<int>("ftue_state",22);

        dailyPinController.canvas.alpha = 0;
        dailyPinController.flareCanvas.alpha = 1;

        UIAnimation.AddAlphaAnimation(dailyPinController.canvas,Time.time+0.75f,0.25f,1.0f,EaseType.LinearEasing);
        UIAnimation.AddAlphaAnimation(dailyPinController.flareCanvas,Time.time+1.0f,0.1f,0.0f,EaseType.LinearEasing);

        animateNewest = true;
        limitedDisplay = IDMULTIPLAYER;
      }

      // Multiplayer pins are built only when season data is loaded, or when a tutorial branch
      // created an empty season info.
      if (FirebaseHandler.ThisSeasonInfo != null)
      {
        GameObject seasonInfoPinObj = Instantiate (multiplayerSeasonInfoPinPrefab);
        seasonInfoPinObj.transform.SetParent(pinContainer, false);

        seasonInfoPinObj.SetActive(true);

        SelectionPinObject seasonInfoPinController = seasonInfoPinObj.GetComponent<SelectionPinObject>();
        seasonInfoPinController.attachedMapPinTransform = cameraContainerTransform.parent.Find("Pins").Find("MultiplayerSeasonInfo");

        seasonInfoPinController.cooldownText.text = FormatSeasonTimeString(FirebaseHandler.ThisSeasonInfo.timeEnd);

        // Indexed by season number minus 1.
        seasonInfoPinController.gameModeImage.sprite = multiplayerSeasonImages[FirebaseHandler.ThisSeasonInfo.seasonNumber-1];

        // Season info is index 4*unlockedTiers+1 and leaderboards +2; multiplayer tier i follows
        // at 4*unlockedTiers+2+i.
        seasonInfoPinController.id = (unlockedTiers-1)*4+IDMULTIPLAYER;
        seasonInfoPinController.type = IDSEASONINFO;
        seasonInfoPinController.tier = 0;
        seasonInfoPinController.hideDetails = true;

        selectionPins.Add(seasonInfoPinController);

        if (FTUEKeepIconsHidden)
        {
          seasonInfoPinController.canvas.alpha = 0;
          seasonInfoPinController.flareCanvas.alpha = 1;
        }

        GameObject leaderboardsPinObj = Instantiate (multiplayerLeaderboardsPinPrefab);
        leaderboardsPinObj.transform.SetParent(pinContainer, false);

        leaderboardsPinObj.SetActive(true);

        SelectionPinObject leaderboardsPinController = leaderboardsPinObj.GetComponent<SelectionPinObject>();
        leaderboardsPinController.attachedMapPinTransform = cameraContainerTransform.parent.Find("Pins").Find("MultiplayerLeaderboards");

        leaderboardsPinController.id = (unlockedTiers-1)*4+IDMULTIPLAYER+1;
        leaderboardsPinController.type = IDLEADERBOARDS;
        leaderboardsPinController.tier = 0;
        leaderboardsPinController.hideDetails = true;

        selectionPins.Add(leaderboardsPinController);

        if (FTUEKeepIconsHidden)
        {
          leaderboardsPinController.canvas.alpha = 0;
          leaderboardsPinController.flareCanvas.alpha = 1;
        }

        // One pin per multiplayer tier, 1 to 5, with values from MultiplayerRaceSettings and the
        // season's player count for that tier.
        for (int i = 1; i <= 5; i++)
        {
          GameObject multiplayerPinObj = Instantiate (multiplayerRacePinPrefab);
          multiplayerPinObj.transform.SetParent(pinContainer, false);

          multiplayerPinObj.SetActive(true);

          SelectionPinObject multiplayerPinController = multiplayerPinObj.GetComponent<SelectionPinObject>();
          multiplayerPinController.attachedMapPinTransform = cameraContainerTransform.parent.Find("Pins").Find("MultiplayerRaceTier"+i);
          multiplayerPinController.tierImage.sprite = multiplayerTierImages[i-1];
          multiplayerPinController.gameModeImage.sprite = multiplayerLeagueImages[i-1];
          multiplayerPinController.tierText.text = "TIER"+i;

          MultiplayerRaceSettings raceSettings = new MultiplayerRaceSettings(i);

          multiplayerPinController.rpRewardText.text = ""+raceSettings.rpGain;
          multiplayerPinController.prizeText.text = string.Format("{0:n0}",raceSettings.prizeMoney);
          multiplayerPinController.entryFeeText.text = string.Format("{0:n0}",raceSettings.entryFee);
          multiplayerPinController.maxCardLevelText.text = ""+raceSettings.maxCardLevel;
          multiplayerPinController.playerCountText.text = FirebaseHandler.ThisSeasonInfo.playerCounts[i-1]+"";
          multiplayerPinController.multiplayerTitle1.text = raceSettings.titlePart1;
          multiplayerPinController.multiplayerTitle2.text = raceSettings.titlePart2;

          multiplayerPinController.id = (unlockedTiers-1)*4+IDMULTIPLAYER+1+i;
          multiplayerPinController.type = IDMULTIPLAYER;
          multiplayerPinController.tier = i;
          multiplayerPinController.hideDetails = true;

          selectionPins.Add(multiplayerPinController);

          // At ftue_state 10 the target is IDSEASONINFO+1 = 7. With one tier, that is 4*1+2+1, the
          // tier 1 multiplayer pin, which is raised, given the arrow and shown as free;
          // DoMultiplayerSearch sets the fee to 0 in that state.
          if (ftueMoveToNum == multiplayerPinController.id)
          {
            multiplayerPinController.ftueArrow.SetActive(true);
            multiplayerPinObj.transform.SetParent(FTUEHandler.singleton.transform,true);

            multiplayerPinController.entryFeeText.text = "FREE";
          }

          if (FTUEKeepIconsHidden)
          {
            multiplayerPinController.canvas.alpha = 0;
            multiplayerPinController.flareCanvas.alpha = 1;
          }
        }
      }

      // Selection sort over the container's children by the marker's local z, smallest first.
      // Unity UI draws later siblings on top, so pins whose markers have larger z end up drawn
      // over those with smaller z.
      for (int i=0;i<pinContainer.childCount;i++)
      {
        SelectionPinObject currentMostForwardPin = pinContainer.GetChild(i).GetComponent<SelectionPinObject>();

        for (int j=i+1;j<pinContainer.childCount;j++)
        {
          SelectionPinObject currentCheckedPin = pinContainer.GetChild(j).GetComponent<SelectionPinObject>();

          if (currentCheckedPin.attachedMapPinTransform.localPosition.z < currentMostForwardPin.attachedMapPinTransform.localPosition.z)
          {
            currentMostForwardPin = currentCheckedPin;
          }
        }

        // Moving the chosen pin to index i shifts the unsorted rest back by one, so the next pass
        // again scans only unsorted children.
        currentMostForwardPin.transform.SetSiblingIndex(i);
      }

      if (!FTUEKeepIconsHidden)
      {
        if (animateNewest || ftueMoveToNum >= 0)
        {
          // Without a tutorial target, it uses the newest tier plus limitedDisplay-1 when the
          // limit is below 6, otherwise the tournament. Three tiers at limit 9 give 8+3 = 11; a
          // limit of 5 gives 4*unlockedTiers, the daily pin.
          int to = ftueMoveToNum >= 0 ?  ftueMoveToNum : (unlockedTiers-1)*4+(limitedDisplay < lastDisplay ? limitedDisplay-1 : IDTOURNEY);

          // Snaps the rig to the marker and makes that the target, so the camera starts there
          // instead of easing across the map.
          cameraContainerTransform.position = selectionPins[to].attachedMapPinTransform.position;
          moveToPosition = cameraContainerTransform.localPosition;

          detailsTransform.anchoredPosition = new Vector2(460,detailsTransform.anchoredPosition.y);
        }
        else if (ES2.Exists("defaultFile.txt?tag=playerSelectedPin"))
        {
          // The saved id is used as a list index and clamped to the last pin, so a selection saved
          // when more pins existed picks the last one instead of going out of range.
          int previousSelectedPin = Mathf.Min(FTUEHandler.Load<int>("playerSelectedPin",0),selectionPins.Count-1);

          selectedPin = selectionPins[previousSelectedPin];

          if (selectedPin.selectionCanvas)
          {
            selectedPin.selectionCanvas.alpha = 1;
          }

          if (selectedPin.selectionAnimator)
          {
            selectedPin.selectionAnimator.enabled = true;
          }

          cameraContainerTransform.position = selectedPin.attachedMapPinTransform.position;
          moveToPosition = cameraContainerTransform.localPosition;

          // Pins with hideDetails, which are the multiplayer, season-info and leaderboard pins,
          // keep the panel parked and do not send mode events from here.
          if (!selectedPin.hideDetails)
          {
            detailsTransform.anchoredPosition = new Vector2(-40,detailsTransform.anchoredPosition.y);

            ShowDetails(selectedPin);
          }
          else
          {
            detailsTransform.anchoredPosition = new Vector2(460,detailsTransform.anchoredPosition.y);
          }

          // After waiting two frames, the details for the same pin are sent to the FSM a second
          // time.
          yield return null;
          yield return null;

          if (!selectedPin.hideDetails)
          {
            ShowDetails(selectedPin);
          }
        }
        else
        {
          detailsTransform.anchoredPosition = new Vector2(460,detailsTransform.anchoredPosition.y);
        }

        // Asked only past ftue_state 11 and only while the last season is not marked as rewarded.
        // The popup is shown only for a successful reply with a percentile of 0 or more.
        if (FirebaseHandler.LastSeasonInfo != null && FTUEHandler.Load<int>("ftue_state", 1) > 11 && !FTUEHandler.Load<bool>("rewardedForSeason"+FirebaseHandler.LastSeasonInfo.seasonNumber,false))
        {
          new GameSparks.Api.Requests.LogEventRequest().SetEventKey("GET_PERCENTILE").SetEventAttribute("SEASON",FirebaseHandler.LastSeasonInfo.seasonNumber).Send((response) =>
          {
            if (!response.HasErrors)
            {
              float percentile = response.ScriptData.GetFloat("percentile").Value;

              if (percentile >= 0)
              {
                seasonRewardPopup.Display(gameObject, percentile);
              }
            }
          });
        }

        if (FTUEHandler.Load<bool>("multiplayerChallengeFindMatch",false))
        {
          // Cleared before anything else, so a pending invite is acted on at most once, even if
          // matchmaking fails.
          FTUEHandler.Save<bool>("multiplayerChallengeFindMatch",false);

          // The saved tick value acts as a deadline: an invite whose time has already passed is
          // dropped with no message.
          if (System.DateTime.Now.Ticks < FTUEHandler.Load<long>("multiplayerChallengeFindMatchTimestamp",0))
          {
            blockerObject.SetActive(true);

            // Authentication must succeed before matchmaking. Either failure returns to the scene
            // saved with the invite, defaulting to Garage.
            GameSparksManager.Authenticate((bool success,string error) => {
              if (success)
              {
                // Uses the invite's saved tier and match id. The second callback is the one that
                // starts DelayedRaceStart.
                GameSparksManager.FindMatch(FTUEHandler.Load<int>("multiplayerChallengeFindMatchTier",1),(bool sccs,string info) => {
                  if (!sccs)
                  {
                    //Something messed up, matchfinding failed
                    UnityEngine.SceneManagement.SceneManager.LoadScene(FTUEHandler.Load<string>("multiplayerChallengeFindMatchPreviousScene","Garage"));
                  }

                },() => {
                  StartCoroutine(DelayedRaceStart());
                },false,FTUEHandler.Load<string>("multiplayerChallengeFindMatchID",""),null);
              }
              else
              {
                //Something messed up, matchfinding failed
                UnityEngine.SceneManagement.SceneManager.LoadScene(FTUEHandler.Load<string>("multiplayerChallengeFindMatchPreviousScene","Garage"));
              }
            });
          }
        }
      }
    }

    /// <summary>
    /// Stores the invite tier's race settings as the active ones and sets the race globals, then
    /// with short pauses writes currentTier and sends SHOWRACE twice. Five seconds later it loads
    /// the scene saved with the invite.
    /// </summary>
    private IEnumerator DelayedRaceStart()
    {
      MultiplayerRaceSettings raceSettings = new MultiplayerRaceSettings(FTUEHandler.Load<int>("multiplayerChallengeFindMatchTier",1));

      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsPrize",raceSettings.prizeMoney);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsEntryFee",raceSettings.entryFee);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsMaxCardLevel",raceSettings.maxCardLevel);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsRPGain",raceSettings.rpGain);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsTier",raceSettings.tier);
      FTUEHandler.Save<bool>("activeMultiplayerRaceSettingsAIType",false);

      PlayMakerGlobals.Instance.Variables.FindFsmString("RaceType").Value = "Multiplayer";
      PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = raceSettings.prizeMoney;

      yield return new WaitForSeconds(0.1f);

      controllerFSM.FsmVariables.FindFsmInt("currentTier").Value = FTUEHandler.Load<int>("multiplayerChallengeFindMatchTier",1);

      yield return new WaitForSeconds(0.1f);

      controllerFSM.SendEvent("SHOWRACE");

      yield return new WaitForSeconds(0.1f);

      controllerFSM.SendEvent("SHOWRACE");

      yield return new WaitForSeconds(5);

      UnityEngine.SceneManagement.SceneManager.LoadScene(FTUEHandler.Load<string>("multiplayerChallengeFindMatchPreviousScene","Garage"));
    }

    /// <summary>
    /// Runs after Update every frame. It applies zoom, eases and clamps the rig, tilts the camera
    /// by zoom, and re-anchors and scales every pin at its marker's viewport position.
    /// </summary>
    private void LateUpdate()
    {
      if (Input.touchCount == 2 && !disableZoom)
      {
        Touch touchZero = Input.GetTouch (0);
        Touch touchOne = Input.GetTouch (1);

        Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
        Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

        float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
        float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

        // Positive when the fingers move closer, which increases zoomDistance. Going from 300 to
        // 200 px apart adds 100*0.035 = 3.5, which the clamp then limits.
        float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

        zoomDistance = Mathf.Clamp(zoomDistance+deltaMagnitudeDiff*0.035f,0.35f,3.5f);
      }
      
      if (!disableZoom)
      {
        // Each unit of vertical scroll adds 1/120 to the distance, clamped to the same range as
        // the pinch.
        zoomDistance = Mathf.Clamp(zoomDistance+Input.mouseScrollDelta.y*1/120.0f,0.35f,3.5f);
      }

      Vector3 oldCameraPos = cameraContainerTransform.localPosition;

      Vector3 newCameraPos = Vector3.Lerp(cameraContainerTransform.localPosition, moveToPosition, 0.1f);

      // The allowed x range shrinks as zoom grows: ±3.65 at zoom 0.35 and ±2.75 at zoom 3.5. The z
      // range runs from -4.45..3.75 at the nearest zoom to -3.55..1.5 at the farthest.
      newCameraPos.x = Mathf.Clamp(newCameraPos.x,-3.75f+zoomDistance/3.5f,3.75f-zoomDistance/3.5f);
      newCameraPos.z = Mathf.Clamp(newCameraPos.z,-4.55f+zoomDistance/3.5f,4.0f-zoomDistance/1.4f);
      // Height is pinned to 1 whatever the target's y is.
      newCameraPos.y = 1;

      cameraContainerTransform.localPosition = newCameraPos;

      // After the rig moves by d, the same screen point hits the map d further on. Adding d here
      // keeps OnDrag from reading that as finger movement.
      lastDragPosition += newCameraPos - oldCameraPos;

      controllerCamera.transform.localPosition = Vector3.Lerp(controllerCamera.transform.localPosition, Quaternion.Euler(new Vector3(55,0,0))*Vector3.up*zoomDistance, 0.1f);

      ES2Settings settings = new ES2Settings();
      settings.encrypt = true;
      settings.encryptionPassword = "YOUR_ES2_ENCRYPTION_PASSWORD";

      foreach (SelectionPinObject pin in selectionPins)
      {
        RectTransform rt = (RectTransform)pin.transform;
        // Setting both anchors to the marker's viewport point pins the UI element at that spot;
        // the z depth is dropped in the conversion.
        rt.anchorMax = Camera.main.WorldToViewportPoint(pin.attachedMapPinTransform.position);
        rt.anchorMin = pin.GetComponent<RectTransform>().anchorMax;

        // Pins near the bottom of the view keep full size and those near the top shrink to 0.45.
        // Clamping to -0.1..1.1 bounds the effect for off-screen markers.
        float scaleTilt = 1.0f-0.55f*Mathf.Clamp(rt.anchorMin.y,-0.1f,1.1f);

        // The zoom factor falls from 1 at zoom 0.35 to 0.6 at zoom 3.5. At zoom 2 and viewport
        // height 0.5: 0.790 * 0.725 * 1.15 ≈ 0.66.
        rt.localScale = Vector3.one*(1.0f-0.4f*(zoomDistance-0.35f)/3.15f)*scaleTilt*1.15f;
      }

      //Expensive, so only run every second
      if (Time.frameCount % 60 == 0)
      {
        foreach (SelectionPinObject pin in selectionPins)
        {
          // Refreshes the gambling pins' cooldown display, switching back to the available label
          // once the saved end time has passed.
          if (pin.type == IDGAMBLING)
          {
            int lastCooldown = ES2.Exists("defaultFile.txt?tag=gamblingTier"+pin.tier+"RaceCooldown") ? ES2.Load<int>("defaultFile.txt?tag=gamblingTier"+pin.tier+"RaceCooldown",settings) : 0;

            if (lastCooldown > Timestamp())
            {
              pin.cooldownText.text = FormatTimeString(lastCooldown - Timestamp(),true);
              pin.availableContainer.SetActive(false);
              pin.cooldownContainer.SetActive(true);
            }
            else
            {
              pin.cooldownContainer.SetActive(false);
              pin.availableContainer.SetActive(true);
            }
          }
          else if (pin.type == IDSEASONINFO)
          {
            // Season-info pins exist only when season data was present in Start, and this reads
            // that data again.
            pin.cooldownText.text = FormatSeasonTimeString(FirebaseHandler.ThisSeasonInfo.timeEnd);
          }
        }
      }
    }

    /// <summary>
    /// Records the map point under the pointer and resets the target to the rig's current position,
    /// so a drag starts from where the camera is rather than continuing toward an earlier target.
    /// If the ray hits nothing, the previous drag point is kept.
    /// </summary>
    public void OnBeginDrag (PointerEventData eventData)
    {
      if (disableInput)
      {
        return;
      }

      Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);

      RaycastHit hit;

      if (Physics.Raycast(ray,out hit))
      {
        lastDragPosition = hit.point;
      }

      moveToPosition = cameraContainerTransform.localPosition;
    }

    public void OnDrag(PointerEventData data)
    {
      if (disableInput)
      {
        return;
      }

      Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);

      RaycastHit hit;

      if (Physics.Raycast(ray,out hit))
      {
        // Moves the target opposite to the finger at 80%: a hit point moving 0.5 along x shifts
        // the target by -0.4.
        moveToPosition -= (hit.point - lastDragPosition)*0.8f;
        lastDragPosition = hit.point;
      }
    }

    /// <summary>
    /// Applies the final pointer movement in the same way as OnDrag.
    /// </summary>
    public void OnEndDrag(PointerEventData data)
    {
      if (disableInput)
      {
        return;
      }

      Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);

      RaycastHit hit;

      if (Physics.Raycast(ray,out hit))
      {
        moveToPosition -= (hit.point - lastDragPosition)*0.8f;
        lastDragPosition = hit.point;
      }
    }

    /// <summary>
    /// Writes the pin's tier, the next tier (capped at 5), the saved rank and the saved daily
    /// progress into the controller FSM, then sends the event for the pin's type. Season-info and
    /// leaderboard types send no event. Some ftue_state values then run their tutorial step.
    /// </summary>
    private void ShowDetails(SelectionPinObject pin)
    {
      ES2Settings settings = new ES2Settings();
      settings.encrypt = true;
      settings.encryptionPassword = "YOUR_ES2_ENCRYPTION_PASSWORD";

      int currentRank = ES2.Exists("defaultFile.txt?tag=playerTier"+pin.tier+"CurrentRank") ? ES2.Load<int>("defaultFile.txt?tag=playerTier"+pin.tier+"CurrentRank",settings) : 1;

      int currentDailyProgress = ES2.Exists("defaultFile.txt?tag=dailyProgress") ? ES2.Load<int>("defaultFile.txt?tag=dailyProgress",settings) : 1;

      controllerFSM.FsmVariables.FindFsmInt("currentTier").Value = pin.tier;
      controllerFSM.FsmVariables.FindFsmInt("nextTier").Value = Mathf.Min(5,pin.tier+1);
      controllerFSM.FsmVariables.FindFsmInt("playerRank").Value = currentRank;
      controllerFSM.FsmVariables.FindFsmInt("playerDailyProgress").Value = currentDailyProgress;

      switch (pin.type)
      {
        case IDGAMBLING:
          // pin.tier is one-based here, so it is shifted for the zero-based per-tier arrays.
          bettingSlider.value = selectedBetPerTier[pin.tier-1];
          controllerFSM.SendEvent("SWITCHTOGAMBLING");
          break;
        case IDRANKINGRACE:
          controllerFSM.SendEvent("SWITCHTORANKING");
          break;
        case IDPAYCHECK:
          paycheckSlider.value = selectedPaycheckPerTier[pin.tier-1];
          controllerFSM.SendEvent("SWITCHTOPAYCHECK");
          break;
        case IDTOURNEY:
          controllerFSM.SendEvent("SWITCHTOTOURNAMENT");
          break;
        case IDDAILY:
          controllerFSM.SendEvent("SWITCHTODAILY");
          break;
        case IDMULTIPLAYER:
          controllerFSM.SendEvent("SWITCHMULTIPLAYER");
          break;
      }

      // Up to state 4, the paycheck intro popup runs and the tutorial opponent is preset with the
      // tier 1 paycheck reward at the saved difficulty. The popup button continues through
      // GameModeSelectionShowRace.
      if (FTUEHandler.Load<int>("ftue_state", 1) <= 4)
      {
        UIAnimation.AddAlphaAnimation(pin.ftueArrow.GetComponent<CanvasGroup>(),Time.time,0.2f,0.0f,EaseType.LinearEasing);

        FTUEHandler.ShowManagerPopup("ftueGameModePaycheckIntroTitle","ftueGameModePaycheckIntroContent","ftueGameModePaycheckIntroButton",0.0f,FTUEHandler.singleton.GameModeSelectionShowRace);


        Google2u.OpponentsRow tutorialOpponent = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(Google2u.Opponents.rowIds.TOBIAS);

        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentName").Value = "TOBIAS";
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value = tutorialOpponent._Vehicle;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentRims").Value = tutorialOpponent._Rims;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentColor").Value = tutorialOpponent._PrimaryPaint;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCaliperColor").Value = tutorialOpponent._CaliperPaint;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value = tutorialOpponent._Skill;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value = tutorialOpponent._EngineUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value = tutorialOpponent._ExhaustUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value = tutorialOpponent._GearboxUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value = tutorialOpponent._TiresUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value = tutorialOpponent._TurboUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentHeight").Value = tutorialOpponent._RideHeight;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = tutorialOpponent._Name;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = PaycheckRaceReward(0);
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceDifficulty").Value = 1;

      }
      else if (FTUEHandler.Load<int>("ftue_state", 1) <= 5)
      {
        UIAnimation.AddAlphaAnimation(pin.ftueArrow.GetComponent<CanvasGroup>(),Time.time,0.2f,0.0f,EaseType.LinearEasing);

        // State 5 shows the race view at once and also opens the ranking intro popup. It uses the
        // same opponent at skill 100 with that opponent's ranking reward as prize.
        FTUEHandler.singleton.GameModeSelectionShowRace(0);

        FTUEHandler.ShowManagerPopup("ftueGameModeRankingIntroTitle","ftueGameModeRankingIntroContent","ftueGameModeRankingIntroButton",0.0f,FTUEHandler.singleton.GameModeSelectionShowRace);


        Google2u.OpponentsRow tutorialOpponent = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(Google2u.Opponents.rowIds.TOBIAS);

        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentName").Value = "TOBIAS";
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value = tutorialOpponent._Vehicle;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentRims").Value = tutorialOpponent._Rims;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentColor").Value = tutorialOpponent._PrimaryPaint;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCaliperColor").Value = tutorialOpponent._CaliperPaint;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value = 100;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value = tutorialOpponent._EngineUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value = tutorialOpponent._ExhaustUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value = tutorialOpponent._GearboxUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value = tutorialOpponent._TiresUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value = tutorialOpponent._TurboUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentHeight").Value = tutorialOpponent._RideHeight;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = tutorialOpponent._Name;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = tutorialOpponent._RankingRaceReward;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceDifficulty").Value = 1;

      }
      else if (FTUEHandler.Load<int>("ftue_state", 1) <= 9)
      {
        // States 6 to 9 preset the same opponent at skill 90 and go straight to the race view
        // without a popup.
        Google2u.OpponentsRow tutorialOpponent = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(Google2u.Opponents.rowIds.TOBIAS);

        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentName").Value = "TOBIAS";
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value = tutorialOpponent._Vehicle;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentRims").Value = tutorialOpponent._Rims;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentColor").Value = tutorialOpponent._PrimaryPaint;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCaliperColor").Value = tutorialOpponent._CaliperPaint;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value = 90;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value = tutorialOpponent._EngineUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value = tutorialOpponent._ExhaustUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value = tutorialOpponent._GearboxUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value = tutorialOpponent._TiresUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value = tutorialOpponent._TurboUpgrade;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentHeight").Value = tutorialOpponent._RideHeight;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = tutorialOpponent._Name;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = tutorialOpponent._RankingRaceReward;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceDifficulty").Value = 1;

        FTUEHandler.singleton.GameModeSelectionShowRace(0);
      }
      else if (FTUEHandler.Load<int>("ftue_state", 1) == 17)
      {
        // State 17 advances to 18 on the first details shown, whichever pin it is, and removes the
        // dim.
        if (pin.ftueArrow)
        {
          UIAnimation.AddAlphaAnimation(pin.ftueArrow.GetComponent<CanvasGroup>(),Time.time,0.2f,0.0f,EaseType.LinearEasing);
        }

        FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load<int>("ftue_state", 1),18);
        FTUEHandler.Save<int>("ftue_state",18);

        FTUEHandler.singleton.dimBackground.gameObject.SetActive(false);
      }
      else if (FTUEHandler.Load<int>("ftue_state", 1) == 19)
      {
        if (pin.ftueArrow)
        {
          UIAnimation.AddAlphaAnimation(pin.ftueArrow.GetComponent<CanvasGroup>(),Time.time,0.2f,0.0f,EaseType.LinearEasing);
        }

        // State 19 shows the tournament intro with no callback and advances to 20.
        FTUEHandler.ShowManagerPopup("ftueGameModeTourneyIntroTitle","ftueGameModeTourneyIntroContent","ftueGameModeTourneyIntroButton",0.0f,null);

        FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load<int>("ftue_state", 1),20);
        FTUEHandler.Save<int>("ftue_state",20);

        FTUEHandler.singleton.dimBackground.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Fades out the previous selection and stops its animator, fades in the new one, pans toward
    /// its marker and saves its id for the next visit. It then either slides the details panel in
    /// and shows details, or parks the panel; for multiplayer, season-info and leaderboard pins it
    /// also disables the FSM's button.
    /// </summary>
    public void Select(SelectionPinObject pin)
    {
      if (selectedPin != null)
      {
        if (selectedPin.selectionAnimator)
        {
          selectedPin.selectionAnimator.enabled = false;
        }
        if (selectedPin.selectionCanvas)
        {
          UIAnimation.AddAlphaAnimation(selectedPin.selectionCanvas, Time.time, 0.2f, 0.0f, EaseType.LinearEasing);
        }
      }

      selectedPin = pin;

      if (selectedPin.selectionCanvas)
      {
        UIAnimation.AddAlphaAnimation(selectedPin.selectionCanvas, Time.time, 0.2f, 1.0f, EaseType.LinearEasing);
      }

      // The z offset is 0.7 - zoomDistance*0.35: +0.58 at the nearest zoom, 0 at the default of 2,
      // and -0.53 at the farthest.
      moveToPosition = selectedPin.attachedMapPinTransform.transform.position+new Vector3(0,0,0.7f-zoomDistance*0.35f);

      ES2Settings settings = new ES2Settings();
      settings.encrypt = true;
      settings.encryptionPassword = "YOUR_ES2_ENCRYPTION_PASSWORD";

      // Start reads this tag back and uses the id as an index into selectionPins.
      ES2.Save<int>(selectedPin.id, "defaultFile.txt?tag=playerSelectedPin",settings);

      if (selectedPin.selectionAnimator)
      {
        selectedPin.selectionAnimator.enabled = true;
      }

      if (selectedPin.hideDetails)
      {
        UIAnimation.AddPosition(detailsTransform,0.5f,new Vector2(460,detailsTransform.anchoredPosition.y),EaseType.QuadInOutEasing);
      }
      else
      {
        ShowDetails(pin);

        UIAnimation.AddPosition(detailsTransform,0.5f,new Vector2(-40,detailsTransform.anchoredPosition.y),EaseType.QuadInOutEasing);
      }

      if (selectedPin.type == IDLEADERBOARDS)
      {
        leaderboardsHandler.Display();
        controllerFSM.SendEvent("DISABLEBUTTON");
      }
      else if (selectedPin.type == IDSEASONINFO)
      {
        seasonInfoHandler.Display();
        controllerFSM.SendEvent("DISABLEBUTTON");
      }
      else if (selectedPin.type == IDMULTIPLAYER)
      {
        if (pin.ftueArrow != null)
        {
          pin.ftueArrow.SetActive(false);
        }

        // Multiplayer pins have hideDetails set, so the branch above skipped ShowDetails. This
        // call is what sends SWITCHMULTIPLAYER.
        ShowDetails(pin);

        controllerFSM.SendEvent("DISABLEBUTTON");
      }

      AudioSystem.Play("buttonTapPositive");
    }

    /// <summary>
    /// Deletes the saved selection so the next Start does not restore it. The FSM button is
    /// disabled and the panel slides to the hidden position even when nothing was selected.
    /// </summary>
    public void Deselect()
    {
      if (selectedPin != null)
      {
        if (selectedPin.selectionAnimator)
        {
          selectedPin.selectionAnimator.enabled = false;
        }
        if (selectedPin.selectionCanvas)
        {
          UIAnimation.AddAlphaAnimation(selectedPin.selectionCanvas,Time.time,0.2f,0.0f,EaseType.LinearEasing);
        }

        ES2.Delete("defaultFile.txt?tag=playerSelectedPin");
      }

      controllerFSM.SendEvent("DISABLEBUTTON");

      selectedPin = null;

      UIAnimation.AddPosition(detailsTransform,0.5f,new Vector2(460,detailsTransform.anchoredPosition.y),EaseType.QuadInOutEasing);

      AudioSystem.Play("buttonTapNegative");
    }

    /// <summary>
    /// tier is one-based here. The choice is saved, cached for the tier, and the first paycheck pin
    /// of that tier is repriced; other pins are left as they are.
    /// </summary>
    public void SelectPaycheckDifficulty(int diff, int tier)
    {
      //Save selected value to player progress
      ES2Settings settings = new ES2Settings();
      settings.encrypt = true;
      settings.encryptionPassword = "YOUR_ES2_ENCRYPTION_PASSWORD";

      ES2.Save<int>(diff,"defaultFile.txt?tag=playerSelectedPaycheckPin"+tier,settings);

      selectedPaycheckPerTier[tier-1] = diff;

      foreach (SelectionPinObject pin in selectionPins)
      {
        if (pin.tier == tier && pin.type == IDPAYCHECK)
        {
          pin.prizeText.text = string.Format("{0:n0}", PaycheckRaceReward(tier-1));
          break;
        }
      }
    }

    /// <summary>
    /// Same as SelectPaycheckDifficulty for the bet choice, with the shown prize doubled.
    /// </summary>
    public void SelectBetAmount(int diff, int tier)
    {
      //Save selected value to player progress
      ES2Settings settings = new ES2Settings();
      settings.encrypt = true;
      settings.encryptionPassword = "YOUR_ES2_ENCRYPTION_PASSWORD";

      ES2.Save<int>(diff,"defaultFile.txt?tag=playerSelectedBettingPin"+tier,settings);

      selectedBetPerTier[tier-1] = diff;

      foreach (SelectionPinObject pin in selectionPins)
      {
        if (pin.tier == tier && pin.type == IDGAMBLING)
        {
          pin.prizeText.text = string.Format("{0:n0}", GamblingRaceReward(tier-1)*2);
          break;
        }
      }
    }

    /// <summary>
    /// Popup callback. The button number is ignored, and the FSM goes back before the search is
    /// cancelled.
    /// </summary>
    private void CancelMultiplayerSearch(int num)
    {
      controllerFSM.SendEvent("SHOWPREVIOUS");

      GameSparksManager.CancelMatchSearch();
    }

    /// <summary>
    /// Searches at tier 0 and appends progress text to the search popup. The second callback sends
    /// SHOWRACE.
    /// </summary>
    private void FindMatch()
    {
      PopupHandler.singleton.multiplayerSearchPopup.contentText.text+="Finding Match...\n";

      GameSparksManager.FindMatch(0,(success,info) => {
        if (success)
        {
          PopupHandler.singleton.multiplayerSearchPopup.contentText.text+="Found!\n"+info;
        }
        else
        {
          PopupHandler.singleton.multiplayerSearchPopup.contentText.text+="Failed:\n"+info;
        }

      },() => {
        controllerFSM.SendEvent("SHOWRACE");
      },false,null,null);
    }

    /// <summary>
    /// Needs a selected pin, since its tier picks the race settings that are saved as the active
    /// multiplayer race. The search popup opens only when the player's saved cash covers the saved
    /// entry fee; otherwise the short-of-funds popup is shown and sends the player to the store.
    /// </summary>
    public void DoMultiplayerSearch()
    {
      MultiplayerRaceSettings raceSettings = new MultiplayerRaceSettings(selectedPin.tier);

      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsPrize",raceSettings.prizeMoney);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsEntryFee",raceSettings.entryFee);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsMaxCardLevel",raceSettings.maxCardLevel);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsRPGain",raceSettings.rpGain);
      FTUEHandler.Save<int>("activeMultiplayerRaceSettingsTier",raceSettings.tier);
      FTUEHandler.Save<bool>("activeMultiplayerRaceSettingsAIType",false);

      PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceDifficulty").Value = 1;
      PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = raceSettings.prizeMoney;
      PlayMakerGlobals.Instance.Variables.FindFsmString("RaceType").Value = "Multiplayer";

      bool useAI = false;

      // Tutorial state 10 turns this search into an AI race with a fixed opponent and a saved
      // entry fee of 0, and advances the state to 11.
      if (FTUEHandler.Load<int>("ftue_state", 1) == 10)
      {
        FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load<int>("ftue_state", 1),11);
        FTUEHandler.Save<int>("ftue_state",11);

        FTUEHandler.Save<bool>("activeMultiplayerRaceSettingsAIType",true);
        FTUEHandler.Save<int>("activeMultiplayerRaceSettingsEntryFee",0);

        useAI = true;

        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value = "vehicleAudiS3";
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCaliperColor").Value = "red";
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentColor").Value = "purple";
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentPlate").Value = "SAB-ER";
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentRims").Value = "wheelAudiS3";
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentHeight").Value = 2;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value = 1;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value = 1;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value = 1;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value = 1;
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value = 1;

        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCard0").Value = "pistolJ22";
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard0Level").Value = 2;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCard1").Value = "afterburner";
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard1Level").Value = 2;
        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCard2").Value = "burnout";
        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard2Level").Value = 1;

        PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value = 10;

        PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = "Sabrina";

        // The cached opponent picture is deleted when it exists.
        if (ES2.Exists("OpponentProfilePic.png"))
        {
          ES2.Delete("OpponentProfilePic.png");
        }
      }

      // Compares against the saved fee, not raceSettings, so the tutorial's fee of 0 passes for
      // any non-negative cash.
      if (FTUEHandler.Load<int>("playerCashMoney",0) < FTUEHandler.Load<int>("activeMultiplayerRaceSettingsEntryFee",0))
      {
        PopupHandler.singleton.shortOfFundsPopup.Display(controllerFSM.gameObject);
        PopupHandler.singleton.shortOfFundsPopup.automaticallyGoToStoreScene = true;

        PlayMakerGlobals.Instance.Variables.GetFsmString("IAPShopPreviousLevel").Value = "GameModeSelection";

        AudioSystem.Play("contentLocked");
      }
      else
      {
        // The player is added to the tier's league only when the search popup is opened.
        popupMultiplayerSearch.Display(controllerFSM, selectedPin.tier, useAI);

        GameSparksManager.AddPlayerToLeague(raceSettings.tier);
      }
    }

    /// <summary>
    /// Race values per multiplayer tier. Tier 3 gives 30 RP, card level cap 6, entry fee 5250 and
    /// prize 10500.
    /// </summary>
    public class MultiplayerRaceSettings
    {
      public int tier;
      public int rpGain;
      public int entryFee;
      public int prizeMoney;
      public int maxCardLevel;
      public string titlePart1;
      public string titlePart2;

      public MultiplayerRaceSettings(int tier)
      {
        this.tier = tier;
        this.rpGain = 10*tier;
        this.maxCardLevel = 2*tier;

        // Tiers outside 1 to 5 leave the entry fee at 0, which makes the prize 0, and the titles
        // null.
        switch (tier)
        {
          case 1:
            titlePart1 = "WEST";
            titlePart2 = "AVENUE";
            this.entryFee = 1250;
            break;
          case 2:
            titlePart1 = "VALLEY";
            titlePart2 = "DRIVE";
            this.entryFee = 2500;
            break;
          case 3:
            titlePart1 = "EAST";
            titlePart2 = "AVENUE";
            this.entryFee = 5250;
            break;
          case 4:
            titlePart1 = "14TH";
            titlePart2 = "STREET";
            this.entryFee = 9000;
            break;
          case 5:
            titlePart1 = "HUDSON";
            titlePart2 = "DRIVE";
            this.entryFee = 13750;
            break;
        }

        // The prize is always twice the entry fee.
        this.prizeMoney = 2*entryFee;
      }
    }
}
