/*
 * Shows a daily pack purchase popup priced at 20 gold. On confirm, it animates the top bar gold
 * counter down by 20 over half a second, saves the new balance and then closes through the base
 * popup handler.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupDailyPurchase : Popup
{
	public Text cashPriceText;

	private int _price;
	
	private int _type;
	
	public void Display(GameObject eventFSMObject) {
		cashPriceText.text="20";
		Display(null, null,  null, "dailyPackPurchaseHeader", "dailyPackPurchaseText", "dailyPackPurchaseButton", eventFSMObject);
	}
	
	IEnumerator AnimateGold(int goldUsage) {
		PlayMakerFSM.BroadcastEvent("SHOWGOLDFLARE");
		AudioSystem.Play("buyClick");
		var oldGold = FTUEHandler.Load<int>("playerGoldMoney", 0);
		var newGold = oldGold - goldUsage;
		var topBar = PopupHandler.singleton.transform.parent.Find("TopBar");
		var gText = topBar.Find("Money/GoldText").GetComponent<Text>();
		float t = 0;
		float duration = 0.5f;
		while(t < duration) {
			// Interpolates linearly from the old to the new total. For example, with old 100 and
			// usage 20, at t 0.25 of 0.5 it shows round(100 - 20 * 0.5) = 90; the line after the
			// loop writes the exact final value.
			gText.text = string.Format("{0}", Mathf.RoundToInt(oldGold + (newGold - oldGold) * (t/duration)));
			t += Time.deltaTime;
			yield return null;
		}
		gText.text = string.Format("{0}", newGold);
		FTUEHandler.Save<int>("playerGoldMoney", newGold);
		ml();
	}
	
	public override void Button1Press () {
		// The balance is saved and the popup closed only when this coroutine ends, about half a
		// second later.
		StartCoroutine(AnimateGold(20));
		
		// disable button so we cant press it again
		button1GameObject.GetComponent<Button>().enabled = false;
	}
	
	
	void ml()
	{
		// close the popup
		base.Button1Press();
	}
}
