/*
 * Persistent handler for the platform game services. It tracks whether a cloud save exists and
 * whether this device syncs with it, restores cloud values into local storage, and wraps
 * leaderboard and achievement calls. Start chooses between the local syncCloud flag and a fresh
 * cloud request, then subscribes to authentication and cloud callbacks. Cloud data arrives as a
 * comma-separated list of name;type;value entries, kept in cloudFoundTags until LoadAllCloudValues
 * turns each entry into a typed local save. Most members are static and are read by other screens.
 */
using System;
using System.Collections;
using UnityEngine;
using SA.Common.Models;
using SA.Common.Pattern;

public class SocialHandler : MonoBehaviour
{
	static SocialHandler singleton;
	public static string playerName = string.Empty;

	const string leaderboardID = "raceTimeLeaderboard";

	/// <summary>
	/// Holds the last cloud payload as received, for example "lap;float;12.5,coins;int;50".
	/// </summary>
	static string cloudFoundTags = string.Empty;
	public static bool CloudProgressFound = false;
	public static bool syncCloud;

	public static double nextUpdateTime = 0;

	IEnumerator Start ()
	{
		DontDestroyOnLoad (transform.gameObject);
		yield return null;

		ES2Settings settings = new ES2Settings ();
		settings.encrypt = true;
		settings.encryptionPassword = "ES2_ENCRYPTION_PASSWORD";

		// A local syncCloud tag means this device has decided on sync before. Otherwise the cloud
		// is asked for a save and the flag starts false until a reply arrives.
		if (ES2.Exists ("defaultFile.txt?tag=syncCloud", settings)) {
			CloudProgressFound = true;
			syncCloud = FTUEHandler.Load<bool> ("syncCloud", false);
		} else {
			Singleton<iCloudManager>.Instance.requestDataForKey ("PlayerSave");
			nextUpdateTime = Time.realtimeSinceStartup + 20.0f;

			FTUEHandler.Save<bool> ("syncCloud", false);	//Set false to being with, as if no sync exists, it wont return anything on the callback
		}

		// Static helpers such as SharePicture reach this instance through singleton, so they
		// depend on Start having reached this point.
		singleton = this;

		GameCenterManager.OnAuthFinished += OnGCAuthFinished;
		iCloudManager.OnCloudDataReceivedAction += OnCloudDataReceivedAction;
		iCloudManager.OnStoreDidChangeExternally += OnStoreDidChangeExternally;

		if (GameCenterManager.IsInitialized) {
			playerName = GameCenterManager.Player.Alias;

			// The photo is fetched only when no saved copy exists.
			if (!ES2.Exists ("playerPhoto.png")) {
				GameCenterManager.Player.OnPlayerPhotoLoaded += OnGCPhotoLoaded;
				GameCenterManager.Player.LoadPhoto (GK_PhotoSize.GKPhotoSizeNormal);
			}
		} else {
			GameCenterManager.Init ();
		}
	}

	void OnStoreDidChangeExternally (System.Collections.Generic.List<iCloudData> datas)
	{
		// When the store changes externally, any non-empty PlayerSave entry is applied at once,
		// which also turns sync on.
		foreach (var data in datas) {
			if (!data.IsEmpty && data.key == "PlayerSave") {
				CloudProgressFound = true;
				cloudFoundTags = data.stringValue;
				LoadAllCloudValues (delegate {
					Debug.Log ("External file load.");
				});
			}
		}
	}

	void OnCloudDataReceivedAction (iCloudData data)
	{
		if (data.IsEmpty) {
			//Case users first time installing, no save found, so automatically log this device in as cloud version.
			if (data.key == "PlayerSave") {
				syncCloud = true;
				FTUEHandler.Save<bool> ("syncCloud", true);
			}
			return;
		}

		// A non-empty save is only remembered here; LoadAllCloudValues writes it locally later.
		if (data.key == "PlayerSave") {
			CloudProgressFound = true;
			cloudFoundTags = data.stringValue;
			Debug.Log ("Found cloud tags: " + cloudFoundTags);
		}
	}

	public delegate void LoadFinishCallback ();

	/// <summary>
	/// Deletes the whole local save file first, then re-saves syncCloud and each well-formed entry.
	/// An entry must split into exactly three parts with type string, int, float or bool; anything
	/// else is skipped. Example: "lap;float;12.5" saves 12.5 under lap, parsed with invariant
	/// culture so the dot reads the same in any locale. An unparsable int or bool value throws,
	/// which ends the method before the callback runs.
	/// </summary>
	public static void LoadAllCloudValues (LoadFinishCallback callback)
	{
		Debug.Log ("Writing cloud files to save file: " + cloudFoundTags);

		//Turn syncing back on on this device.
		ES2.Delete ("defaultFile.txt");
		syncCloud = true;
		FTUEHandler.Save<bool> ("syncCloud", true);

		string[] nameTuples = cloudFoundTags.Split (',');
		foreach (string tag in nameTuples) {
			string[] splitTags = tag.Split (';');
			if (tag.Length > 1 && splitTags.Length == 3) {
				if (splitTags [1] == "string") {
					FTUEHandler.Save<string> (splitTags [0], splitTags [2]);
				} else if (splitTags [1] == "int") {
					FTUEHandler.Save<int> (splitTags [0], int.Parse (splitTags [2]));
				} else if (splitTags [1] == "float") {
					FTUEHandler.Save<float> (splitTags [0], float.Parse (splitTags [2], System.Globalization.CultureInfo.InvariantCulture));
				} else if (splitTags [1] == "bool") {
					FTUEHandler.Save<bool> (splitTags [0], bool.Parse (splitTags [2]));
				}
			}
		}

		nextUpdateTime = Time.realtimeSinceStartup + 60.0f;

		callback ();
	}

