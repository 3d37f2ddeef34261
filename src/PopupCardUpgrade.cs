/*
 * Card upgrade confirmation. It shows the card at full progress, the next level in the content,
 * and either a gold or a cash price.
 */
using UnityEngine;
using UnityEngine.UI;
using Google2u;

public class PopupCardUpgrade : Popup
{
	public CardObject cardObject;
	public Text cashPriceText;
	public Text goldPriceText;

	public void Display(string id, string name, Sprite sprite, int level, int rarity, bool active, int cashPrice, int goldPrice, CardsRow cardRow, GameObject eventFSMObject)
	{
		Display(null, null, null, "cardUpgradePopupHeader", "cardUpgradePopupContent", "cardUpgradePopupButton", eventFSMObject);
		titleText.text = name;
		// "%" becomes the next level, so level 2 shows "3".
		contentText.text = contentText.text.Replace("%", (level + 1).ToString());
		// Progress and maximum are both CardRequirement(level), so the card is drawn as complete.
		cardObject.SetValues(id, name, sprite, level, CardHandler.CardRequirement(level), CardHandler.CardRequirement(level), rarity, active, cardRow);

		// Only one price shows: gold when goldPrice is above 0, otherwise cash with group
		// separators.
		cashPriceText.gameObject.SetActive(goldPrice <= 0);
		cashPriceText.text = string.Format("{0:n0}", cashPrice);
		goldPriceText.gameObject.SetActive(goldPrice > 0);
		goldPriceText.text = goldPrice.ToString();
	}
}
