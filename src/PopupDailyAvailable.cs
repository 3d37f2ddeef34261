/*
 * Shows the daily-card-available notice; the buttons keep the base behaviour.
 */
using UnityEngine;

public class PopupDailyAvailable : Popup
{
	public void Display(GameObject eventFSMObject)
	{
		Display(null, null, null, "dailyCardAvailableHeader", "dailyCardAvailableContent", "dailyCardAvailableButton", eventFSMObject);
	}
}
