/*
 * Variants of the locked-content popup, each passing different text keys to the base Display. The
 * tier variants then replace every % in the content with the tier number.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupLockedContent : Popup 
{
	public void Display(GameObject eventFSMObject)
	{
		Display(null, null,  null, "tierLockedHeader", "tierLockedContent", "popupTierLockedButtonText", eventFSMObject);
	}

    public void DisplayMulitplayer(GameObject eventFSMObject)
	{
        // Passes null as the button text key.
        Display(null, null, null, "mulitplayerLockedHeader", "mulitplayerLockedContent", null, eventFSMObject);
    }

	public void Display(int tierToUnlock, bool cardPopup, GameObject eventFSMObject) {
		Display(null, null,  null, cardPopup ? "cardLockedPopupHeader" : "carLockedPopupHeader", cardPopup ? "cardLockedPopupContent" : "carLockedPopupContent", "popupTierLockedButtonText", eventFSMObject);
		// For example, tierToUnlock 3 turns "Reach tier %" into "Reach tier 3".
		contentText.text = contentText.text.Replace("%", tierToUnlock.ToString());
	}
	
	public void DisplayUnavailableCar(int tierToUnlock, GameObject eventFSMObject)
	{
		// Only this variant plays the contentLocked sound.
		AudioSystem.Play("contentLocked");
		Display(null, null,  null, "carUnavailablePopupHeader", "carUnavailable", "popupTierLockedButtonText", eventFSMObject);	
		contentText.text = contentText.text.Replace("%", tierToUnlock.ToString());
	}
	
	public override void Button1Press () 
	{
		base.Button1Press();
		AudioSystem.Play("buttonTapPositive");
	}
}
