/*
 * Once per real-time second, restores the saved "playerCondition" by 10 for each full 600 seconds
 * since "lastRegenTimestamp", up to 100. While an unlimited-fuel end time is still ahead, it fills
 * the condition to 100 at once. The static methods replace the single scheduled fuel notification.
 */
using UnityEngine;
using System;

public class FuelRegeneration : MonoBehaviour {

	const int regenAmount = 10;
	const int regenInterval = 600;

	static FuelRegeneration instance;
	float nextCheck;

	void Awake() {
		if (instance != null) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	static int Timestamp() {
		return (int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
	}

	void Update() {
		if (Time.realtimeSinceStartup < nextCheck) {
			return;
		}
		nextCheck = Time.realtimeSinceStartup + 1f;

		int now = Timestamp();
		int condition = FTUEHandler.Load("playerCondition", 100);
		int last = FTUEHandler.Load("lastRegenTimestamp", now);
		if (FTUEHandler.Load("unlimitedFuelEndTimestamp", 0) > now && condition < 100) {
			condition = 100;
			FTUEHandler.Save("playerCondition", condition);
		}
		if (condition >= 100) {
			// While the condition is full, the stamp follows the clock, so time spent full is not
			// counted later.
			last = now;
		} else if (now - last >= regenInterval) {
			// Example: condition 70 with 1500 s elapsed gives 2 steps and condition 90. The stamp
			// moves forward by 1200, so the remaining 300 s carry over.
			int steps = (now - last) / regenInterval;
			FTUEHandler.Save("playerCondition", Mathf.Min(100, condition + steps * regenAmount));
			last += steps * regenInterval;
		}
		FTUEHandler.Save("lastRegenTimestamp", last);
	}

	public static void RemoveActiveFuelNotifications() {
		int id = FTUEHandler.Load("fuelNotificationID", -1);
		if (id >= 0) {
			Pushwoosh.Instance.ClearLocalNotification(id);
			FTUEHandler.Delete("fuelNotificationID");
		}
	}

	public static void RescheduleFuelNotification(int seconds) {
		RemoveActiveFuelNotifications();
		FTUEHandler.Save("fuelNotificationID", Pushwoosh.Instance.ScheduleLocalNotification(Localization.GetString("GasTankNotification"), seconds));
	}
}
