/*
 * Builds the settings scene in code by adding components and linking them to each other. Public
 * Sprite fields of SettingsHandler are filled by reflection before Wire(h) runs. Six objects then
 * get click listeners that call Toggle with their position in an array, and the Facebook popups
 * are created and stored in the handler's fields. The camera setup links a main camera, a
 * CameraFocus whose private fields are set by name, and a UI camera that CameraSync ties to it.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static partial class Scenes
{
    // The settings screen: SettingsHandler's icons, texts and buttons (Toggle 0..5), its Facebook popups, the back
    // button (the back key sends BACK to "SettingsFSM"), a localized label, the logo kept to its sprite's aspect, the
    // orbit camera with its focus and the UI camera following its view, and the spinning backdrop.
    static void BuildSettingsHandler()
    {
        Common();
        RectTransform canvas = Canvas("SettingsCanvas");
        PlayMakerFSM fsm = Fsm("SettingsFSM");
        SettingsHandler h = Ui<SettingsHandler>("Settings", canvas);
        // GetFields() with no flags returns only public fields, and the type test is exact, so a
        // Sprite[] field or a non-public Sprite field is left alone. Each match gets Blank called
        // with its own field name.
        foreach (FieldInfo f in typeof(SettingsHandler).GetFields())
            if (f.FieldType == typeof(Sprite))
                f.SetValue(h, Blank(f.Name));
        Wire(h);
        // The array position is the Toggle argument: musicButton is 0, soundImage 1,
        // notificationImage 2, the cloud buttons 3 and 4, and facebookButtonImage 5. Only
        // musicButton is made here; the other five are read from h's fields, which must be
        // non-null by now.
        GameObject[] buttons = { Ui("musicButton", h.transform).gameObject, h.soundImage.gameObject, h.notificationImage.gameObject,
            h.cloudUploadButton.gameObject, h.cloudDownloadButton.gameObject, h.facebookButtonImage.gameObject };
        for (int i = 0; i < buttons.Length; i++)
        {
            // A for loop shares one i across iterations and the lambda captures the variable, so
            // without this copy all six buttons would call Toggle(6) after the loop ends.
            int n = i;
            buttons[i].AddComponent<Button>().onClick.AddListener(() => h.Toggle(n));
        }
        Ui<StaticLocalization>("CloudSaveLabel", h.cloudUploadButton.transform).reference = "CloudSave";
        Image logo = Ui<Image>("Logo", canvas);
        logo.sprite = Sprite.Create(new Texture2D(8, 4), new Rect(0, 0, 8, 4), new Vector2(0.5f, 0.5f));
        logo.gameObject.AddComponent<AspectRatioFitter>();
        logo.gameObject.AddComponent<ImageAspectFitter>();

        GameObject back = Ui<Button>("BackButton", canvas).gameObject;
        PlayMakerUGuiComponentProxy proxy = back.AddComponent<PlayMakerUGuiComponentProxy>();
        proxy.fsmEventSetup.gameObject = fsm.gameObject;
        proxy.fsmEventSetup.customEventName = "BACK";
        back.AddComponent<AndroidBackButtonHandler>();

        Popups(canvas);
        h.popupFBLogin = (PopupFBLogin)Popup("popupFBLogin", typeof(PopupFBLogin), canvas);
        h.popupFBLogout = (PopupFBLogout)Popup("popupFBLogout", typeof(PopupFBLogout), canvas);
        // Exit is index 0 and Logout is index 1. This line must come after the Popup call, because
        // both buttons are parented under popupFBLogout.
        h.popupFBLogout.buttons = new[] { Ui<Button>("Exit", h.popupFBLogout.transform), Ui<Button>("Logout", h.popupFBLogout.transform) };

        Camera main = Go("MainCamera").AddComponent<Camera>();
        main.gameObject.AddComponent<KGFOrbitCam>();
        CameraFocus focus = main.gameObject.AddComponent<CameraFocus>();
        // Each pair is a private field name and the value to store in it. GetField returns null
        // for a name that does not exist, and SetValue on that null then throws, so these strings
        // must match CameraFocus's declarations.
        foreach (object[] f in new[] { new object[] { "m_camera", main }, new object[] { "m_depthOfField", main.gameObject.AddComponent<DepthOfField>() }, new object[] { "m_focusDelay", 2f } })
            typeof(CameraFocus).GetField((string)f[0], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(focus, f[1]);
        Go("Backdrop").AddComponent<BoxCollider>().transform.position = new Vector3(0, 0, 5);
        MeshRenderer sky = Go("Skybox").AddComponent<MeshRenderer>();
        sky.sharedMaterial = new Material((Shader)null);
        sky.gameObject.AddComponent<SetRotation>();
        UICameraFix fix = canvas.gameObject.AddComponent<UICameraFix>();
        fix.camera = Go("UICamera", canvas).AddComponent<Camera>();
        CameraSync sync = fix.camera.gameObject.AddComponent<CameraSync>();
        sync.baseCam = main;
        sync.thisCam = fix.camera;
        Go("EventSystem", canvas).AddComponent<EventSystem>().pixelDragThreshold = 5;
    }
}
