/*
 * Schedules a local notification with the localized daily race text through Pushwoosh on entry,
 * then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    public class ScheduleDailyNotification : FsmStateAction
    {
        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            // 60 * 60 * 24 = 86400, one day counted in seconds.
            Pushwoosh.Instance.ScheduleLocalNotification(Localization.GetString("DailyRaceNotification"), 60 * 60 * 24);
            Finish();
        }
    }
}
