/*
 * Shows the weapon info popup held by the PopupHandler singleton for the given weapon ID, passing
 * eventObject, then finishes immediately.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the weapon info popup")]
    public class ShowWeaponInfoPopup : FsmStateAction
    {
        public FsmGameObject eventObject;

        public FsmString weaponID;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            PopupHandler.singleton.weaponInfoPopup.Display(weaponID.Value, eventObject.Value);
            Finish();
        }
    }
}