	public static int RemainingLoadTags;
	static LoadFinishCallback lfinCallback;

	/// <summary>
	/// Clears the found flag so that callers, such as the settings screen's garage load, can wait
	/// for the reply to this new request.
	/// </summary>
	public static void LoadProgress ()
	{
		CloudProgressFound = false;
		Singleton<iCloudManager>.Instance.requestDataForKey ("PlayerSave");
	}

	void OnGCPhotoLoaded (GK_UserPhotoLoadResult res)
	{
		ES2.SaveImage (res.Photo, "playerPhoto.png");
		PlayMakerFSM.BroadcastEvent ("RELOADTOPUI");
	}

	/// <summary>
	/// On failure, this falls back to a name stored earlier by SavePlayerName, if one exists.
	/// </summary>
	void OnGCAuthFinished (Result res)
	{
		if (res.IsSucceeded) {
			Debug.Log ("GameCenter player authed - " + GameCenterManager.Player.Id + " // " + GameCenterManager.Player.Alias + " // " + GameCenterManager.Player.DisplayName);
			SaveName (GameCenterManager.Player.Alias);

			GameCenterManager.Player.OnPlayerPhotoLoaded += OnGCPhotoLoaded;
			GameCenterManager.Player.LoadPhoto (GK_PhotoSize.GKPhotoSizeNormal);
		} else {
			if (ES2.Exists ("defaultFile.txt?tag=playerName")) {
				ES2Settings settings = new ES2Settings ();
				settings.encrypt = true;
				settings.encryptionPassword = "ES2_ENCRYPTION_PASSWORD";
				
				SaveName (ES2.Load<string> ("defaultFile.txt?tag=playerName", settings));
			}
		}
	}

	/// <summary>
	/// playerName always updates, but the persistent copy is written only when
	/// ftueskipOverwriteName is set.
	/// </summary>
	public void SaveName (string name)
	{
		playerName = name;

		if (FTUEHandler.Load<bool> ("ftueskipOverwriteName", false)) {
			FTUEHandler.Save<string> ("playerName", name);
		}
	}

	public void Login ()
	{

	}

	public static void LoginFacebook ()
	{
		singleton.Login ();
	}

	public static void LogoutFacebook ()
	{

	}

	public static bool IsLoggedInFacebook ()
	{
		return false;
	}

	public void SavePlayerName (string name)
	{
		ES2Settings settings = new ES2Settings ();
		settings.encrypt = true;
		settings.encryptionPassword = "ES2_ENCRYPTION_PASSWORD";
		ES2.Save <string> (name, "defaultFile.txt?tag=playerName", settings);

		PlayMakerFSM.BroadcastEvent ("RELOADTOPUI");
	}

	IEnumerator _TakePicture ()
	{
		yield return new WaitForEndOfFrame ();

		Texture2D tex = new Texture2D (Screen.width, Screen.height);
		tex.ReadPixels (new Rect (0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply ();
	}

	public static void SharePicture ()
	{
		singleton.StartCoroutine (singleton._TakePicture ());
	}

	public static void ShowLeaderboards ()
	{
		GameCenterManager.ShowLeaderboard (leaderboardID);
	}

	public static void PostHighscore (float achievedTime)
	{
		GameCenterManager.ReportScore ((double)achievedTime, leaderboardID);

		// Lower times are better, and the thresholds stack: 14.5 s unlocks DragKingI and
		// DragKingII, while 13 s unlocks all three.
		if (achievedTime < 16.0f) {
			UnlockAchievement ("DragKingI");
		}

		if (achievedTime < 15.0f) {
			UnlockAchievement ("DragKingII");
		}

		if (achievedTime < 14.0f) {
			UnlockAchievement ("DragKingIII");
		}
	}

	public static void ShowAchievements ()
	{
		GameCenterManager.ShowAchievements ();
	}

	public static void UnlockAchievement (string achievement)
	{
		// Submitting 100 percent completes the achievement.
		GameCenterManager.SubmitAchievement (100.0f, achievement, true);
	}

	public static void AddAchievementProgress (string achievement, float progress)
	{
		// Adds to the current progress, so 40 plus 25 reports 65.
		GameCenterManager.SubmitAchievement (GameCenterManager.GetAchievementProgress (achievement) + progress, achievement);
	}
}
