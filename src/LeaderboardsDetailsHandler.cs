/*
 * Shows a popup with one player's season and all-time leaderboard statistics, fetched on demand
 * from a GameSparks server event. Display resets the view, starts fade and slide animations and
 * sends the request. The response callback fills the text fields, picks trend sprites by comparing
 * against ranks stored locally per profile, and loads the avatar. Exit fades the popup out through
 * the Hide coroutine before deactivating it. When the viewed profile is the local player, the name
 * is editable and FinishInput persists it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using System.Globalization;

public class LeaderboardsDetailsHandler : MonoBehaviour
{

	public CanvasGroup mainCanvasGroup;
	public RectTransform popupContainerTransform;
	public CanvasGroup popupContainerCanvasGroup;
	public Text nameText;
	public Text countryText;
	public InputField nameInputField;
	public RawImage playerAvatar;
	public GameObject loadingIndicator;
	public Image seasonRankTrend;
	public Image totalRankTrend;
	public Text seasonRank;
	public Text seasonRP;
	public Text seasonWins;
	public Text seasonWinPercentage;
	public Text seasonWinstreak;
	public Text totalRank;
	public Text totalRP;
	public Text totalWins;
	public Text totalWinPercentage;
	public Text totalWinstreak;
	public LeaderboardsHandler leaderboardsHandler;

	public void Display (string profileID, string name, string country, bool isPlayer = false)
	{
		this.gameObject.SetActive (true);

		mainCanvasGroup.alpha = 0.0f;
		popupContainerCanvasGroup.alpha = 0.0f;

		// Starts the popup 200 units below its resting place so the position animation slides it
		// up to zero.
		popupContainerTransform.anchoredPosition = new Vector2 (0.0f, -200.0f);

		UIAnimation.AddAlphaAnimation (mainCanvasGroup, Time.time, 0.3f, 1.0f, EaseType.LinearEasing).MakeRealtime ();

		UIAnimation.AddAlphaAnimation (popupContainerCanvasGroup, Time.time, 0.5f, 1.0f, EaseType.LinearEasing).MakeRealtime ();
		UIAnimation.AddPosition (popupContainerTransform, 0.5f, Vector2.zero, EaseType.CubicOutEasing).MakeRealtime ();

		loadingIndicator.SetActive (true);

		nameInputField.gameObject.SetActive (isPlayer);
		nameText.gameObject.SetActive (!isPlayer);
		nameText.text = name;
		nameInputField.text = name;

		// RegionInfo throws for a null or unrecognised country code, which leaves the country text
		// blank.
		try {
			countryText.text = new RegionInfo (country).EnglishName.ToUpper ();
		} catch (Exception) {
			countryText.text = string.Empty;
		}

		// Stats are blanked before the request so a previously viewed player's values are not
		// shown while loading.
		seasonRank.text = string.Empty;
		seasonRP.text = string.Empty;
		seasonWins.text = string.Empty;
		seasonWinPercentage.text = string.Empty;
		seasonWinstreak.text = string.Empty;

		totalRank.text = string.Empty;
		totalRP.text = string.Empty;
		totalWins.text = string.Empty;
		totalWinPercentage.text = string.Empty;
		totalWinstreak.text = string.Empty;

		playerAvatar.color = Color.clear;


		// The callback runs once the server replies; on error only the loading indicator is
		// cleared and the stats stay blank.
		new LogEventRequest ().SetEventKey ("PLAYER_GET").SetEventAttribute ("SEASON", FirebaseHandler.ThisSeasonInfo.seasonNumber).SetEventAttribute ("PLAYERID", profileID).Send ((response) => {
			loadingIndicator.SetActive (false);

			if (!response.HasErrors) {
				GameSparks.Core.GSData seasonData = response.ScriptData.GetGSData ("seasonData");
				GameSparks.Core.GSData raceData = response.ScriptData.GetGSData ("raceData");
				GameSparks.Core.GSData leaderboardData = response.ScriptData.GetGSData ("leaderboardData");

				if (seasonData != null && seasonData.ContainsKey ("rank")) {
					int rankValue = seasonData.GetInt ("rank").Value;
					seasonRank.text = rankValue.ToString ();
					seasonRP.text = seasonData.GetInt ("RP").Value.ToString ();

					// The last rank seen for this profile defaults to the current one, so a first
					// view gives zero change and trendSame. Otherwise the change is previous minus
					// current: going from 10th to 7th gives 3, shown as trendUp.
					int rankChange = FTUEHandler.Load<int> ("leaderboardDetailsSeasonPlayerPosition_" + profileID, rankValue) - rankValue;
					FTUEHandler.Save<int> ("leaderboardDetailsSeasonPlayerPosition_" + profileID, rankValue);

					if (rankChange < 0) {
						seasonRankTrend.sprite = leaderboardsHandler.trendDown;
					} else if (rankChange > 0) {
						seasonRankTrend.sprite = leaderboardsHandler.trendUp;
					} else {
						seasonRankTrend.sprite = leaderboardsHandler.trendSame;
					}
				} else {
					seasonRank.text = "0";
					seasonRP.text = "0";
				}

				// Season race counters live under keys built from the current season number, so
				// season 4 reads season4racesWon; missing keys count as zero.
				int wins = raceData.ContainsKey ("season" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "racesWon") ? raceData.GetInt ("season" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "racesWon").Value : 0;
				seasonWins.text = wins.ToString ();
				int total = raceData.ContainsKey ("season" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "racesTotal") ? raceData.GetInt ("season" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "racesTotal").Value : 0;

				if (total > 0) {
					// Rounded to a whole percent: 2 wins from 3 races gives 66.67, shown as 67%.
					// The total check avoids dividing by zero.
					seasonWinPercentage.text = Mathf.RoundToInt ((float)wins / (float)total * 100.0f).ToString () + "%";
				} else {
					seasonWinPercentage.text = "0%";
				}

				seasonWinstreak.text = (raceData.ContainsKey ("season" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "highestwinstreak") ? raceData.GetInt ("season" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "highestwinstreak").Value : 0).ToString ();


				// All-time rank uses the same stored-rank trend logic under its own key prefix, so
				// season and total trends are tracked separately.
				if (leaderboardData != null && leaderboardData.ContainsKey ("rank")) {
					int rankValue = leaderboardData.GetInt ("rank").Value;
					totalRank.text = rankValue.ToString ();
					totalRP.text = leaderboardData.GetInt ("TOTALRP").Value.ToString ();

					int rankChange = FTUEHandler.Load<int> ("leaderboardDetailsTotalPlayerPosition_" + profileID, rankValue) - rankValue;
					FTUEHandler.Save<int> ("leaderboardDetailsTotalPlayerPosition_" + profileID, rankValue);

					if (rankChange < 0) {
						totalRankTrend.sprite = leaderboardsHandler.trendDown;
					} else if (rankChange > 0) {
						totalRankTrend.sprite = leaderboardsHandler.trendUp;
					} else {
						totalRankTrend.sprite = leaderboardsHandler.trendSame;
					}
				} else {
					totalRank.text = "0";
					totalRP.text = "0";
				}

				// As with the season fields, absent all-time keys count as zero.
				wins = raceData.GetInt ("racesWon").GetValueOrDefault ();
				totalWins.text = wins.ToString ();
				total = raceData.GetInt ("racesTotal").GetValueOrDefault ();
				if (total > 0) {
					totalWinPercentage.text = Mathf.RoundToInt ((float)wins / (float)total * 100.0f).ToString () + "%";
				} else {
					totalWinPercentage.text = "0%";
				}

				totalWinstreak.text = raceData.GetInt ("highestwinstreak").GetValueOrDefault ().ToString ();

				// The avatar turns white only when the texture arrives, since white leaves the
				// image untinted.
				if (response.ScriptData.GetString ("imageURL").Length > 0) {
					GameSparksManager.GetImageFromID (response.ScriptData.GetString ("imageURL"), (tex) => {
						playerAvatar.color = Color.white;
						playerAvatar.texture = tex;
					});
				} else {
					playerAvatar.texture = null;
					playerAvatar.color = new Color (0.3f, 0.3f, 0.3f, 1.0f);
				}
			} else {
			}
		});
	}

	/// <summary>
	/// Waits as long as the fade before deactivating, so the popup disappears only after it has
	/// faded out.
	/// </summary>
	protected IEnumerator Hide ()
	{
		UIAnimation.AddAlphaAnimation (mainCanvasGroup, Time.time, 0.3f, 0.0f, EaseType.LinearEasing).MakeRealtime ();

		yield return new WaitForSeconds (0.3f);

		this.gameObject.SetActive (false);
	}

	public void Exit ()
	{
		AudioSystem.Play ("buttonTapNegative");
		StartCoroutine (Hide ());
	}

	protected void Update ()
	{
		// Leading spaces are trimmed every frame; trailing ones wait for FinishInput, so a space
		// between two words can be typed.
		nameInputField.text = nameInputField.text.TrimStart ();
	}

	/// <summary>
	/// Called when editing ends. A name that is empty after trimming is not saved; the field
	/// reverts to the stored name, or PLAYER if none is stored.
	/// </summary>
	public void FinishInput ()
	{
		nameInputField.text = nameInputField.text.Trim ();
		if (nameInputField.text.Trim ().Length > 0) {
			FTUEHandler.Save<string> ("playerName", nameInputField.text);
			GameSparksManager.UpdateName ();
		} else {
			nameInputField.text = FTUEHandler.Load<string> ("playerName", "PLAYER");
		}

		Debug.Log ("Finished Input");
	}
}
