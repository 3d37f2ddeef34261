/*
 * Announces a completed ranking, with the tier in place of "%" in the content.
 */
using UnityEngine;

public class PopupRankingCompleted : Popup
{
	public void Display(GameObject eventFSMObject, int tier)
	{
		Display(null, null, null, "rankingCompletedPopupHeader", "rankingCompletedPopupContent", "rankingCompletedPopupButton", eventFSMObject);
		contentText.text = contentText.text.Replace("%", tier.ToString());
	}
}
