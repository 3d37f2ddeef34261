/*
 * Opens the leaderboards view through SocialHandler when the state is entered and then finishes
 * immediately.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Social Wrapper")]
    public class ShowLeaderboards : FsmStateAction
    {
        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            SocialHandler.ShowLeaderboards();
            Finish();
        }
    }
}
