/*
 * Builds one in-app store page for a single currency kind. Start fills each entry's name, amounts
 * and localized price from a data row and a store product that share an id such as "cashIAD1", and
 * indexes the entries by that id. A purchase click fades the overlay group in and passes the entry
 * id to the purchase system, with PurchaseCallback as the reply. On success the callback adds the
 * entry's amount to the saved balance and animates the top-bar number from the old value to the
 * new one. On success or failure it then fades the overlay out. Start must run before any
 * callback, because the callback looks up the dictionary that Start builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;
using Google2u;

public class IAPStoreHandler : MonoBehaviour
{
	public IAPStoreHandler.StoreType storeType;
	public IAPStoreEntry[] entries;
	Dictionary<string,IAPStoreEntry> storeEntryDict;
	public Text[] relatedTopBarNumberText;
	public string formatString;
	public CanvasGroup fadeCanvasGroup;


	public enum StoreType
	{
		Cash, Gold, Keys
	}

	void Start()
	{
		InAppPurchases iap = GameObject.Find("Data").GetComponent<InAppPurchases>();

		storeEntryDict = new Dictionary<string,IAPStoreEntry>(entries.Length);

		for(int i = 0; i < entries.Length; i++)
		{
			// Ids join a lowercase prefix, "IAD" and the 1-based index, so a Gold entry at index 1
			// gets "goldIAD2".
			string idKey = storeType == StoreType.Cash ? "cash" : storeType == StoreType.Gold ? "gold" : "keys";

			InAppPurchasesRow iapRow = iap.GetRow(idKey + "IAD" + (i + 1));
			Product product = IAPInit.singleton.GetProduct(idKey + "IAD" + (i + 1));

			entries[i].id = idKey + "IAD" + (i + 1);
			// This zero-based position selects the key tier to save and the top-bar text to
			// animate in a Keys store.
			entries[i].num = i;
			entries[i].isGold = storeType == StoreType.Gold;
			entries[i].amount = iapRow._AmountTotal;
			entries[i].nameText.text = Localization.GetString(iapRow._NameReference);

			// Cash amounts use "{0:n0}", which adds group separators, so 25000 shows as "25,000"
			// under a comma culture.
			entries[i].currencyGainText.text = storeType == StoreType.Cash ? string.Format("{0:n0}",iapRow._AmountTotal) : iapRow._AmountTotal.ToString();
			entries[i].currencyExtraText.text = storeType == StoreType.Cash ? string.Format("{0:n0}",iapRow._AmountFree) : iapRow._AmountFree.ToString();
			if(iapRow._AmountFree > 0)
				entries[i].extraContainerObject.SetActive(true);
			else
				entries[i].extraContainerObject.SetActive(false);

			// Without a product, the entry is marked unavailable and its child Button is disabled.
			if(product != null)
			{
				entries[i].priceCostText.text = product.metadata.localizedPriceString;
				entries[i].isAvailable = true;
			}
			else
			{
				entries[i].priceCostText.text = "UNAVAILABLE";
				entries[i].isAvailable = false;
				entries[i].GetComponentInChildren<Button>().enabled = false;
			}

			storeEntryDict.Add(idKey + "IAD" + (i + 1), entries[i]);
		}
	}

	public void PurchaseClick(IAPStoreEntry entry)
	{
		// The overlay fades to full opacity over 0.25 s while the purchase runs, and
		// PurchaseCallback fades it back out.
		UIAnimation.AddAlphaAnimation(fadeCanvasGroup,Time.time,0.25f,1,EaseType.LinearEasing);
		IAPInit.singleton.Purchase(entry.id, PurchaseCallback);
	}
	
	/// <summary>
	/// The count is interpolated linearly. For 100→300 over 0.5 s, t = 0.25 shows 200. The final
	/// assignment sets the exact end value, because the loop stops before t reaches duration.
	/// </summary>
	IEnumerator AnimateMoney(int startValue, int endValue, float delay, float duration, int num)
	{
		yield return new WaitForSeconds(delay);

		float t = 0;
		AudioSystem.Play("moneyGain");

		while(t < duration)
		{
			// A Keys store has one top-bar text per tier, indexed by num; other stores use index
			// 0.
			relatedTopBarNumberText[storeType == StoreType.Keys ? num : 0].text = 
				string.Format(formatString,Mathf.RoundToInt(startValue + (endValue - startValue) * (t / duration)));
			t += Time.deltaTime;

			yield return null;
		}

		relatedTopBarNumberText[storeType == StoreType.Keys ? num : 0].text = 
			string.Format(formatString,endValue);
	}

	public void PurchaseCallback(string id, bool success)
	{
		if(success)
		{
			// This throws if the id was not registered in Start.
			IAPStoreEntry entry = storeEntryDict[id];
			ES2Settings settings = new ES2Settings();
			settings.encrypt = true;
			settings.encryptionPassword = "ES2_ENCRYPTION_PASSWORD";

			int kCash = 0;
			if(storeType == StoreType.Keys)
			{
				// A missing tier tag counts as 0. A num outside 0–2 saves nothing but still
				// animates from 0.
				switch(entry.num)
				{
				case 0:
				{
					kCash = ES2.Exists("defaultFile.txt?tag=bronzeKeys",settings) ? ES2.Load<int>("defaultFile.txt?tag=bronzeKeys",settings) : 0;
					ES2.Save(kCash + entry.amount,"defaultFile.txt?tag=bronzeKeys",settings);
				}
					break;
				case 1:
				{
					kCash = ES2.Exists("defaultFile.txt?tag=silverKeys",settings) ? ES2.Load<int>("defaultFile.txt?tag=silverKeys",settings) : 0;
					ES2.Save(kCash + entry.amount,"defaultFile.txt?tag=silverKeys",settings);
				}
					break;
				case 2:
				{
					kCash = ES2.Exists("defaultFile.txt?tag=goldKeys",settings) ? ES2.Load<int>("defaultFile.txt?tag=goldKeys",settings) : 0;
					ES2.Save(kCash + entry.amount,"defaultFile.txt?tag=goldKeys",settings);
				}
					break;
				}
			}
			else
			{
				// Cash and Gold balances are loaded without an Exists check, so the tag must
				// already be saved.
				kCash = ES2.Load<int>("defaultFile.txt?tag=player" + (storeType == StoreType.Cash ? "Cash" : "Gold") + "Money",settings);
				ES2.Save(kCash + entry.amount,"defaultFile.txt?tag=player" + (storeType == StoreType.Cash ? "Cash" : "Gold") + "Money",settings);
			}

			StartCoroutine(AnimateMoney(kCash,kCash + entry.amount,0.5f,0.5f, entry.num));
		}

		// Any UIAnimation left on the group, such as the fade-in, is removed before the fade-out
		// to alpha 0 starts.
		foreach(UIAnimation anim in fadeCanvasGroup.GetComponents<UIAnimation>())
		{
			UnityEngine.Object.Destroy(anim);
		}

		UIAnimation.AddAlphaAnimation(fadeCanvasGroup,Time.time,0.25f,0,EaseType.LinearEasing);
	}
}
