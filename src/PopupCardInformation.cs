/*
 * Card detail popup. It reuses the base Display for content and button text, then writes the
 * literal card name into the title. It passes the card values on to cardObject and shows the
 * upgrade button only when upgradeReady is true.
 */
using UnityEngine;
using UnityEngine.UI;
using Google2u;

public class PopupCardInformation : Popup
{
	public CardObject cardObject;
	public Text cardTypeText;
	public Text durationText;
	public Text modifierTypeText;
	public Text modifierValueText;
	public GameObject upgradeButtonObject;

	public void Display(string id, string name, Sprite sprite, int level, int progress, int maxProgress, int rarity, bool active, string description, bool upgradeReady, CardsRow cardRow, GameObject eventFSMObject)
	{
		// The null title key clears the title, which the next line fills with the unlocalized
		// name.
		Display(null, null, null, null, description, "cardInformationPopupButton", eventFSMObject);
		titleText.text = name;
		cardObject.SetValues(id, name, sprite, level, progress, maxProgress, rarity, active, cardRow);
		upgradeButtonObject.SetActive(upgradeReady);
	}

	/// <summary>
	/// Called separately from Display; the four strings are shown exactly as given.
	/// </summary>
	public void SetCardStats(string cardType, string duration, string modifierType, string modifierValueString)
	{
		cardTypeText.text = cardType;
		durationText.text = duration;
		modifierTypeText.text = modifierType;
		modifierValueText.text = modifierValueString;
	}
}
