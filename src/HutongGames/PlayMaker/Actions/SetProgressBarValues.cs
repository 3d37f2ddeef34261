/*
 * Feeds an AdvancedProgressBar a filled part, a newly gained part and a maximum, all derived from
 * the old and new progress.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.GUI)]
    [Tooltip("Set the values of the advanced slider")]
    public class SetProgressBarValues : FsmStateAction
    {
        public FsmGameObject gameObject;

        public FsmInt newProgress;
        public FsmInt oldProgress;


        public FsmInt maxProgress;

        public override void Reset()
        {
            base.Reset();

            gameObject      = null;
            newProgress     = 0;
            oldProgress     = 0;
            // maxProgress defaults to 1 rather than 0.
            maxProgress     = 1;
        }

        public override void OnEnter()
        {
            if (gameObject != null)
            {
                AdvancedProgressBar progBar = gameObject.Value.GetComponent<AdvancedProgressBar>();
                // The filled part is the lower of the two values, and the rest up to newProgress
                // becomes the second value.
                int fillMarkerValue = Mathf.Min(newProgress.Value, oldProgress.Value);
                // For example, old 30 and new 50 give 30 and 20; old 50 and new 30 give 30 and 0.
                int clearMarkerValue = newProgress.Value - fillMarkerValue; // Here just to keep it more transparent what is happening 
                if (progBar != null)
                {
                    progBar.SetValues(fillMarkerValue, clearMarkerValue, maxProgress.Value);
                }

            }
            Finish();
        }


    }

}
