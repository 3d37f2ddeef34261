/*
 * Drives the settings screen. Start loads the saved music, sound and notification flags from an
 * encrypted save into AudioSystem and a local array. Toggle is the entry point for every button,
 * numbered 0 to 5. It flips and saves the flags, and sends cloud-sync and social login presses
 * through confirmation popups, registering SwitchCloudSync or LoadProgress as their callbacks.
 * Update redraws the cloud and login buttons every frame from the static state in SocialHandler
 * and GameSparksManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class SettingsHandler : MonoBehaviour
{
	public Image notificationImage;
	public Sprite notificationEnabled, notificationDisabled;

	public Image soundImage;
	public Sprite soundEnabled, soundDisabled;

	public Image cloudUpload;
	public Image cloudUploadButton;
	public Sprite cloudUploadEnabled, cloudUploadDisabled;

	public Image cloudDownload;
	public Image cloudDownloadButton;
	public Sprite cloudDownloadEnabled, cloudDownloadDisabled;

	public Image facebookButtonImage;
	public Text facebookButtonText;

	public Sprite greySprite;
	public Sprite blueSprite;

	public PopupFBLogin popupFBLogin;
	public PopupFBLogout popupFBLogout;

	ES2Settings es2Settings;

	/// <summary>
	/// Slots 0, 1 and 2 hold music, sound and notifications. Toggle also flips slots 3 and 4, but
	/// its cases for those numbers read SocialHandler instead. Number 5 falls outside the array, so
	/// nothing is flipped for it.
	/// </summary>
	bool[] settings = new bool[5];

	IEnumerator Start ()
	{
		// These encrypt settings are used for every read and write of the settings tags in this
		// class.
		es2Settings = new ES2Settings ();
		es2Settings.encrypt = true;
		es2Settings.encryptionPassword = "ES2_ENCRYPTION_PASSWORD";

		// Each flag defaults to true when its tag has never been saved, so a fresh install starts
		// with audio and notifications enabled.
		AudioSystem.musicEnabled = ES2.Exists ("defaultFile.txt?tag=settingsMusic", es2Settings) ? ES2.Load<bool> ("defaultFile.txt?tag=settingsMusic", es2Settings) : true;
		AudioSystem.soundsEnabled = ES2.Exists ("defaultFile.txt?tag=settingsSound", es2Settings) ? ES2.Load<bool> ("defaultFile.txt?tag=settingsSound", es2Settings) : true;

		settings [0] = AudioSystem.musicEnabled;
		settings [1] = AudioSystem.soundsEnabled;
		settings [2] = ES2.Exists ("defaultFile.txt?tag=settingsNotifications", es2Settings) ? ES2.Load<bool> ("defaultFile.txt?tag=settingsNotifications", es2Settings) : true;

		soundImage.sprite = settings [1] ? soundEnabled : soundDisabled;
		notificationImage.sprite = settings [2] ? notificationEnabled : notificationDisabled;

		// Waits two frames before reading the social login state, so other components' Start
		// methods get a chance to run first.
		yield return null;
		yield return null;

		facebookButtonImage.sprite = GameSparksManager.SocialUser ? greySprite : blueSprite;
		facebookButtonText.text = GameSparksManager.SocialUser ? "LOGOUT" : "LOGIN";
	}

	/// <summary>
	/// Popup callback: num 2 flips syncCloud and any other value leaves it as is. In both cases the
	/// resulting state picks the tap sound and is saved.
	/// </summary>
	void SwitchCloudSync (int num)
	{
		if (num == 2) {
			SocialHandler.syncCloud = !SocialHandler.syncCloud;
		}

		if (SocialHandler.syncCloud) {
			AudioSystem.Play ("buttonTapPositive");
		} else {
			AudioSystem.Play ("buttonTapNegative");
		}

		FTUEHandler.Save<bool> ("syncCloud", SocialHandler.syncCloud);
	}

	/// <summary>
	/// Fades a full-screen black overlay in over 0.3 s, then requests the cloud save. It waits for
	/// the save to arrive, writes it locally and switches to the Garage scene.
	/// </summary>
	IEnumerator LoadGarage ()
	{
		GameObject overlayObj = new GameObject ();
		// The overlay is parented beside the popup layer and made the last sibling so it draws on
		// top. The 0-to-1 anchors and zero offsets stretch it over the whole parent.
		overlayObj.transform.SetParent (PopupHandler.singleton.transform.parent);
		overlayObj.transform.SetAsLastSibling ();
		overlayObj.AddComponent<Image> ().color = Color.black;
		RectTransform rt = overlayObj.GetComponent<RectTransform> ();
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.anchoredPosition = Vector2.zero;
		rt.offsetMin = Vector2.zero;
		rt.offsetMax = Vector2.zero;
		CanvasGroup overlayCG = overlayObj.AddComponent<CanvasGroup> ();
		overlayCG.alpha = 0.0f;
		overlayCG.gameObject.SetActive (true);
		UIAnimation.AddAlphaAnimation (overlayCG, Time.time, 0.3f, 1.0f, EaseType.LinearEasing);

		yield return new WaitForSeconds (0.3f);

		SocialHandler.LoadProgress ();

		// LoadProgress cleared CloudProgressFound, so this loop ends only when a cloud callback
		// sets the flag again. If no reply comes, it keeps waiting.
		while (!SocialHandler.CloudProgressFound) {
			yield return null;
		}

		SocialHandler.LoadAllCloudValues (delegate {
			SocialHandler.syncCloud = true;
			SceneManager.LoadScene ("Garage");
		});
	}

	/// <summary>
	/// Popup callback for loading cloud progress: only num 2 starts the garage load.
	/// </summary>
	void LoadProgress (int num)
	{
		if (num == 2) {
			AudioSystem.Play ("buttonTapPositive");
			StartCoroutine (LoadGarage ());
		} else {
			AudioSystem.Play ("buttonTapNegative");
		}
	}

	public void Toggle (int num)
	{
		// Every press plays the positive tap sound first, even for the cloud and login buttons
		// that only open popups.
		AudioSystem.Play ("buttonTapPositive");

		if (num >= 0 && num < settings.Length) {
			settings [num] = !settings [num];
		}

		// Both icons are refreshed before the switch, so the visuals match the array even for
		// numbers that change nothing else.
		soundImage.sprite = settings [1] ? soundEnabled : soundDisabled;
		notificationImage.sprite = settings [2] ? notificationEnabled : notificationDisabled;

		switch (num) {
		case 0:
			AudioSystem.musicEnabled = settings [num];
			ES2.Save<bool> (settings [num], "defaultFile.txt?tag=settingsMusic", es2Settings);
			break;
		// The sound button controls music too. It copies its value into slot 0, sets both audio
		// flags, mutes or restores the track volume and saves both tags. Example: turning sound
		// off also turns music off and sets the track volume to 0.
		case 1:
			settings [0] = settings [num];
			AudioSystem.musicEnabled = settings [num];
			AudioSystem.soundsEnabled = settings [num];

			if (AudioSystem.musicEnabled) {
				AudioSystem.AdjustTrackVolume (1.0f);
			} else {
				AudioSystem.AdjustTrackVolume (0.0f);
			}

			ES2.Save<bool> (settings [num], "defaultFile.txt?tag=settingsMusic", es2Settings);
			ES2.Save<bool> (settings [num], "defaultFile.txt?tag=settingsSound", es2Settings);
			break;
		case 2:
			ES2.Save<bool> (settings [num], "defaultFile.txt?tag=settingsNotifications", es2Settings);
			break;
		case 3:
			// Opens the turning-on or turning-off confirmation depending on the current sync
			// state. SwitchCloudSync then runs with the popup's result.
			if (!SocialHandler.syncCloud) {
				PopupHandler.singleton.cloudTurningOnPopup.Display (null, null, null, "CloudSave", "CloudOverwriteDescription", "CloudCancel", null);
				PopupHandler.singleton.cloudTurningOnPopup.delegateEvent = SwitchCloudSync;
			} else {
				PopupHandler.singleton.cloudTurningOffPopup.Display (null, null, null, "CloudSave", "CloudDisableDescription", "CloudCancel", null);
				PopupHandler.singleton.cloudTurningOffPopup.delegateEvent = SwitchCloudSync;
			}
			break;
		case 4:
			// Offered only when sync is off and a cloud save has been reported. Otherwise the
			// press does nothing beyond the sound.
			if (!SocialHandler.syncCloud && SocialHandler.CloudProgressFound) {
				PopupHandler.singleton.cloudLoadingProgressPopup.Display (null, null, null, "CloudSave", "CloudLoadDescription", "CloudCancel", null);
				PopupHandler.singleton.cloudLoadingProgressPopup.delegateEvent = LoadProgress;
			}
			break;
		case 5:
			if (!GameSparksManager.SocialUser) {
				// If login succeeds and a cloud save exists, a second popup opens. The button is
				// refreshed now and again when that popup closes.
				popupFBLogin.Display (delegate(bool success, bool cloudSaveExists, bool newUserID) {
					if (success && cloudSaveExists) {
						PopupHandler.singleton.popupFBCloudFound.Display (newUserID, delegate(bool userOverwrite) {
							facebookButtonImage.sprite = GameSparksManager.SocialUser ? greySprite : blueSprite;
							facebookButtonText.text = GameSparksManager.SocialUser ? "LOGOUT" : "LOGIN";
						});
					}

					facebookButtonImage.sprite = GameSparksManager.SocialUser ? greySprite : blueSprite;
					facebookButtonText.text = GameSparksManager.SocialUser ? "LOGOUT" : "LOGIN";
				});
			} else {
				popupFBLogout.Display (delegate(bool loggedOut) {
					facebookButtonImage.sprite = GameSparksManager.SocialUser ? greySprite : blueSprite;
					facebookButtonText.text = GameSparksManager.SocialUser ? "LOGOUT" : "LOGIN";
				});
			}
			break;
		}
	}

	/// <summary>
	/// Polled every frame, so state changed by popups or SocialHandler callbacks shows up without
	/// extra wiring. Upload and download use opposite sprites: with sync on, upload is highlighted
	/// and download is greyed.
	/// </summary>
	void Update ()
	{
		cloudUpload.sprite = SocialHandler.syncCloud ? cloudUploadEnabled : cloudUploadDisabled;
		cloudUploadButton.sprite = SocialHandler.syncCloud ? blueSprite : greySprite;
		cloudDownload.sprite = SocialHandler.syncCloud ? cloudDownloadDisabled : cloudDownloadEnabled;
		cloudDownloadButton.sprite = SocialHandler.syncCloud ? greySprite : blueSprite;

		facebookButtonImage.sprite = GameSparksManager.SocialUser ? greySprite : blueSprite;
		facebookButtonText.text = GameSparksManager.SocialUser ? "LOGOUT" : "LOGIN";
	}
}
