/*
 * On entering its state, sets the owner or chosen object's rotation once to a spherical blend of
 * two Euler-angle rotations, then finishes right away.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Rotation)]
    public class RotationInterpolation : FsmStateAction
    {
        public FsmOwnerDefault gameObject;
        public FsmVector3 startRotation;
        public FsmVector3 endRotation;
        public FsmFloat lerpFactor;

        public override void Reset()
        {
            gameObject = null;

            base.Reset();

        }
        public override void OnEnter()
        {

            if (this.gameObject != null)
            {
                GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
                if (go != null)
                {
                    // Slerp clamps the factor to 0..1, so start (0,0,0), end (0,90,0) and 0.5 give
                    // 45 degrees about Y.
                    go.transform.rotation = Quaternion.Slerp(Quaternion.Euler(startRotation.Value), Quaternion.Euler(endRotation.Value), this.lerpFactor.Value);
                }
            }

            // Runs even when no target was found.
            Finish();
            base.OnEnter();
        }
    }
}
