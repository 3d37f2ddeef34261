using UnityEngine;
using UnityEngine.UI;

public class PopupSuperNitrous : Popup
{
	public Text goldPriceText;
	public int goldPrice = 5;
	public float timeFactor = 2f;

	private bool free;

	public void Display(GameObject eventFSMObject)
	{
		// The daily gift card "superNitrous" makes it free for 24 h.
		free = FTUEHandler.Load<int>("superNitrousEndTimestamp", 0) > (int)(System.DateTime.Now.ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;

		Display(null, null, null, "superNitrousPopupHeader", free ? "superNitrousPopupFreeContent" : "superNitrousPopupContent", "superNitrousPopupButton", eventFSMObject);
		goldPriceText.gameObject.SetActive(!free);
		goldPriceText.text = goldPrice.ToString();
	}

	// The race FSM waits for CLOSEPOPUP whichever button is pressed, as when no popup is shown.
	public override void Button1Press()
	{
		if (free || Spend(0, goldPrice, "SuperNitrous")) {
			FTUEHandler.Save<float>("superNitrousTimeFactor", timeFactor);
			Close(1, "CLOSEPOPUP");
		} else {
			AudioSystem.Play("contentLocked");
			Close(2, "CLOSEPOPUP");
		}
	}

	public override void Button2Press()
	{
		Close(2, "CLOSEPOPUP");
	}
}
