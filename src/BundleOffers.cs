/*
 * Shows a weekend bundle offer panel. Start removes the panel unless the tutorial is far enough
 * along, the current time is in the weekend window, an unpurchased bundle is available and its
 * store product exists. Otherwise it picks a bundle, keeps a saved 72-hour window for it and fills
 * in the reward texts. Update refreshes the countdown and removes the panel once the window ends
 * or the bundle is bought. Purchase hands PurchaseCallback to the purchase singleton. On success,
 * the callback marks the bundle bought and AnimateRewardValues saves and counts up five rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Google2u;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine.Purchasing;
using System;

public class BundleOffers : MonoBehaviour {

	/// <summary>
	/// Indexed in parallel with bundleNames.
	/// </summary>
	public GameObject[] bundleImages;
	public GameObject[] bundleSavingImages;
	public Text priceBuyText;
	public GameObject goldObject, cashObject, keyObject;
	public Text goldText, cashText, keyText;
	public Text timeRemaining;
	public Text bundleNameText;

	public string[] bundleNames;

	public CanvasGroup ownCanvasGroup, fadeCanvasGroup;

	private int activeBundle;

	private DateTime endTime;

	const int BUNDLE_DURATION = 72; // hours

	/// <summary>
	/// Whole seconds since the Unix epoch, in UTC.
	/// </summary>
	int Timestamp () {
		return (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
	}

	// Use this for initialization
	void Start () {
		// A missing "ftue_state" reads as 0, so the offer is removed.
		if (FTUEHandler.Load<int> ("ftue_state", 0) < 11) {
			Destroy (gameObject);
			return;
		}

		// The offer is kept only from 13:00 on Friday, or on Saturday or Sunday, in local time.
		if (DateTime.Now.DayOfWeek != DayOfWeek.Friday || DateTime.Now.Hour <= 12) {
			if (DateTime.Now.DayOfWeek != DayOfWeek.Saturday) {
				if (DateTime.Now.DayOfWeek != DayOfWeek.Sunday) {
					Destroy (gameObject);
					return;
				}
			}
		}

		List<int> availableBundles = new List<int> ();

		activeBundle = -1;
		// A bundle whose saved start is under 72 h old becomes active, and the last such index
		// wins. A bundle whose start is over 24 h old is available. A never-started bundle (start
		// 0) is available but not active.
		for (int i = 0; i < bundleNames.Length; i++) {
			bool alreadyPurchasedBundle = FTUEHandler.Load<bool> ("IAPPurchasedBundle" + i, false);

			if (!alreadyPurchasedBundle) {
				int startTime = FTUEHandler.Load<int> ("IAPPurchasedBundle" + i + "TimeStarted", 0);
				if (startTime + 72 * 60 * 60 >= Timestamp ()) {
					activeBundle = i;
				}
				if (Timestamp () > startTime + 24 * 60 * 60) {
					availableBundles.Add (i);
				}
			}
		}

		// The panel is removed when nothing is available, even if a bundle is still active.
		if (availableBundles.Count == 0) {
			Destroy (gameObject);
			return;
		}

		// Cycle through all available bundles, eg if 1 and 3 are available, display 1 then 3 on future plays
		if (activeBundle == -1) {
			int lastBundleDisplayed = FTUEHandler.Load<int> ("IAPLastShownBundleNum", -1);

			if (lastBundleDisplayed == -1) { // First time, we give megabundle - forced to have it by default the 3rd index
				activeBundle = availableBundles [availableBundles.Count - 1];
			} else { // After first time playing, we loop through all bundles
				// Shows the next available index above the last one shown, wrapping to the first.
				// With {1,3} available, after 1 it shows 3, and after 3 it shows 1.
				for (int i = 0; i < availableBundles.Count; i++) {
					if (availableBundles [i] > lastBundleDisplayed) {
						activeBundle = availableBundles [i];
						break;
					}
				}

				if (activeBundle == -1) {
					activeBundle = availableBundles [0];
				}
			}
		}
		FTUEHandler.Save<int> ("IAPLastShownBundleNum", activeBundle);

		bundleImages [activeBundle].SetActive(true);
		bundleSavingImages [activeBundle].SetActive (true);

		// A new 72-hour window starts only when the saved start is older than 72 h. A running
		// window keeps its start.
		if (FTUEHandler.Load<int> ("IAPPurchasedBundle" + activeBundle + "TimeStarted", 0) < Timestamp() - 72 * 60 * 60) {
			FTUEHandler.Save<int> ("IAPPurchasedBundle" + activeBundle + "TimeStarted", Timestamp ());
		}

		// The end is the saved start plus 72 h, counted from the epoch and converted to local time
		// for the countdown and expiry checks.
		endTime = new DateTime (1970, 1, 1).Add (new TimeSpan (0, 0, FTUEHandler.Load<int> ("IAPPurchasedBundle" + activeBundle + "TimeStarted", 0) + 72 * 60 * 60)).ToLocalTime ();

		InAppPurchases iapData = GameObject.Find ("Data").GetComponent<InAppPurchases> ();

		// These two bundles read rows named with a Gold, Cash or key suffix, and take their
		// display name from the BronzeKeys row.
		if (bundleNames [activeBundle] == "megaBundle" || bundleNames [activeBundle] == "starterPack") {
			goldObject.SetActive (true);
			cashObject.SetActive (true);
			keyObject.SetActive (true);

			goldText.text = iapData.GetRow (bundleNames [activeBundle] + "Gold")._AmountTotal.ToString();

			cashText.text = String.Format ("{0:n0}", iapData.GetRow (bundleNames [activeBundle] + "Cash")._AmountTotal);

			keyText.text = iapData.GetRow (bundleNames [activeBundle] + "BronzeKeys")._AmountTotal.ToString() + "/" +
				iapData.GetRow (bundleNames [activeBundle] + "SilverKeys")._AmountTotal.ToString() + "/" +
				iapData.GetRow (bundleNames [activeBundle] + "GoldKeys")._AmountTotal.ToString();

			bundleNameText.text = Localization.GetString (iapData.GetRow (bundleNames [activeBundle] + "BronzeKeys")._NameReference);
		} else if (bundleNames [activeBundle] == "goldDigger") {
			goldObject.SetActive (true);
			cashObject.SetActive (false);
			keyObject.SetActive (false);

			goldText.text = iapData.GetRow (bundleNames [activeBundle])._AmountTotal.ToString();
			bundleNameText.text = Localization.GetString (iapData.GetRow (bundleNames [activeBundle])._NameReference);
		} else if (bundleNames [activeBundle] == "moneyTalks") {
			goldObject.SetActive (false);
			cashObject.SetActive (true);
			keyObject.SetActive (false);

			cashText.text = String.Format("{0:n0}", iapData.GetRow (bundleNames [activeBundle])._AmountTotal);
			bundleNameText.text = Localization.GetString (iapData.GetRow (bundleNames [activeBundle])._NameReference);
		}

		// Without a store product for the bundle, the panel is removed.
		Product thisProduct = IAPInit.singleton == null ? null : IAPInit.singleton.GetProduct (bundleNames [activeBundle]); 

		if (thisProduct != null) {
			
			priceBuyText.text = thisProduct.metadata.localizedPriceString;
		} else {
			Destroy (gameObject);
			return;
		}
	}

	float lastUpdateTime = 0f;

	// Update is called once per frame
	void Update () {
		// Runs the checks at most once every 2 s of real time.
		if (Time.realtimeSinceStartup - lastUpdateTime > 2f) {
			lastUpdateTime = Time.realtimeSinceStartup;

			timeRemaining.text = SelectionHandler.FormatSeasonTimeString (endTime.ToUniversalTime ());

			// endTime is local, so it is compared with local ticks.
			if (endTime.Ticks <= System.DateTime.Now.Ticks) {
				Destroy (gameObject);
			}

			// Also removes the panel if the bundle was recorded as bought since Start.
			if (FTUEHandler.Load<bool> ("IAPPurchasedBundle" + activeBundle, false)) {
				Destroy (gameObject);
			}
		}
	}

	public void Purchase() {
		// Fades the fade group to 1 over 0.25 s. PurchaseCallback fades it back out whether the
		// purchase succeeds or fails.
		UIAnimation.AddAlphaAnimation (fadeCanvasGroup, Time.time, 0.25f, 1f, EaseType.LinearEasing);
		IAPInit.singleton.Purchase (bundleNames [activeBundle], PurchaseCallback);
	}

	public void PurchaseCallback(string id, bool success) {
		if (success) {
			FTUEHandler.Save<bool> ("IAPPurchasedBundle" + activeBundle, true);

			InAppPurchases iapData = GameObject.Find ("Data").GetComponent<InAppPurchases> ();

			// Slots are 0 gold, 1 cash, and 2, 3 and 4 for bronze, silver and gold keys. Slots
			// left at zero add nothing.
			int[] rewardValues = new int[5];

			if (id == "megaBundle" || id == "starterPack") {
				rewardValues [0] = iapData.GetRow (bundleNames [activeBundle] + "Gold")._AmountTotal;

				rewardValues [1] = iapData.GetRow (bundleNames [activeBundle] + "Cash")._AmountTotal;

				rewardValues [2] = iapData.GetRow (bundleNames [activeBundle] + "BronzeKeys")._AmountTotal;
				rewardValues [3] = iapData.GetRow (bundleNames [activeBundle] + "SilverKeys")._AmountTotal;
				rewardValues [4] = iapData.GetRow (bundleNames [activeBundle] + "GoldKeys")._AmountTotal;
			} else if (id == "goldDigger") {
				rewardValues [0] = iapData.GetRow (bundleNames [activeBundle])._AmountTotal;
			} else if (id == "moneyTalks") {
				rewardValues [1] = iapData.GetRow (bundleNames [activeBundle])._AmountTotal;
			}

			StartCoroutine (AnimateRewardValues (rewardValues));

			ownCanvasGroup.interactable = false;
			UIAnimation.AddAlphaAnimation (ownCanvasGroup, Time.time, 0.25f, 0f, EaseType.LinearEasing);
		}
		// Existing animations on the fade group are destroyed before the fade-out is added, so the
		// fade-in from Purchase no longer runs on it.
		foreach (UIAnimation anim in fadeCanvasGroup.GetComponents<UIAnimation> ()) {
			Destroy (anim);
		}
		UIAnimation.AddAlphaAnimation (fadeCanvasGroup, Time.time, 0.25f, 0f, EaseType.LinearEasing);
	}

	IEnumerator AnimateRewardValues(int[] rewardValues) {
		yield return new WaitForSeconds (0.5f);

		bool rewards = false;

		Transform topBar = PopupHandler.singleton.transform.parent.Find ("TopBar");

		int[] startValues = new int[5];
		int[] changeValues = new int[5];
		Text[] texts = new Text[5];

		// Each total is saved immediately at its final value. Only the on-screen text animates
		// afterwards.
		startValues [0] = FTUEHandler.Load<int> ("playerGoldMoney", 0);
		changeValues [0] = rewardValues [0];
		texts [0] = topBar.Find ("Money/GoldText").GetComponent<Text> ();
		FTUEHandler.Save<int> ("playerGoldMoney", startValues [0] + changeValues [0]);
		if (changeValues [0] > 0) {
			PlayMakerFSM.BroadcastEvent ("SHOWGOLDFLARE");
			rewards = true;
		}

		yield return null;

		startValues [1] = FTUEHandler.Load<int> ("playerCashMoney", 0);
		changeValues [1] = rewardValues [1];
		texts [1] = topBar.Find ("Money/CashText").GetComponent<Text> ();
		FTUEHandler.Save<int> ("playerCashMoney", startValues [1] + changeValues [1]);
		if (changeValues [1] > 0) {
			PlayMakerFSM.BroadcastEvent ("SHOWCASHFLARE");
			rewards = true;
		}

		yield return null;

		startValues [2] = FTUEHandler.Load<int> ("bronzeKeys", 0);
		changeValues [2] = rewardValues [2];
		texts [2] = topBar.Find ("Key Center/Keys/Keys (1)/Text").GetComponent<Text> ();
		FTUEHandler.Save<int> ("bronzeKeys", startValues [2] + changeValues [2]);
		if (changeValues [2] > 0) {
			PlayMakerFSM.BroadcastEvent ("SHOWBRONZEFLARE");
			rewards = true;
		}

		yield return null;

		startValues [3] = FTUEHandler.Load<int> ("silverKeys", 0);
		changeValues [3] = rewardValues [3];
		texts [3] = topBar.Find ("Key Center/Keys/Keys (2)/Text").GetComponent<Text> ();
		FTUEHandler.Save<int> ("silverKeys", startValues [3] + changeValues [3]);
		if (changeValues [3] > 0) {
			PlayMakerFSM.BroadcastEvent ("SHOWSILVERFLARE");
			rewards = true;
		}

		yield return null;

		startValues [4] = FTUEHandler.Load<int> ("goldKeys", 0);
		changeValues [4] = rewardValues [4];
		texts [4] = topBar.Find ("Key Center/Keys/Keys (3)/Text").GetComponent<Text> ();
		FTUEHandler.Save<int> ("goldKeys", startValues [4] + changeValues [4]);
		// Also resets the saved "dailyGiftAwardGoldKeys" counter to 0.
		FTUEHandler.Save<int> ("dailyGiftAwardGoldKeys", 0);
		if (changeValues [4] > 0) {
			PlayMakerFSM.BroadcastEvent ("SHOWGOLDKEYFLARE");
			rewards = true;
		}

		yield return null;

		if (rewards) {
			AudioSystem.Play ("moneyGain");
		}

		float t = 0f;
		float duration = 0.5f;
		// Counts each text up linearly over 0.5 s. For example, with start 100 and change 50, it
		// shows 125 at t = 0.25. Cash uses thousands separators.
		while (t < duration) {
			for (int i = 0; i < 5; i++) {
				texts [i].text = String.Format (i == 1 ? "{0:n0}" : "{0}", Mathf.RoundToInt(startValues [i] + changeValues [i] * (t/duration)));
			}
			t += Time.deltaTime;
			yield return null;
		}

		// Writes the exact totals, since the loop stops before t reaches the full duration.
		for (int i = 0; i < 5; i++) {
			texts [i].text = String.Format (i == 1 ? "{0:n0}" : "{0}", startValues[i] + changeValues[i]);
		}
	}
}
