/*
 * Tournament exit confirmation with fixed keys; button events go to the given FSM object.
 */
using UnityEngine;

public class PopupTournamentExitConfirm : Popup
{
	public void Display(GameObject eventFSMObject)
	{
		Display(null, null, null, "tournamentExitPopupHeader", "tournamentExitPopupContent", "tournamentExitPopupButton", eventFSMObject);
	}
}
