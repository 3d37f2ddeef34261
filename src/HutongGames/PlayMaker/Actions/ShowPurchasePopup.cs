/*
 * Shows the purchase popup for purchasetype with one price and the amount, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the purchase popup")]
    public class ShowPurchasePopup : FsmStateAction
    {
        public FsmString purchasetype;

        public FsmInt cashPrice;
        public FsmInt goldPrice;
        public FsmBool showCashPrice;
        public FsmInt amount;

        public FsmGameObject eventObject;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            // Exactly one price is passed: showCashPrice true sends the cash price with gold 0,
            // and false sends cash 0 with the gold price.
            PopupHandler.singleton.purchasePopup.Display(purchasetype.Value, (showCashPrice.Value) ? cashPrice.Value : 0, (showCashPrice.Value) ? 0 : goldPrice.Value, amount.Value, eventObject.Value);

            Finish();
        }
    }
}
