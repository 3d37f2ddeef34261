/*
 * Season info panel that works apart from Popup. Display activates and animates it in the same
 * way, fills the season number, the player's RP for this season and the per-tier player counts,
 * then fills the time left. Update refreshes the time left each frame while the panel is active.
 * Exit plays a sound, fades the panel out and deactivates it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SeasonInfoHandler : MonoBehaviour
{
	public CanvasGroup mainCanvasGroup;
	public RectTransform popupContainerTransform;
	public CanvasGroup popupContainerCanvasGroup;
	public Text seasonText;
	public Text timeLeftText;
	public Text rpText;
	public Text[] playerCountTexts;

	public void Display ()
	{
		this.gameObject.SetActive (true);

		mainCanvasGroup.alpha = 0.0f;
		popupContainerCanvasGroup.alpha = 0.0f;
		popupContainerTransform.anchoredPosition = new Vector2 (0.0f, -200.0f);

		UIAnimation.AddAlphaAnimation (mainCanvasGroup, Time.time, 0.3f, 1.0f, EaseType.LinearEasing).MakeRealtime ();
		UIAnimation.AddAlphaAnimation (popupContainerCanvasGroup, Time.time, 0.5f, 1.0f, EaseType.LinearEasing).MakeRealtime ();
		UIAnimation.AddPosition (popupContainerTransform, 0.5f, Vector2.zero, EaseType.CubicOutEasing).MakeRealtime ();

		FirebaseHandler.SeasonInfo season = FirebaseHandler.ThisSeasonInfo;

		seasonText.text = Localization.GetString ("seasonInfoTitle").Replace ("%", season.seasonNumber.ToString ());
		// The RP tag embeds the season number, so season 4 reads "playerSeason4RP".
		rpText.text = string.Format ("{0:n0}", FTUEHandler.Load<int> ("playerSeason" + season.seasonNumber + "RP", 0));

		// One count per league tier, in tier order.
		for (int i = 0; i < playerCountTexts.Length; i++) {
			// playerCounts needs at least as many entries as there are texts.
			playerCountTexts [i].text = string.Format ("{0:n0}", season.playerCounts [i]);
		}

		// Fills the time left at once instead of waiting for the next frame's Update.
		Update ();
	}

	protected void Update ()
	{
		timeLeftText.text = SelectionHandler.FormatSeasonTimeString (FirebaseHandler.ThisSeasonInfo.timeEnd);
	}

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
}
