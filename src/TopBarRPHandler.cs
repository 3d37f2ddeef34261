/*
 * Keeps the top bar's rating and percentile labels current. One loop re-reads the saved RP for the
 * current season every second. Another asks the server for the percentile every minute and caches
 * it, showing the cached value first so the label has text before the first reply.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using GameSparks.Api.Requests;

public class TopBarRPHandler : MonoBehaviour
{
	public Text rpText;
	public Text percentileText;

	void PercentileCheck ()
	{
		int seasonNum = FTUEHandler.Load<int> ("mulitplayerCurrentSeason", 0);
		new LogEventRequest ().SetEventKey ("GET_PERCENTILE").SetEventAttribute ("SEASON", seasonNum).Send ((response) => {
			if (!response.HasErrors) {
				// The value is rounded, and 0 is raised to 1, so 0.3 shows TOP 1%. A negative
				// value displays as TOP 100%.
				int val = Mathf.RoundToInt (response.ScriptData.GetFloat ("percentile").Value);
				if (val >= 0) {
					if (val == 0) {
						val = 1;
					}

					percentileText.text = "TOP " + val + "%";
					FTUEHandler.Save<int> ("multiplayerRPPercentile", val);
				} else {
					percentileText.text = "TOP 100%";
					FTUEHandler.Save<int> ("multiplayerRPPercentile", val);
				}
			}
		});
	}

	IEnumerator PercentileQueue ()
	{
		percentileText.text = "TOP " + FTUEHandler.Load<int> ("multiplayerRPPercentile", 100) + "%";

		while (true) {
			PercentileCheck ();

			yield return new WaitForSeconds (60.0f);
		}
	}

	IEnumerator Start ()
	{
		//Every minute, poll for percentile
		StartCoroutine (PercentileQueue ());

		while (true) {
			int seasonNum = FTUEHandler.Load<int> ("mulitplayerCurrentSeason", 0);
			// The RP key is built from the season number; for example, season 3 reads
			// playerSeason3RP.
			rpText.text = "<b>+</b>" + FTUEHandler.Load<int> ("playerSeason" + seasonNum + "RP", 0).ToString ();
			yield return new WaitForSeconds (1.0f);
		}
	}
}
