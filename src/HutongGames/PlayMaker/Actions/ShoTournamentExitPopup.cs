/*
 * Shows the tournament exit confirmation popup held by the PopupHandler singleton, passing it
 * eventObject, and finishes without waiting for the popup to close.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the experience info popup")]
    public class ShoTournamentExitPopup : FsmStateAction
    {
        public FsmGameObject eventObject;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.tournamentExitConfirmPopup.Display(eventObject.Value);
            Finish();
        }
    }
}
