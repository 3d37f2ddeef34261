/*
 * Shows the current season leaderboard in a popup. Display fades the popup in, hides every row and
 * shows a loading indicator, then asks GameSparks for as many entries as there are rows. The
 * response fills the rows in order, marks the local player, and compares each rank with the one
 * saved at the previous viewing to pick a trend arrow. Tapping a row opens its details, and Exit
 * fades the panel out before deactivating it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;

public class LeaderboardsHandler : MonoBehaviour
{
	public CanvasGroup mainCanvasGroup;
	public RectTransform popupContainerTransform;
	public CanvasGroup popupContainerCanvasGroup;
	public GameObject loadingIndicator;
	public LeaderboardsDetailsHandler detailsHandler;
	// Rows placed in the scene; each row's Button calls ShowDetails with its own entry.
	public LeaderboardsEntry[] entries;
	public Sprite playerBackground;
	public Sprite otherBackground;
	public Sprite trendUp;
	public Sprite trendDown;
	public Sprite trendSame;

	public void Display ()
	{
		this.gameObject.SetActive (true);

		// Starting values for the fade and for the slide up from 200 units below.
		mainCanvasGroup.alpha = 0.0f;
		popupContainerCanvasGroup.alpha = 0.0f;
		popupContainerTransform.anchoredPosition = new Vector2 (0.0f, -200.0f);

		UIAnimation.AddAlphaAnimation (mainCanvasGroup, Time.time, 0.3f, 1.0f, EaseType.LinearEasing).MakeRealtime ();
		UIAnimation.AddAlphaAnimation (popupContainerCanvasGroup, Time.time, 0.5f, 1.0f, EaseType.LinearEasing).MakeRealtime ();
		UIAnimation.AddPosition (popupContainerTransform, 0.5f, Vector2.zero, EaseType.CubicOutEasing).MakeRealtime ();

		loadingIndicator.SetActive (true);

		// Rows stay hidden until filled, so rows without data never show.
		foreach (LeaderboardsEntry entry in entries) {
			entry.gameObject.SetActive (false);
		}

		string playerID = FTUEHandler.Load<string> ("playerGSID", string.Empty);

		// The same board RP_SET posts to (GameSparksManager.SendRPUpdate).
		new LeaderboardDataRequest ().SetLeaderboardShortCode ("SEASON_LEADERBOARD.SEASON." + FirebaseHandler.ThisSeasonInfo.seasonNumber).SetEntryCount (entries.Length).Send ((response) => {
			loadingIndicator.SetActive (false);

			// On error the loader is already hidden and every row stays hidden.
			if (response.HasErrors) {
				return;
			}

			int i = 0;
			foreach (var data in response.Data) {
				if (i >= entries.Length) {
					break;
				}
				LeaderboardsEntry entry = entries [i++];
				int rank = (int)data.Rank.Value;

				entry.playerID = data.UserId;
				entry.countryID = data.Country;
				entry.isPlayer = data.UserId == playerID;
				entry.positionText.text = rank.ToString ();
				entry.nameText.text = data.UserName;
				// n0 adds group separators and no decimals, so 12345 shows as 12,345 in an English
				// culture.
				entry.rpText.text = string.Format ("{0:n0}", data.GetNumberValue ("RP").GetValueOrDefault (0));
				entry.xpText.text = data.GetNumberValue ("XP").GetValueOrDefault (0).ToString ();
				entry.backgroundImage.sprite = entry.isPlayer ? playerBackground : otherBackground;

				// A smaller rank number is a better position, so stored 12 now 9 shows the up arrow.
				int rankChange = FTUEHandler.Load<int> ("leaderboardsPlayerPosition_" + data.UserId, rank) - rank;
				FTUEHandler.Save<int> ("leaderboardsPlayerPosition_" + data.UserId, rank);
				entry.trendImage.sprite = rankChange < 0 ? trendDown : (rankChange > 0 ? trendUp : trendSame);

				entry.gameObject.SetActive (true);
			}
		});
	}

	public void ShowDetails (LeaderboardsEntry entry)
	{
		AudioSystem.Play ("buttonTapPositive");
		// Passes the row's stored ids and displayed name to the details popup.
		detailsHandler.Display (entry.playerID, entry.nameText.text, entry.countryID, entry.isPlayer);
	}

	protected IEnumerator Hide ()
	{
		UIAnimation.AddAlphaAnimation (mainCanvasGroup, Time.time, 0.3f, 0.0f, EaseType.LinearEasing).MakeRealtime ();

		// Waits out the 0.3 s fade before deactivating the panel.
		yield return new WaitForSeconds (0.3f);

		this.gameObject.SetActive (false);
	}

	public void Exit ()
	{
		AudioSystem.Play ("buttonTapNegative");
		StartCoroutine (Hide ());
	}
}
