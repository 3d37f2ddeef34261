/*
 * Schedules a localized gambling race notification through Pushwoosh on entry, with the delay
 * given in minutes and multiplied by sixty.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    public class ScheduleGamblingNotification : FsmStateAction
    {
        public FsmInt delay;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            // For example, a delay of 15 yields 900.
            Pushwoosh.Instance.ScheduleLocalNotification(Localization.GetString("GamblingRaceNotification"), 60*delay.Value);
            Finish();
        }
    }
}
