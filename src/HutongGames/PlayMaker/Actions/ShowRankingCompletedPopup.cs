/*
 * Shows the ranking completed popup held by the PopupHandler singleton, passing eventObject and
 * the tier, and finishes in the same frame.
 */
using UnityEngine;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Google2u;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    public class ShowRankingCompletedPopup : FsmStateAction
    {
        public FsmGameObject eventObject;
        public FsmInt tier;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.rankingCompletedPopup.Display(eventObject.Value, tier.Value);
            Finish();
        }
    }
}
