/*
 * Opens the achievements view through SocialHandler on entry and finishes in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Social Wrapper")]
    public class ShowAchievements : FsmStateAction
    {
        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            SocialHandler.ShowAchievements();
            Finish();
        }
    }
}
