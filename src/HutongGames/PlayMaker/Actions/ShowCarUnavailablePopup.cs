/*
 * Compares the tier of the player's car from the Vehicles table with the global PlayerCurrentTier.
 * A mismatch shows the unavailable-car popup for the current tier, while a match sends
 * canProceedEvent.
 */
using UnityEngine;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Google2u;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    public class ShowCarUnavailablePopup : FsmStateAction
    {
        public FsmGameObject eventObject;
        public FsmString playerCarName;

        public FsmEvent canProceedEvent;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            // The car is looked up by name as a row ID, so playerCarName must be a row in the
            // Vehicles table.
            int carTier = GameObject.Find("Data").GetComponent<Vehicles>().GetRow(playerCarName.Value)._Tier;

            if (carTier != PlayMakerGlobals.Instance.Variables.GetFsmInt("PlayerCurrentTier").Value)
            {
                PopupHandler.singleton.lockedPopup.DisplayUnavailableCar(PlayMakerGlobals.Instance.Variables.GetFsmInt("PlayerCurrentTier").Value, eventObject.Value);
            } else
            {
                Fsm.Event(canProceedEvent);
            }

            Finish();
        }
    }
}
