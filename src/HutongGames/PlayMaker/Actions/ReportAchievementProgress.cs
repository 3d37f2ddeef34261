/*
 * Reports progress on one achievement through SocialHandler when the state is entered, passing the
 * ID and the float progress, then finishes immediately.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Social Wrapper")]
    public class ReportAchievementProgress : FsmStateAction
    {
        public FsmString achievementID;
        public FsmFloat progress;
        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            SocialHandler.AddAchievementProgress(achievementID.Value, progress.Value);
            Finish();
        }
    }
}
