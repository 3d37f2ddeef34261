/*
 * Pause popup: the base Display fills the title, content and resume button, then the quit label is
 * set from Localization.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupIngamePause : Popup 
{
	public Text bigButton2Text;
	
	public void Display(GameObject eventFSMObject)
	{
		Display(null, null,  null, "ingamePopupPauseTitle", "ingamePopupPauseContent", "ingamePopupPauseButtonResume", eventFSMObject);
		bigButton2Text.text = Localization.GetString("ingamePopupPauseButtonQuit");
	}
}
