/*
 * End-of-season reward. Display picks a reward tier from the player's percentile and shows the
 * season number, the limit reached, and the cash and gold. Button1Press pays the reward once per
 * season, records it in the earned totals and analytics, and then closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupSeasonReward : Popup
{
	public Text cashRewardText;
	public Text goldRewardText;
	// Ascending "top X percent" limits; the first limit the percentile falls within picks the reward.
	public float[] percentileLimits = { 1f, 5f, 10f, 25f, 50f, 100f };
	/// <summary>
	/// Parallel to percentileLimits, one entry per limit, as is goldRewards.
	/// </summary>
	public int[] cashRewards = { 50000, 30000, 20000, 12500, 7500, 5000 };
	public int[] goldRewards = { 50, 30, 20, 10, 5, 2 };

	private int rewardIndex;

	public void Display(GameObject eventFSMObject, float percentile)
	{
		// Percentiles above every limit keep the last tier. With a percentile of 7, the first
		// limit not below it is 10 at index 2, giving 20,000 cash and 20 gold and showing "10" in
		// the content.
		rewardIndex = percentileLimits.Length - 1;
		for (int i = 0; i < percentileLimits.Length; i++) {
			if (percentile <= percentileLimits[i]) {
				rewardIndex = i;
				break;
			}
		}

		Display(null, null, null, "seasonRewardPopupHeader", "seasonRewardPopupContent", "seasonRewardPopupButton", eventFSMObject);
		// The title's "%" is the number of the season that ended.
		titleText.text = titleText.text.Replace("%", FirebaseHandler.LastSeasonInfo.seasonNumber.ToString());
		contentText.text = contentText.text.Replace("%", percentileLimits[rewardIndex].ToString());
		cashRewardText.text = string.Format("{0:n0}", cashRewards[rewardIndex]);
		goldRewardText.text = goldRewards[rewardIndex].ToString();
	}

	public override void Button1Press()
	{
		// A flag per season means pressing again in the same season only closes the popup.
		string rewardedKey = "rewardedForSeason" + FirebaseHandler.LastSeasonInfo.seasonNumber;
		if (!FTUEHandler.Load<bool>(rewardedKey, false)) {
			FTUEHandler.Save<bool>(rewardedKey, true);
			FTUEHandler.Save<int>("playerCashMoney", FTUEHandler.Load<int>("playerCashMoney", 0) + cashRewards[rewardIndex]);
			// Lifetime earned totals grow with the balances.
			FTUEHandler.Save<int>("playerCashEarned", FTUEHandler.Load<int>("playerCashEarned", 0) + cashRewards[rewardIndex]);
			FTUEHandler.Save<int>("playerGoldMoney", FTUEHandler.Load<int>("playerGoldMoney", 0) + goldRewards[rewardIndex]);
			FTUEHandler.Save<int>("playerGoldEarned", FTUEHandler.Load<int>("playerGoldEarned", 0) + goldRewards[rewardIndex]);
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Cash", cashRewards[rewardIndex], "Reward", "SeasonReward");
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Gold", goldRewards[rewardIndex], "Reward", "SeasonReward");
			AudioSystem.Play("moneyGain");
			PlayMakerFSM.BroadcastEvent("SHOWCASHFLARE");
			PlayMakerFSM.BroadcastEvent("SHOWGOLDFLARE");
			PlayMakerFSM.BroadcastEvent("RELOADTOPUI");
		}
		base.Button1Press();
	}
}
