/*
 * Decides whether to show the nitrous popup from the two stored card slots and the saved FTUE
 * state. When it does not show it, it sends CLOSEPOPUP to every FSM on eventObject. Before
 * deciding, it always saves a super nitrous time factor of 1.0 through FTUEHandler.
 */
using UnityEngine;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Google2u;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    public class ShowSuperNitrousPopup : FsmStateAction
    {
        public FsmGameObject eventObject;
        public FsmInt tier;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            // Missing slots load as null and are skipped by the card type check below.
            string card1 = FTUEHandler.Load<string>("playerCardSlot0", null);
            string card2 = FTUEHandler.Load<string>("playerCardSlot1", null);
            FTUEHandler.Save("superNitrousTimeFactor", 1.0f);
            Cards cards = GameObject.Find("Data").GetComponent<Cards>();
            // From ftue_state 10 on, a card of card type 1 in either slot shows the popup. A missing
            // ftue_state counts as 999.
            if (FTUEHandler.Load<int>("ftue_state", 999) >= 10 && ((card1 != null && cards.GetRow(card1)._CardType == 1) || (card2 != null && cards.GetRow(card2)._CardType == 1)))
            {
                PopupHandler.singleton.nitrousPopup.Display(eventObject.Value);
            }
            else
            {
                // Every PlayMakerFSM on eventObject receives the event, not just one.
                PlayMakerFSM[] fsmComps = eventObject.Value.GetComponents<PlayMakerFSM>();
                foreach (PlayMakerFSM fsm in fsmComps)
                {
                    fsm.SendEvent("CLOSEPOPUP");
                }
            }
            Finish();
        }
    }
}
