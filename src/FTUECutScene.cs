/*
 * Plays one of two scripted first-run cutscenes, chosen in Start by scene name. The after-race one
 * fades in, drives the player car and then the first boss car at velocities derived from their z
 * positions, switching cameras, and shows a popup whose button continues the boss drive, fades
 * through the loading screen and loads the game-mode scene. The pre-race one shows a manager
 * popup; TextChange swaps its text and sets a callback revealing the case arrow. OpenCase animates
 * the case, deals cards and, after a last popup, writes race and player setup to PlayMaker globals
 * and saved keys before loading the loading screen.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Google2u;

public class FTUECutScene : MonoBehaviour
{
    public GameObject loadingScreenContainer;
    public CanvasGroup fadeCanvasGroup;
    public Popup popup;
    public Transform playerCarTransform;
    public Transform[] bossCarTransforms;
    public GameObject[] cameraObjects;
    public Sprite playerSprite;
    public Sprite opponentSprite;
    public PopupCutscene cutscenePopup;
    public LensFlare caseFlare;
    public CanvasGroup vignetteEffect;
    public CanvasGroup caseArrowCG;
    public Transform caseTopTransform;
    public CutsceneCardFlipper cardFlipper;

    IEnumerator AfterRaceCutscene()
    {
        // Fade in
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.3f, 0);

        // Covers the 0.3 s fade plus a one-second hold.
        yield return new WaitForSeconds(1.3f);

        AudioSystem.SwitchToTrack("cityAmbience");

        // Fade out
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.3f, 1);

        // Skip Loading Screen
        yield return new WaitForSeconds(0.3f);

        // Assume first child for cars
        playerCarTransform = playerCarTransform.GetChild(0);
        // The fields are replaced by their first children, so a second run would descend another
        // level.
        for (int i = 0; i < bossCarTransforms.Length; i++)
        {
            bossCarTransforms[i] = bossCarTransforms[i].GetChild(0);
        }

        // Starts the player ten units back in local z; the loop below drives it until z reaches
        // -0.3.
        playerCarTransform.localPosition = new Vector3(0, 0, -10);

        // Disable Loading Screen
        loadingScreenContainer.SetActive(false);

        // Re-enable cars & fade out simultaneously
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.3f, 0);

        // Drive cars
        Rigidbody playerRB = playerCarTransform.GetComponent<Rigidbody>();
        Rigidbody bossRB = bossCarTransforms[0].GetComponent<Rigidbody>();
        while (playerCarTransform.localPosition.z < -0.3f)
        {
            // At z = -10 the clamp gives -1 and speed 4; at z = -0.4 it gives -0.2 and speed 0.16,
            // so the car slows as it arrives.
            float speedFac = Mathf.Clamp(playerCarTransform.localPosition.z / 2, -1, -0.1f);
            playerRB.velocity = new Vector3(-speedFac * speedFac * 4, 0, 0);

            // The boss starts only after the player passes -0.5, at 1.6 times its clamped factor.
            if (playerCarTransform.localPosition.z > -0.5f)
            {
                speedFac = Mathf.Clamp(bossCarTransforms[0].localPosition.z + 0.15f, 0.1f, 1);
                bossRB.velocity = new Vector3(speedFac * 1.6f, 0, 0);
            }
            yield return null;

        }

        playerRB.velocity = new Vector3(0, 0, 0);

        cameraObjects[0].SetActive(false);
        cameraObjects[1].SetActive(true);
        yield return new WaitForSeconds(0.5f);

        // Drive boss
        bool swappedCamera = false;
        bool showedPopup = false;
        // playerRB now refers to the boss body for the rest of this coroutine.
        playerRB = bossRB;

        while (bossCarTransforms[0].localPosition.z < 7.5f)
        {
            float speedFac = 0;
            // Below z 4 the boss accelerates: z = 0 gives 0.24, and z 0.85 or more gives 1.6.
            if (bossCarTransforms[0].localPosition.z < 4)
            {
                speedFac = Mathf.Clamp(bossCarTransforms[0].localPosition.z + 0.15f, 0.1f, 1);
                playerRB.velocity = new Vector3(speedFac * 1.6f, 0, 0);
            }
            else
            {
                // The third camera is switched on once, on the first frame past z 4.
                if (!swappedCamera)
                {
                    swappedCamera = true;
                    cameraObjects[1].SetActive(false);
                    cameraObjects[2].SetActive(true);
                }
                // Past z 4 it brakes: z = 7 gives 0.8 squared times 1.6, about 1.02, and near 7.5
                // the 0.3 floor gives 0.144.
                speedFac = Mathf.Clamp(7.8f - bossCarTransforms[0].localPosition.z, 0.3f, 1);
                playerRB.velocity = new Vector3(speedFac * speedFac * 1.6f, 0, 0);
            }
            yield return null;
        }

        if (!showedPopup)
        {
            if (bossCarTransforms[0].localPosition.z > 7.5f)
            {
                showedPopup = true;
                AudioSystem.Play("characterPopup");

                Sprite bingo = null;
                // Looks up the avatar by key in the hashtable proxy named tournamentAvatars on the
                // Data object.
                PlayMakerHashTableProxy[] tables = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
                foreach (PlayMakerHashTableProxy table in tables)
                {
                    if (table.referenceName == "tournamentAvatars")
                    {
                        bingo = table.preFillSpriteList[table.preFillKeyList.FindIndex(
                                (string m) => { return m == "tier5boss3Large"; }
                            )];
                        break;
                    }
                }

                // The track is muted while the popup shows; ContinueCutscene restores it to 0.5.
                AudioSystem.AdjustTrackVolume(0f);
                popup.Display(bingo, "tournamentTier5Race3Name", "tournamentTier5Race3Title",
                        "FTUECutScene1Title", "FTUECutScene1Content", "FTUECutScene1Button", GameObject.Find("Data"));
                // Assigned after Display; the button starts ContinueCutscene.
                popup.delegateEvent = delegate (int i)
                {
                    AudioSystem.Play("buttonTapPositive");
                    StartCoroutine(ContinueCutscene());
                };
            }
        }

        // Stops the boss; ContinueCutscene sets its velocity again after the button press.
        playerRB.velocity = new Vector3(0, 0, 0);

    }
    
    IEnumerator TextChange()
    {
        // Hides the button, slides the text toward x = -100 and fades it out, then waits 0.4 s
        // before swapping the text.
        UIAnimation.AddAlphaAnimation(cutscenePopup.buttonCanvasGroup, Time.time, 0.25f, 0f);
        UIAnimation.AddPosition(cutscenePopup.contentText.rectTransform, 0.4f, new Vector2(-100f, cutscenePopup.contentText.rectTransform.anchoredPosition.y));
        UIAnimation.AddColorAnimation(cutscenePopup.contentText, Time.time, 0.3f, new Color(1, 1, 1, 0));
        yield return new WaitForSeconds(0.4f);
        cutscenePopup.contentText.text = Localization.GetString("ftueStartCutScene2Content");
        cutscenePopup.buttonText.text = Localization.GetString("ftueStartCutScene2Button");
        // Resets x to 0 so the new text slides from there toward -50 as it fades in.
        cutscenePopup.contentText.rectTransform.anchoredPosition = new Vector2(0, cutscenePopup.contentText.rectTransform.anchoredPosition.y);
        UIAnimation.AddPosition(cutscenePopup.contentText.rectTransform, 0.4f, new Vector2(-50f, cutscenePopup.contentText.rectTransform.anchoredPosition.y));
        UIAnimation.AddColorAnimation(cutscenePopup.contentText, Time.time, 0.3f, new Color(1, 1, 1, 1));
        // The next press shows the case arrow and closes the popup, leaving OpenCase to continue.
        cutscenePopup.callback = delegate ()
        {
            AudioSystem.Play("buttonTapPositive");
            UIAnimation.AddAlphaAnimation(caseArrowCG, Time.time, 0.5f, 1);
            cutscenePopup.Exit();
        };
        yield return new WaitForSeconds(0.4f);
        // The button returns only after the new text has settled.
        UIAnimation.AddAlphaAnimation(cutscenePopup.buttonCanvasGroup, Time.time, 0.3f, 1f);
    }

    IEnumerator PreRaceCutscene()
    {
        // Fade in
        fadeCanvasGroup.alpha = 1;
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.3f, 0);
        yield return new WaitForSeconds(0.8f);

        AudioSystem.SwitchToTrack("cityAmbience");
        AudioSystem.Play("characterPopup");

        Sprite managerSprite = null;
        // Finds the manager portrait in the popupCharacterSprites proxy on the Data object.
        PlayMakerHashTableProxy[] tables = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
        foreach (PlayMakerHashTableProxy table in tables)
        {
            if (table.referenceName == "popupCharacterSprites")
            {
                managerSprite = table.preFillSpriteList[table.preFillKeyList.FindIndex(
                        (string m) => { return m == "manager"; }
                    )];
                break;
            }
        }

        // The button callback starts TextChange.
        cutscenePopup.Display(managerSprite, "characterNameManager", "characterRoleManager",
                "ftueStartCutScene1Title", "ftueStartCutScene1Content", "ftueStartCutScene1Button", delegate ()
                {
                    AudioSystem.Play("buttonTapPositive");
                    StartCoroutine(TextChange());
                }
            );
    }

    void Start()
    {
        // Other scene names start no cutscene.
        switch (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name)
        {
            case "cutscene_FTUE_001":
                StartCoroutine(AfterRaceCutscene());
                break;
            case "cutscene_FTUE_Start":
                StartCoroutine(PreRaceCutscene());
                break;
        }
    }

    IEnumerator LoadLoadingScreen()
    {
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.3f, 1f);
        // Waits out the 0.3 s fade before switching scenes.
        yield return new WaitForSeconds(0.3f);
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScreen");
    }

    IEnumerator OpenCaseAnimation()
    {
        UIAnimation.AddAlphaAnimation(caseArrowCG, Time.time, 0.5f, 0);
        UIAnimation.AddAlphaAnimation(vignetteEffect, Time.time, 1, 1); // Vignette (proper gameplay effect)
        float t = 0;
        // Eases the lid to -40 degrees over about one second of frames; because the loop stops at
        // t < 1, the last frame may fall slightly short.
        while (t < 1)
        {
            caseTopTransform.localEulerAngles = new Vector3(0, 0, -UIAnimation.EasingFactor(t, EaseType.QuadInOutEasing) * 40);
            t += Time.deltaTime;
            yield return null;
        }

        cardFlipper.gameObject.SetActive(true);
        cardFlipper.DealCards(2, 0, 0);

        // Runs when the card flipper finishes: the flipper is hidden, and the final popup's button
        // does the race setup.
        cardFlipper.finishAction = delegate ()
        {
            cardFlipper.gameObject.SetActive(false);

            AudioSystem.Play("characterPopup");
            cutscenePopup.Display(null, "characterNameManager", "characterRoleManager",
                "ftueStartCutScene3Title", "ftueStartCutScene3Content", "ftueStartCutScene3Button",
                delegate ()
                {
                    AudioSystem.Play("buttonTapPositive");

                    /* Set the race var *and* store it for load etc. */
                    OpponentsRow opponentName = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(Google2u.Opponents.rowIds.EVA);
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
                    PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = opponentName._Name;
                    PlayMakerGlobals.Instance.Variables.GetFsmString("RaceType").Value = "RankingRace";
                    PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = 0;
                    PlayMakerGlobals.Instance.Variables.GetFsmBool("PlayerMatchOpponent").Value = false;
                    PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceDifficulty").Value = 1;

                    // The variable is reused for a second row, whose vehicle becomes the player's
                    // car.
                    opponentName = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(Google2u.Opponents.rowIds.MIKHAIL);
                    PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName").Value = opponentName._Vehicle;
                    FTUEHandler.Save<string>("playerSelectedCarName", opponentName._Vehicle);
                    // Saved keys are built from the vehicle name, so they follow whichever vehicle
                    // that row names.
                    FTUEHandler.Save<string>("player" + opponentName._Vehicle + "CurrentColor", "darkRed");
                    FTUEHandler.Save<string>("player" + opponentName._Vehicle + "CurrentCaliperColor", "green");
                    FTUEHandler.Save<string>("player" + opponentName._Vehicle + "SelectedRims", "wheelLamborghiniHuracan");
                    FTUEHandler.Save<int>(opponentName._Vehicle + "HeightModifier", 3);
                    CarUpgrades upgradeData = GameObject.Find("Data").GetComponent<CarUpgrades>();
                    // Marks every upgrade row at tier 5 for that vehicle.
                    foreach (string s in upgradeData.rowNames)
                    {
                        CarUpgradesRow r = upgradeData.GetRow(s);
                        FTUEHandler.Save<int>(opponentName._Vehicle + s + "TierOwned", 5);
                    }
                    PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerName").Value = "YOU";

                    // Both sprite textures are saved under fixed file names.
                    ES2.SaveImage(this.playerSprite.texture, "vehicleFordShelbyGT500UserImage.png");
                    ES2.SaveImage(this.opponentSprite.texture, "opponentCarImage.png");

                    // Fades out, then loads the loading screen.
                    StartCoroutine(LoadLoadingScreen());
                }
            );
        };
    }

    public void OpenCase(Button button)
    {
        // Disabling the button stops repeated taps from starting a second animation.
        button.enabled = false;
        StartCoroutine(OpenCaseAnimation());
    }

    IEnumerator ContinueCutscene()
    {
        AudioSystem.AdjustTrackVolume(0.5f);

        // The fade to opaque is scheduled to begin 1.3 s later and last 0.5 s, ending 1.8 s from
        // now.
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time + 1.3f, 0.5f, 1);

        // Real-time deadline matching that fade's end, so the loading screen waits for the fade to
        // finish even if the boss reaches z 10 sooner.
        float timeToSend = Time.realtimeSinceStartup + 1.8f;
        Rigidbody bossRB = bossCarTransforms[0].GetComponent<Rigidbody>();
        while (bossCarTransforms[0].localPosition.z < 10)
        {
            // Accelerates from the 7.5 stop: z = 7.5 gives 0.3 squared times 3 = 0.27, and from z
            // 8.4 the 1.2 cap gives 4.32.
            float speedFac = Mathf.Clamp(bossCarTransforms[0].localPosition.z - 7.2f, 0.1f, 1.2f);
            bossRB.velocity = new Vector3(speedFac * speedFac * 3, 0, 0);
            yield return null;
        }

        if (Time.realtimeSinceStartup < timeToSend)
        {
            yield return new WaitForSeconds(timeToSend - Time.realtimeSinceStartup);
        }

        // Shows the loading screen under the cover, reveals it for about a second, then covers it
        // again before loading.
        loadingScreenContainer.SetActive(true);
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.3f, 0f);
        yield return new WaitForSeconds(1.3f);
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.3f, 1);
        yield return new WaitForSeconds(0.3f);

        // Flag saved before the scene change.
        FTUEHandler.Save<bool>("FTUEDisplayGameModeCutscene", true);

        UnityEngine.SceneManagement.SceneManager.LoadScene("GameModeSelection");
    }
}
