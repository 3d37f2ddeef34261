/*
 * Confirms buying cards with keys. Display keeps the price and key type and shows them;
 * Button1Press pays in keys of that type and then closes as button 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupCardPurchase : Popup
{
	/// <summary>
	/// Indexed by type (0 bronze, 1 silver, 2 gold), the same index that picks the sprite in
	/// keySprites.
	/// </summary>
	static readonly string[] keyTags = { "bronzeKeys", "silverKeys", "goldKeys" };

	public Text priceText;
	public Image keyImage;
	public Sprite[] keySprites;

	private int price;
	private int type;

	public void Display(int price, int type, int amount, GameObject eventFSMObject)
	{
		this.price = price;
		this.type = type;

		Display(null, null, null, "cardPurchasePopupHeader", "cardPurchasePopupContent", "cardPurchasePopupButton", eventFSMObject);
		// The localized content's "%" becomes the card amount.
		contentText.text = contentText.text.Replace("%", amount.ToString());
		priceText.text = price.ToString();
		keyImage.sprite = keySprites[type];
	}

	public override void Button1Press()
	{
		int keys = FTUEHandler.Load<int>(keyTags[type], 0);
		// Without enough keys it only plays a sound; the popup stays open and no event or delegate
		// fires.
		if (keys < price) {
			AudioSystem.Play("contentLocked");
			return;
		}
		FTUEHandler.Save<int>(keyTags[type], keys - price);
		AudioSystem.Play("buyClick");
		PlayMakerFSM.BroadcastEvent("RELOADTOPUI");
		base.Button1Press();
	}
}
