/*
 * Builds an endless horizontal strip of car sprites for the dealer screen and picks which car
 * starts centered. Awake finds the carGarageSprites sprite table and the vehicle table on the Data
 * object. Start then sizes the spacing from the canvas width, fills the strip with repeated copies
 * of the ordered ids from GetDatabaseStrings, and snaps to the chosen car. The other overrides
 * supply widths, sprites, the start offset and the CARSELECTED event name to EndlessSlider.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarDealerCarSlider : EndlessSlider {

	private Google2u.Vehicles vehicleDatabase;
	private PlayMakerHashTableProxy spriteHashTableProxy;

	public void Awake() {
		// Takes the first matching proxy on Data; if none matches the field stays null and
		// GetSpriteForID cannot look sprites up.
		foreach (PlayMakerHashTableProxy hashtable in GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>()) {
			if (hashtable.referenceName == "carGarageSprites") {
				spriteHashTableProxy = hashtable;
				break;
			}
		}

		vehicleDatabase = GameObject.Find ("Data").GetComponent<Google2u.Vehicles> (); 
	}

	protected override float GetSpacing() {
		// Splits the canvas width left after 572 units and five object widths into five gaps, e.g.
		// width 1920 and sprite width 200 give (1920 - 572 - 1000) / 5 = 69.6.
		return ((GetComponentInParent<Canvas> ().transform as RectTransform).sizeDelta.x-572-5f*GetPureObjectWidth())/5f;
	}

	protected override float GetPureObjectWidth() {
		return prefabGameObject.GetComponent<UnityEngine.UI.Image> ().sprite.rect.width;
	}

	void OnDisable() {
		
	}

	// Use this for initialization
	public void Start () {
		layoutGroup.spacing = GetSpacing ();
		// One slot is a sprite plus one gap, and currentLength grows by this per item.
		_objectSize = GetPureObjectWidth () + layoutGroup.spacing;
		
		float currentLength=0;
		Canvas.ForceUpdateCanvases ();

		int playerUnlockedTier = FTUEHandler.Load<int>("playerUnlockedTier", 1);

		int finalTier = 0, finalIndex = 0, currentIndex = 0;

		string[] ids = GetDatabaseStrings ();

		bool shouldUnlockDailyCar = FTUEHandler.Load<bool> ("dailyUnlockCar", false);
		string dailyCarID = FTUEHandler.Load<string> ("dailyUnlockCarID", string.Empty);

		// Whole copies of the id list are added until the content exceeds the slider width by more
		// than one spacing, so the endless wrap never shows a gap; an empty id list adds none.
		while (currentLength-layoutGroup.spacing < sliderRectTransform.rect.width && ids.Length > 0) {
			currentIndex = 0;
			foreach (string id in ids) {
				GameObject newObject = Object.Instantiate (prefabGameObject);

				newObject.name = id;
				newObject.SetActive (true);
				newObject.transform.SetParent (slideContainerRectTransform,false);
				newObject.GetComponent<UnityEngine.UI.Image>().sprite = GetSpriteForID (id);

				newObject.transform.GetChild (0).gameObject.SetActive (false);

				currentLength += _objectSize;

				int carTier = vehicleDatabase.GetRow (id)._Tier;

				// A pending daily unlock takes the daily car's position, and each copy rewrites
				// the same value. Otherwise the first car in order whose tier equals
				// playerUnlockedTier wins, since the != test blocks later matches: tiers 1,2,2,3
				// with unlocked tier 2 select position 1. With no match the first car is used.
				if (shouldUnlockDailyCar) {
					if (dailyCarID == id) {
						finalIndex = carTier;
						finalTier = currentIndex;
					}
				} else {
					if (finalIndex != carTier && carTier == playerUnlockedTier) {
						finalIndex = carTier;
						finalTier = currentIndex;
					}
				}

				currentIndex++;
			}
		}
		// Names repeat across copies, so FindChild returns the first matching child.
		SetToPosition (slideContainerRectTransform.FindChild (ids [finalTier]) as RectTransform,true);
	}

	protected override void SetInitialPosition(float totalSize) { 
		// Example: totalSize 1000, _objectSize 270 and spacing 70 give 500 - 405 + 35 = 130.
		slideContainerRectTransform.anchoredPosition = new Vector2((totalSize/2f)-_objectSize*1.5f+(layoutGroup.spacing/2f),0);
	}

	protected override string[] GetDatabaseStrings() {
		List<KeyValuePair<int, string>> orderedList = new List<System.Collections.Generic.KeyValuePair<int, string>>(vehicleDatabase.rowNames.Length);
		foreach (string id in vehicleDatabase.rowNames) {
			Google2u.VehiclesRow row = vehicleDatabase.GetRow (id);
			// A negative _SeasonUnlock always keeps the car; otherwise season info must be loaded
			// and its season number must have reached the unlock value.
			if (row._SeasonUnlock < 0 || (FirebaseHandler.ThisSeasonInfo != null && FirebaseHandler.ThisSeasonInfo.seasonNumber >= row._SeasonUnlock)) {
				orderedList.Add(new KeyValuePair<int, string>(row._Order,id) );
			}
		}
		// Sorts ascending by _Order; List.Sort is not stable, so equal order values may come out
		// in either order.
		orderedList.Sort (SortByOrderID);
		string[] orderedStrings = new string[orderedList.Count];

		for (int i = 0; i < orderedStrings.Length; i++) {
			orderedStrings [i] = orderedList [i].Value;
		}

		return orderedStrings;
	}

	int SortByOrderID (KeyValuePair<int, string> x, KeyValuePair<int, string> y) {
		return x.Key.CompareTo (y.Key);
	}

	protected override Sprite GetSpriteForID(string id) {
		return (Sprite)spriteHashTableProxy._hashTable [id];
	}

	protected override string GetEventID() {
		return "CARSELECTED";
	}
}
