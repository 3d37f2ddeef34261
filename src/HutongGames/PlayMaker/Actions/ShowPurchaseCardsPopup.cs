/*
 * Shows the card purchase popup with price, type and amount, handing it the game object that owns
 * this FSM, and finishes immediately.
 */
using UnityEngine;
using Google2u;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the 'Short of Funds' popup")]
    public class ShowPurchaseCardsPopup : FsmStateAction
    {
        public FsmGameObject eventObject;
        public FsmInt price;
        public FsmInt type;
        public FsmInt amount;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.cardPurchasePopup.Display(price.Value, type.Value, amount.Value, this.Fsm.GameObject);
            Finish();
        }
    }
}
