/*
 * Shows the short of funds popup from the PopupHandler singleton with eventObject and finishes
 * without waiting.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the 'Short of Funds' popup")]
    public class ShowShortOfFundsPopup : FsmStateAction
    {
        public FsmGameObject eventObject;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.shortOfFundsPopup.Display(eventObject.Value);
            Finish();
        }
    }
}
