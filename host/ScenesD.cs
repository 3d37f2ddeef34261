using System;
using System.Linq;
using Google2u;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] sounds = { "buttonTapNegative", "buttonTapPositive", "buyClick", "cameraWhoosh", "cardActivate", "cardFlipped",
        "cardNewFound", "cardRevealed", "cardUpgrade", "characterPopup", "contentLocked", "dealCards", "levelup", "moneyGain",
        "resultScreenPrizePopup", "shootTap", "wildcardRewardMultiplier", "wildcardFuelSaver", "wildcardBurnout", "wildcardArmor",
        "wildcardHeadstart", "wildcardMarksman", "wildcardBottleDoubler" };
    static readonly string[] tracks = { "cityAmbience" };

    static void BuildAudioPreperation()
    {
        Common();
        RectTransform canvas = Canvas("SplashCanvas");
        Wire(Ui<FTUEHandler>("FTUEHandler", canvas));
        Popups(canvas);
        Audio();
        foreach (Type t in new[] { typeof(GameSparksManager), typeof(SocialHandler), typeof(FirebaseHandler), typeof(FuelRegeneration), typeof(IAPInit) })
            Go(t.Name).AddComponent(t);
    }

    static void Audio()
    {
        AudioSystem system = Go("AudioSystem").AddComponent<AudioSystem>();
        system.soundEffects = Go("SoundEffects", system.transform);
        system.musicTracks = Go("MusicTracks", system.transform);
        WeaponCardStats weapons = Data.GetComponent<WeaponCardStats>();
        foreach (string id in sounds.Concat(weapons.rowNames.Select(r => weapons.GetRow(r)._Sound)).Distinct())
            Sound(id, system.soundEffects.transform);
        foreach (string id in tracks)
            Sound(id, system.musicTracks.transform);
    }

    static void Sound(string id, Transform parent)
    {
        AudioFile file = Go(id, parent).AddComponent<AudioFile>();
        file.identifier = id;
        file.clips = Enumerable.Range(0, 3).Select(i => AudioClip.Create(id + i, 4410, 1, 44100, false)).ToArray();
    }
}
