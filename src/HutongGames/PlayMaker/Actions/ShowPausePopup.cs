/*
 * Shows the in-game pause popup held by the PopupHandler singleton with eventObject and finishes
 * without waiting for it.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the pause popup")]
    public class ShowPausePopup : FsmStateAction
    {
        public FsmGameObject eventObject;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.ingamePausePopup.Display(eventObject.Value);
            Finish();
        }
    }
}
