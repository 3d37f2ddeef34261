/*
 * When condition is below 100, reads the last regeneration timestamp from encrypted Easy Save
 * storage and reschedules the fuel notification for a delay derived from the missing condition
 * minus the time already elapsed since that timestamp.
 */
using UnityEngine;
using System;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    public class ScheduleGasTankNotification : FsmStateAction
    {
        public FsmInt condition;

        public override void Reset()
        {
            base.Reset();
        }
        /// <summary>
        /// Seconds since the Unix epoch in UTC, truncated to int.
        /// </summary>
        int Timestamp()
        {
            return (int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public override void OnEnter()
        {
            if (condition.Value < 100)
            {
                ES2Settings encryptSettings = new ES2Settings();
                encryptSettings.encrypt = true;
                encryptSettings.encryptionPassword = "YOUR_ENCRYPTION_PASSWORD";
                // A missing tag yields -1, which skips scheduling.
                int lastSaveTime = ES2.Exists("defaultFile.txt?tag=lastRegenTimestamp", encryptSettings) ? ES2.Load<int>("defaultFile.txt?tag=lastRegenTimestamp", encryptSettings) : -1;
                if (lastSaveTime > -1)
                {
                    int healthSaveDifference = Timestamp() - lastSaveTime;
                    // Each missing 10 points counts as 600 seconds, and integer division drops
                    // remainders: condition 75 gives (25 / 10) * 600 = 1200, and 300 seconds since
                    // the save leaves 900.
                    int scheduleDelay = (((100 - condition.Value) / 10) * 600) - healthSaveDifference;

                    // A zero or negative delay means that time has already passed, so nothing is
                    // rescheduled.
                    if (scheduleDelay > 0)
                        FuelRegeneration.RescheduleFuelNotification(scheduleDelay);
                }
            }
            Finish();
        }
    }
}
