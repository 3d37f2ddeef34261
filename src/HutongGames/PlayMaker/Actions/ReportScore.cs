/*
 * Posts the achieved time as a highscore through SocialHandler when the state is entered and
 * finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Social Wrapper")]
    public class ReportScore : FsmStateAction
    {
        public FsmFloat achievedTime;
        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            SocialHandler.PostHighscore(achievedTime.Value);
            Finish();
        }
    }
}
