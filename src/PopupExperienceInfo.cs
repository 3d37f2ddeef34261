/*
 * Opens the shared popup with the experience info header, content and button strings.
 */
using UnityEngine;
using UnityEngine.UI;


public class PopupExperienceInfo : Popup 
{
	public void Display(GameObject eventFSMObject)
	{
		Display(null, null, null, "popupExperienceInfoHeader", "popupExperienceInfoContent", "popupExperienceInfoButton", eventFSMObject);	
	}
}
