/*
 * Shows one of two popups from the PopupHandler singleton: the multiplayer popup when multiplayer
 * is true, otherwise the locked popup. Either way it passes eventObject and finishes straight
 * away.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the locked popup")]
    public class ShowLockedPopup : FsmStateAction
    {
        public FsmGameObject eventObject;

        public FsmBool multiplayer;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            if(multiplayer.Value)
            {
                PopupHandler.singleton.multiplayerPopup.DisplayMulitplayer(eventObject.Value);
            } else
            {
                PopupHandler.singleton.lockedPopup.Display(eventObject.Value);

            }
            Finish();
        }
    }
}
