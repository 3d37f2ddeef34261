/*
 * Builders for the first scene, the two tutorial cutscenes, the loading screen and the garage,
 * found by Scenes.Build through the names that follow `Build`. Each one starts from Common's
 * shared objects, then adds a canvas and that scene's components, using the layout helpers from
 * the other part of Scenes. Cutscene holds the setup both cutscenes share, and Audio and Sound
 * fill the audio system of the first scene.
 */
using System;
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Sound ids that get an AudioFile; Audio adds the sound of each WeaponCardStats row to these.
    /// </summary>
    static readonly string[] sounds = { "buttonTapNegative", "buttonTapPositive", "buyClick", "cameraWhoosh", "cardActivate", "cardFlipped",
        "cardNewFound", "cardRevealed", "cardUpgrade", "characterPopup", "contentLocked", "dealCards", "levelup", "moneyGain",
        "resultScreenPrizePopup", "shootTap", "wildcardRewardMultiplier", "wildcardFuelSaver", "wildcardBurnout", "wildcardArmor",
        "wildcardHeadstart", "wildcardMarksman", "wildcardBottleDoubler" };
    static readonly string[] tracks = { "cityAmbience" };

    /// <summary>
    /// Order matters: Common makes Data before Audio reads WeaponCardStats from it, and the
    /// GameSparksManager object must exist before GameObject.Find can give IAPInit a place.
    /// </summary>
    static void BuildAudioPreperation()
    {
        Common();
        RectTransform canvas = Canvas("SplashCanvas");
        Ftue(canvas);
        Popups(canvas);
        Audio();
        foreach (Type t in new[] { typeof(GameSparksManager), typeof(SocialHandler), typeof(FirebaseHandler), typeof(FuelRegeneration) })
            Go(t.Name).AddComponent(t);
        GameObject.Find("GameSparksManager").AddComponent<IAPInit>();
    }

    static void Audio()
    {
        AudioSystem system = Go("AudioSystem").AddComponent<AudioSystem>();
        system.soundEffects = Go("SoundEffects", system.transform);
        system.musicTracks = Go("MusicTracks", system.transform);
        WeaponCardStats weapons = Data.GetComponent<WeaponCardStats>();
        // Distinct keeps one AudioFile per id when a weapon's sound repeats a listed one or
        // another weapon's.
        foreach (string id in sounds.Concat(weapons.rowNames.Select(r => weapons.GetRow(r)._Sound)).Distinct())
            Sound(id, system.soundEffects.transform);
        foreach (string id in tracks)
            Sound(id, system.musicTracks.transform);
    }

    static void Sound(string id, Transform parent)
    {
        AudioFile file = Go(id, parent).AddComponent<AudioFile>();
        file.identifier = id;
        // Three silent clips named id0 to id2, each 4410 mono samples at 44100 Hz, which is 0.1
        // seconds.
        file.clips = Enumerable.Range(0, 3).Select(i => AudioClip.Create(id + i, 4410, 1, 44100, false)).ToArray();
    }

    /// <summary>
    /// Sets the FTUECutScene fields both cutscenes use: a fade group, a hidden loading screen, two
    /// popups made directly by Popup, two blank sprites and three root cameras Camera0 to Camera2.
    /// The scene's usual PopupHandler popups come last.
    /// </summary>
    static FTUECutScene Cutscene(RectTransform canvas)
    {
        Common();
        FTUECutScene scene = Go("Cutscene").AddComponent<FTUECutScene>();
        scene.fadeCanvasGroup = Ui<CanvasGroup>("Fade", canvas);
        scene.fadeCanvasGroup.gameObject.AddComponent<CanvasAutoDisable>();
        scene.loadingScreenContainer = Ui("LoadingScreen", canvas).gameObject;
        scene.loadingScreenContainer.SetActive(false);
        scene.popup = (Popup)Popup("Popup", typeof(Popup), canvas);
        scene.cutscenePopup = (PopupCutscene)Popup("CutscenePopup", typeof(PopupCutscene), canvas);
        scene.playerSprite = Blank("player");
        scene.opponentSprite = Blank("opponent");
        scene.cameraObjects = Enumerable.Range(0, 3).Select(i => Go("Camera" + i).AddComponent<Camera>().gameObject).ToArray();
        Popups(canvas);
        return scene;
    }

    /// <summary>
    /// Common is not called here because Cutscene calls it. The case arrow starts transparent, the
    /// flipper's card template sits under an inactive Templates parent, and the flipper itself
    /// starts inactive.
    /// </summary>
    static void Buildcutscene_FTUE_Start()
    {
        RectTransform canvas = Canvas("CutsceneCanvas");
        FTUECutScene scene = Cutscene(canvas);
        scene.vignetteEffect = Ui<CanvasGroup>("Vignette", canvas);
        scene.caseArrowCG = Ui<CanvasGroup>("CaseArrow", canvas);
        scene.caseArrowCG.alpha = 0f;
        scene.caseFlare = Go("CaseFlare").AddComponent<LensFlare>();
        scene.caseTopTransform = Go("CaseTop", Go("Case").transform).transform;
        Ui<Button>("CaseButton", canvas);
        CutsceneCardFlipper flipper = Ui<CutsceneCardFlipper>("CardFlipper", canvas);
        flipper.blockerObject = Ui("Blocker", flipper.transform).gameObject;
        flipper.darkenCanvasGroup = Ui<CanvasGroup>("Darken", flipper.transform);
        flipper.newCardCanvasGroup = Ui<CanvasGroup>("NewCard", flipper.transform);
        flipper.cardOverlayGroup = Ui<CanvasGroup>("CardOverlay", flipper.transform);
        flipper.cardPrefab = Card("Card", Templates()).gameObject;
        flipper.gameObject.SetActive(false);
        scene.cardFlipper = flipper;
    }

    // The cars drive along world x: the player's parent faces -x and the boss's +x, so each car's local z grows as the
    // cutscene drives it.
    static void Buildcutscene_FTUE_001()
    {
        FTUECutScene scene = Cutscene(Canvas("CutsceneCanvas"));
        // With yaw -90, local z points to world -x, so the player's car at local z -10 sits at
        // world x +10 while the boss's car is at the origin.
        scene.playerCarTransform = CutsceneCar("PlayerCar", -90f, -10f);
        scene.bossCarTransforms = new[] { CutsceneCar("BossCar", 90f, 0f) };
        // Only Camera0 stays active when the cutscene starts.
        scene.cameraObjects[1].SetActive(false);
        scene.cameraObjects[2].SetActive(false);
    }

    static Transform CutsceneCar(string name, float yaw, float z)
    {
        // Returns the yawed parent, not the car; the Rigidbody is on the child named Car.
        Transform parent = Go(name).transform;
        parent.rotation = Quaternion.Euler(0f, yaw, 0f);
        Transform car = Go("Car", parent).transform;
        car.localPosition = new Vector3(0f, 0f, z);
        car.gameObject.AddComponent<Rigidbody>();
        return parent;
    }

    static void BuildLoadingScreen()
    {
        Common();
        Canvas("LoadingCanvas");
    }

    /// <summary>
    /// GarageFSM is a second state machine object beside the shared FSM. The top bar gets the image
    /// and RP handlers, and the card strip gets three slots, Slot0 to Slot2.
    /// </summary>
    static void BuildGarage()
    {
        Common();
        RectTransform canvas = Canvas("GarageCanvas");
        Fsm("GarageFSM");
        Ftue(canvas);
        RectTransform bar = TopBar(canvas);
        Wire(bar.gameObject.AddComponent<TopBarImageHandler>());
        Wire(Ui<TopBarRPHandler>("RP", bar));
        CardTopHandler strip = Ui<CardTopHandler>("CardStrip", canvas);
        strip.cards = Enumerable.Range(0, 3).Select(i => StripCard("Slot" + i, strip.transform)).ToArray();
        Ui<CardsNotificationIconHandler>("KeysBadge", canvas);
        Wire(Ui<GarageSideDrawer>("SideDrawer", canvas));
        Ui<Cheats>("Cheats", canvas);
        Popups(canvas);
        CarOnShow();
        GarageOfE(canvas);
        GarageOfI(canvas);
        GarageOfL(canvas);
        GarageOfM(canvas);
    }

    // The strip's slots show child 0 when empty and child 1 when a card is equipped.
    static CardObject StripCard(string name, Transform parent)
    {
        CardObject card = Card(name, parent);
        // SetSiblingIndex moves these ahead of the children Card already made, which would
        // otherwise hold indexes 0 and 1.
        Ui("Empty", card.transform).SetSiblingIndex(0);
        Ui("Equipped", card.transform).SetSiblingIndex(1);
        return card;
    }
}
