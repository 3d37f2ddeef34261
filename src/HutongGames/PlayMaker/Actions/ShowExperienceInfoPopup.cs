/*
 * Shows the experience info popup held by the PopupHandler singleton with eventObject, then
 * finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the experience info popup")]
    public class ShowExperienceInfoPopup : FsmStateAction
    {
        public FsmGameObject eventObject;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.experienceInfoPopup.Display(eventObject.Value);
            Finish();
        }
    }
}
