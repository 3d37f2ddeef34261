/*
 * Sets the field of view on the KGFOrbitCam attached to cameraObject, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Camera)]
    [Tooltip("Set the orbit cam's FOV")]
    public class SetOrbitCamFOV : FsmStateAction
    {
        public FsmGameObject cameraObject;
        public FsmFloat fov;

        public override void Reset()
        {
            base.Reset();


        }

        public override void OnEnter()
        {
            KGFOrbitCam cam = cameraObject.Value.GetComponent<KGFOrbitCam>();
            // Unity's bool conversion on the component is false when no orbit cam is attached, and
            // the action then just finishes.
            if (cam)
            {
                cam.itsCamera.itsFieldOfView = fov.Value;
            }

            Finish();
        }
    }
}
