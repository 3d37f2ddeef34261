/*
 * Shows the condition popup from the PopupHandler singleton, passing eventObject and the
 * tournament flag, and finishes without waiting for the popup.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the condition popup")]
    public class ShowConditionPopup : FsmStateAction
    {
        public FsmGameObject eventObject;
        public FsmBool tournamentConditionPopup;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.conditionPopup.Display(eventObject.Value, tournamentConditionPopup.Value);
            Finish();
        }
    }
}
