/*
 * Incoming multiplayer challenge. Display shows the challenger's name, country and tier, loads the
 * avatar, and keeps the tier, GSID and challenge instance. Accepting saves a pending match request
 * through FTUEHandler and loads GameModeSelection. Declining asks GameSparksManager to decline the
 * instance. Cancel only hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Globalization;

public class PopupChallenge : Popup
{
	public Text challengerNameText;
	public Text countryText;
	public Text tierText;
	public RawImage avatarImage;

	private int tier;
	private string challengerGSID;
	private string challengeInstanceId;

	public void Display(string challengerName, string country, int tier, string challengerGSID, string challengeInstanceId, string avatarUploadID)
	{
		this.tier = tier;
		this.challengerGSID = challengerGSID;
		this.challengeInstanceId = challengeInstanceId;

		AudioSystem.Play("characterPopup");
		// No event object, so closing notifies only delegateEvent.
		Display(null, null, null, "challengePopupHeader", "challengePopupContent", "challengePopupButton", null);
		challengerNameText.text = challengerName;
		// RegionInfo throws for a code it does not know, which leaves the country blank; "DE"
		// would give "GERMANY".
		try {
			countryText.text = new RegionInfo(country).EnglishName.ToUpper();
		} catch (Exception) {
			countryText.text = string.Empty;
		}
		// No space is added, so tier 3 shows "TIER3".
		tierText.text = "TIER" + tier;
		LoadAvatar(avatarImage, avatarUploadID);
	}

	// The challenger waits in the match group named after its GSID; SelectionHandler.Start joins it
	// once the scene has loaded. The request lasts as long as the challenge (10 minutes).
	public override void Button1Press()
	{
		AudioSystem.Play("buttonTapPositive");
		FTUEHandler.Save<bool>("multiplayerChallengeFindMatch", true);
		// Expiry is stored as local DateTime ticks.
		FTUEHandler.Save<long>("multiplayerChallengeFindMatchTimestamp", DateTime.Now.AddMinutes(10).Ticks);
		FTUEHandler.Save<int>("multiplayerChallengeFindMatchTier", tier);
		FTUEHandler.Save<string>("multiplayerChallengeFindMatchID", challengerGSID);
		// From a level scene the previous scene recorded is Garage.
		FTUEHandler.Save<string>("multiplayerChallengeFindMatchPreviousScene", Utility.IsLevelScene() ? "Garage" : SceneManager.GetActiveScene().name);
		base.Button1Press();
		SceneManager.LoadScene("GameModeSelection");
	}

	public override void Button2Press()
	{
		AudioSystem.Play("buttonTapNegative");
		GameSparksManager.DeclineChallenge(challengeInstanceId, false);
		base.Button2Press();
	}

	/// <summary>
	/// Hides without a sound, FSM event, delegate call or decline.
	/// </summary>
	public void Cancel()
	{
		StartCoroutine(Hide());
	}
}
