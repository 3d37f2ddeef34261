/*
 * Offers to repair the car's condition back to 100 for gold. A payment that fails closes the popup
 * as button 2 and opens the short-of-funds popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupCondition : Popup
{
	public Text goldPriceText;
	public int goldPerTenCondition = 2;

	private int goldPrice;

	public void Display(GameObject eventFSMObject, bool tournamentConditionPopup)
	{
		// Defaults to 100 when unsaved, which makes the price 0.
		int condition = FTUEHandler.Load<int>("playerCondition", 100);
		// Every started 10 missing points cost goldPerTenCondition, e.g. condition 75 costs 3 steps.
		goldPrice = Mathf.CeilToInt((100 - condition) / 10f) * goldPerTenCondition;

		Display(null, null, null, tournamentConditionPopup ? "tournamentConditionPopupHeader" : "conditionPopupHeader", tournamentConditionPopup ? "tournamentConditionPopupContent" : "conditionPopupContent", "conditionPopupButton", eventFSMObject);
		contentText.text = contentText.text.Replace("%", condition.ToString());
		goldPriceText.text = goldPrice.ToString();
	}

	public override void Button1Press()
	{
		// On success the condition is saved as 100 and active fuel notifications are removed
		// before closing as button 1.
		if (Spend(0, goldPrice, "Repair")) {
			FTUEHandler.Save<int>("playerCondition", 100);
			FuelRegeneration.RemoveActiveFuelNotifications();
			base.Button1Press();
		} else {
			// Closes as a refusal first, sending POPUPEVENT2, and then opens the short-of-funds
			// popup on the same event object.
			Button2Press();
			ShowShortOfFunds();
		}
	}
}
