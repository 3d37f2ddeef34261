/*
 * Confirms a purchase in cash, gold or both. The localization keys are built from purchaseType
 * plus "PurchaseHeader" and "PurchaseContent", and "%" in the content becomes the amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPurchase : Popup
{
	public Text cashPriceText;
	public Text goldPriceText;

	private string purchaseType;
	private int cashPrice;
	private int goldPrice;

	public void Display(string purchaseType, int cashPrice, int goldPrice, int amount, GameObject eventFSMObject)
	{
		this.purchaseType = purchaseType;
		this.cashPrice = cashPrice;
		this.goldPrice = goldPrice;

		Display(null, null, null, purchaseType + "PurchaseHeader", purchaseType + "PurchaseContent", "purchasePopupButton", eventFSMObject);
		contentText.text = contentText.text.Replace("%", string.Format("{0:n0}", amount));

		// Each price shows only when it is above zero, so both can show together.
		cashPriceText.gameObject.SetActive(cashPrice > 0);
		cashPriceText.text = string.Format("{0:n0}", cashPrice);
		goldPriceText.gameObject.SetActive(goldPrice > 0);
		goldPriceText.text = goldPrice.ToString();
	}

	public override void Button1Press()
	{
		// purchaseType is also the analytics item type; a failed payment closes as button 2 and
		// opens the short-of-funds popup.
		if (Spend(cashPrice, goldPrice, purchaseType)) {
			base.Button1Press();
		} else {
			Button2Press();
			ShowShortOfFunds();
		}
	}
}
