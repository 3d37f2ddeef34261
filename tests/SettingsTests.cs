/*
 * Tests the settings scene and the cloud save options given to the host at start. Open loads the
 * scene past the tutorial and returns its handler, and Click presses a UI button and waits one
 * frame for its effects. Several tests restart the host on the same save folder to check what was
 * saved, or pass --icloud-save with "tag;type;value" entries to provide a cloud save, and
 * --icloud-change to make it arrive later.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class SettingsTests : HostTest
{
    static SettingsHandler Open()
    {
        Command("put ftue_state 999");
        Command("scene SettingsHandler");
        // Three frames let the handler set up its images before the test reads them.
        Frames(3);
        return GameObject.Find("Settings").GetComponent<SettingsHandler>();
    }

    static void Click(string button)
    {
        GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
        Frames(1);
    }

    /// <summary>
    /// Each sound object holds one child per source it is playing, so an unchanged count means no
    /// tap sound played.
    /// </summary>
    static int Sources(string sound)
    {
        return GameObject.Find(sound).transform.childCount;
    }

    [Fact]
    public void TogglesSwitchMusicSoundAndNotificationsSavedAndShown()
    {
        SettingsHandler s = Open();
        Assert.Equal("soundEnabled", s.soundImage.sprite.name);
        Click("musicButton");
        Assert.False(AudioSystem.musicEnabled);
        Assert.Equal("settingsMusic = False", Command("save settingsMusic"));
        Click("musicButton");
        Assert.True(AudioSystem.musicEnabled);
        Click("soundImage");
        Assert.False(AudioSystem.soundsEnabled);
        Assert.Equal("soundDisabled", s.soundImage.sprite.name);
        int taps = Sources("buttonTapPositive");
        // Sounds are off at this point, so this tap must not add a source under buttonTapPositive.
        Click("notificationImage");
        Assert.Equal(taps, Sources("buttonTapPositive"));
        Assert.Equal("settingsNotifications = False", Command("save settingsNotifications"));

        // Turned on in memory just before the restart, so the false values that follow can only
        // come from the save.
        AudioSystem.soundsEnabled = AudioSystem.musicEnabled = true;
        HostApp.Start(new[] { "--save", saveFolder });
        Assert.False(AudioSystem.soundsEnabled);
        Assert.False(AudioSystem.musicEnabled);
        s = Open();
        Assert.Equal("soundDisabled", s.soundImage.sprite.name);
        Assert.Equal("notificationDisabled", s.notificationImage.sprite.name);
    }

    [Fact]
    public void CloudSyncTurnsOffOnlyWhenConfirmed()
    {
        SettingsHandler s = Open();
        Assert.True(SocialHandler.syncCloud);
        Click("cloudUploadButton");
        // Button1 cancels the turn-off and leaves sync on. Button2 confirms it.
        Assert.Equal("Your progress will no longer be saved to the cloud.", PopupHandler.singleton.cloudTurningOffPopup.contentText.text);
        Command("call cloudTurningOffPopup Popup Button1Press");
        Assert.True(SocialHandler.syncCloud);
        // Half a second passes before the button is clicked again.
        Seconds(0.5f);
        Click("cloudUploadButton");
        Command("call cloudTurningOffPopup Popup Button2Press");
        Assert.False(SocialHandler.syncCloud);
        Assert.Equal("syncCloud = False", Command("save syncCloud"));
        Assert.Equal("cloudUploadDisabled", s.cloudUpload.sprite.name);
        Assert.Equal("blueSprite", s.cloudDownloadButton.sprite.name);
        // With sync off, the same button opens the turn-on popup.
        Click("cloudUploadButton");
        Assert.True(PopupHandler.singleton.cloudTurningOnPopup.gameObject.activeSelf);
    }

    [Fact]
    public void LoadCloudProgressFadesAndOpensTheGarageWithTheCloudSave()
    {
        // The lone "x" entry has no type or value. The checks cover only the three well-formed
        // entries, and cloud sync starts off.
        HostApp.Start(new[] { "--save", saveFolder, "--icloud-save", "ftue_state;int;999,playerCashMoney;int;777,playerName;string;Ace,x" });
        Open();
        Assert.False(SocialHandler.syncCloud);
        Click("cloudDownloadButton");
        Assert.Equal("Loading your progress from the cloud...", PopupHandler.singleton.cloudLoadingProgressPopup.contentText.text);
        Command("call cloudLoadingProgressPopup Popup Button2Press");
        // At 0.2 seconds the settings scene is still showing. By 0.5 seconds the Garage has loaded
        // with the cloud values, and sync is on.
        Seconds(0.2f);
        Assert.Equal("SettingsHandler", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Seconds(0.3f);
        Assert.Equal("Garage", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("playerCashMoney = 777", Command("save playerCashMoney"));
        Assert.Equal("playerName = Ace", Command("save playerName"));
        Assert.True(SocialHandler.syncCloud);
    }

    [Fact]
    public void ASaveAnotherDeviceWritesReplacesTheLocalSaveOnlyWhenItComes()
    {
        string tags = "playerCashMoney;int;4321,playerName;string;Cloudy";
        HostApp.Start(new[] { "--save", saveFolder, "--icloud-save", tags });
        Command("put playerCashMoney 700");
        // Without --icloud-change, the cloud save never replaces the local 700, even after five
        // seconds.
        Seconds(5f);
        Assert.Equal("playerCashMoney = 700", Command("save playerCashMoney"));
        HostApp.Start(new[] { "--save", saveFolder, "--icloud-save", tags, "--icloud-change", "3" });
        Command("put playerCashMoney 700");
        // With --icloud-change 3, the local value survives 2.5 seconds and is replaced by 3.5
        // seconds, after the log records the external load.
        Seconds(2.5f);
        Assert.Equal("playerCashMoney = 700", Command("save playerCashMoney"));
        Seconds(1f);
        Assert.Equal("playerCashMoney = 4321", Command("save playerCashMoney"));
        Assert.Equal("playerName = Cloudy", Command("save playerName"));
        Assert.Contains("External file load.", log);
    }

    [Fact]
    public void FacebookButtonLogsInAndOut()
    {
        SettingsHandler s = Open();
        Assert.Equal("LOGIN", s.facebookButtonText.text);
        Click("facebookButtonImage");
        Command("call popupFBLogin PopupFBLogin Login");
        // Login completes within five frames, changing the button to LOGOUT with a grey sprite.
        Frames(5);
        Assert.Equal("LOGOUT", s.facebookButtonText.text);
        Assert.Equal("greySprite", s.facebookButtonImage.sprite.name);
        Click("facebookButtonImage");
        Command("call popupFBLogout PopupFBLogout Logout");
        Assert.Equal("LOGIN", s.facebookButtonText.text);
    }

    [Fact]
    public void SettingsSceneHelpersRun()
    {
        // Cleared first, so the final check covers only errors raised by this scene.
        errors.Clear();
        Command("scene SettingsHandler");
        Camera ui = GameObject.Find("UICamera").GetComponent<Camera>();
        // The UI camera is off on the first frame and on by the second.
        Frames(1);
        Assert.False(ui.enabled);
        Frames(1);
        Assert.True(ui.enabled);
        Assert.Equal(10, GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>().pixelDragThreshold);
        Assert.Equal("Cloud save", GameObject.Find("CloudSaveLabel").GetComponent<Text>().text);
        Assert.Equal(2f, GameObject.Find("Logo").GetComponent<AspectRatioFitter>().aspectRatio);
        Camera main = GameObject.Find("MainCamera").GetComponent<Camera>();
        main.fieldOfView = 40f;
        // After three seconds the UI camera takes the main camera's field of view, and depth of
        // field has a focal length near 4.5.
        Seconds(3f);
        Assert.Equal(40f, ui.fieldOfView);
        Assert.Equal(4.5f, main.GetComponent<DepthOfField>().focalLength, 1);

        PlayMakerFSM fsm = GameObject.Find("SettingsFSM").GetComponent<PlayMakerFSM>();
        Command("key Escape");
        // Two Escape presses send only one BACK event to the settings FSM.
        Command("key Escape");
        Assert.Equal(1, fsm.receivedEvents.Count(e => e == "BACK"));
        Assert.Empty(errors);
    }
}
