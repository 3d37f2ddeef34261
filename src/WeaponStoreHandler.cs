/*
 * Builds and refreshes the weapon store's horizontal card list from the weapon data rows and saved
 * progress. CalculateValues reads a weapon's base stats from the Weapons component on the scene's
 * "Data" object. For an owned weapon it adds each upgrade tier row up to the saved level. Start
 * sets up the snap scroll rect and instantiates one WeaponCard per weapon row, in row order.
 * UpdateWeaponToWeapon recomputes every card, and ScrollTo slides the layout to a card by name.
 */
using UnityEngine;
using Google2u;
using System.Collections.Generic;
using UnityEngine.UI;

public class WeaponStoreHandler : MonoBehaviour {

	public GameObject weaponCardPrefab;
	public HorizontalLayoutGroup layoutGroup;
	public SnapScrollRect scrollRect;

	private List<WeaponCard> weaponCardList;

	/// <summary>
	/// Needs an object named "Data" in the scene. For an owned weapon at level 2, rows tier1 and
	/// tier2 are added to the base stats.
	/// </summary>
	public static void CalculateValues(string weaponName, out int weaponDamage, out int weaponPrecision, out int weaponFireRate) {
		GameObject dataObject = GameObject.Find ("Data");
		WeaponUpgrades upgrades = dataObject.GetComponent<WeaponUpgrades>();
		Weapons weapons = dataObject.GetComponent<Weapons>();
		
		Google2u.WeaponsRow row = weapons.GetRow(weaponName);
		weaponDamage = row._Damage;
		weaponPrecision = row._Precision;
		weaponFireRate = row._FiringRate;
		
		WeaponCard.State state = WeaponCard.State.ForPurchase;
		// Ownership is only the presence of the Owned tag; its stored value is not read.
		bool isOwned = ES2.Exists ("defaultFile.txt?tag=" + weaponName + "Owned");
		if (isOwned) {
			int level = (ES2.Exists ("defaultFile.txt?tag=" + weaponName + "UpgradeLevel") ? ES2.Load<int> ("defaultFile.txt?tag=" + weaponName + "UpgradeLevel") : 0);
			for (int i = 0; i < level; i++) {
				WeaponUpgradesRow uRow = upgrades.GetRow ("tier" + (i + 1));
				weaponDamage += uRow._Damage;
				weaponPrecision += uRow._Precision;
				weaponFireRate += uRow._FiringRate;
			}
		}
	}
	
	private void Start () {
		// ScrollTo uses the same 570 step per card, and eventID matches the event name ScrollTo
		// sends.
		scrollRect.snapDistance = 570;
		scrollRect.fsmEventObject = gameObject;
		scrollRect.eventID = "WEAPONSELECTED";

		PlayMakerHashTableProxy imageProxy = null;
		// Card sprites are later read by weapon name from the hash table of the proxy named
		// weaponCardImages.
		PlayMakerHashTableProxy[] proxies = GameObject.Find ("Data").GetComponents<PlayMakerHashTableProxy> ();
		foreach (PlayMakerHashTableProxy p in proxies) {
			if (p.referenceName == "weaponCardImages") {
				imageProxy = p;
				break;
			}
		}

		// A missing tier tag counts as tier 1.
		int playerTier = (ES2.Exists ("defaultFile.txt?tag=playerCurrentTier") ? ES2.Load<int>("defaultFile.txt?tag=playerCurrentTier") : 1);

		GameObject dataObject = GameObject.Find ("Data");
		WeaponUpgrades upgrades = dataObject.GetComponent<WeaponUpgrades>();
		Weapons weapons = dataObject.GetComponent<Weapons>();

		// Both paddings are half the screen width in the prefab's world-scale units minus 210. A
		// width of 1920 at scale 1 gives 960 - 210 = 750.
		layoutGroup.padding.left = (int)(Screen.width / (weaponCardPrefab.transform.lossyScale.x * 2.0f)) - 210;
		layoutGroup.padding.right = (int)(Screen.width / (weaponCardPrefab.transform.lossyScale.x * 2.0f)) - 210;

		string selectedWeapon = ES2.Exists ("defaultFile.txt?tag=playerSelectedWeapon") ? ES2.Load<string>("defaultFile.txt?tag=playerSelectedWeapon") : null;
		weaponCardList = new List<WeaponCard> ();
		foreach (string weaponName in weapons.rowNames) {
			Google2u.WeaponsRow row = weapons.GetRow (weaponName);

			GameObject newCard = Instantiate (weaponCardPrefab) as GameObject;
			// Each clone sits beside the prefab and is named after its row key, which later
			// lookups use through card.gameObject.name.
			newCard.transform.SetParent (weaponCardPrefab.transform.parent, false);
			newCard.name = weaponName;
			newCard.SetActive (true);

			WeaponCard.State state = WeaponCard.State.ForPurchase;
			// Tier is checked before ownership, so a weapon above the player's tier is Locked even
			// if owned. An owned weapon is Selected when it matches the saved selection and
			// Selectable otherwise; an unowned one stays ForPurchase.
			if (playerTier < row._Tier) {
				state = WeaponCard.State.Locked;
			} else if (ES2.Exists ("defaultFile.txt?tag=" + weaponName + "Owned")) {
				if (weaponName == selectedWeapon) {
					state = WeaponCard.State.Selected;
				} else {
					state = WeaponCard.State.Selectable;
				}
			}

			int weaponDamage;
			int weaponPrecision;
			int weaponFireRate;
			CalculateValues(weaponName, out weaponDamage, out weaponPrecision, out weaponFireRate);

			// Cards start with no upgrade preview. The shown name is the row's _Name, while the
			// object name stays the row key.
			weaponCardList.Add (newCard.GetComponent<WeaponCard> ().SetValues ((Sprite)imageProxy._hashTable [weaponName], 
			                                                                  weaponDamage, 
			                                                                  weaponPrecision, 
			                                                                  weaponFireRate, 
			                                                                  0, 
			                                                                  0, 
			                                                                  0, 
			                                                                  row._Name, 
			                                                                  state));
		}
	}

	/// <summary>
	/// Ownership is checked before tier here, so an unowned weapon above the player's tier comes
	/// out ForPurchase rather than Locked.
	/// </summary>
	public void UpdateWeaponToWeapon(string weaponName) {
		GameObject dataObject = GameObject.Find ("Data");
		WeaponUpgrades upgrades = dataObject.GetComponent<WeaponUpgrades>();
		Weapons weapons = dataObject.GetComponent<Weapons>();

		string selectedWeapon = ES2.Exists ("defaultFile.txt?tag=playerSelectedWeapon") ? ES2.Load<string>("defaultFile.txt?tag=playerSelectedWeapon") : null;
		int playerTier = (ES2.Exists ("defaultFile.txt?tag=playerCurrentTier") ? ES2.Load<int>("defaultFile.txt?tag=playerCurrentTier") : 1);

		foreach (WeaponCard card in weaponCardList) {
			Google2u.WeaponsRow row = weapons.GetRow (card.gameObject.name);
			int weaponDamage = row._Damage;
			int weaponPrecision = row._Precision;
			int weaponFireRate = row._FiringRate;
			
			WeaponCard.State state = WeaponCard.State.ForPurchase;
			bool isOwned = ES2.Exists ("defaultFile.txt?tag=" + card.gameObject.name + "Owned");
			if (isOwned) {
				// As in Start, a weapon above the player's tier stays locked even when it is owned.
				if (playerTier < row._Tier) {
					state = WeaponCard.State.Locked;
				} else if (card.gameObject.name == selectedWeapon) {
					state = WeaponCard.State.Selected;
				} else {
					state = WeaponCard.State.Selectable;
				}

				int level = (ES2.Exists ("defaultFile.txt?tag=" + card.gameObject.name + "UpgradeLevel") ? ES2.Load<int> ("defaultFile.txt?tag=" + card.gameObject.name + "UpgradeLevel") : 0);
				for (int i = 0; i < level; i++) {
					WeaponUpgradesRow uRow = upgrades.GetRow ("tier" + (i + 1));
					weaponDamage += uRow._Damage;
					weaponPrecision += uRow._Precision;
					weaponFireRate += uRow._FiringRate;
				}

				// Only the named weapon, when owned at levels 1–9, previews the next tier row as
				// upgrade values. At level 3, tier4's gains show on top of stats that include
				// tier1 through tier3; level 0 or 10 and above shows no preview.
				if (level > 0 && level < 10 && card.gameObject.name == weaponName) {
					WeaponUpgradesRow uRow = upgrades.GetRow ("tier" + (level + 1));
					card.UpdateValues (weaponDamage, weaponPrecision, weaponFireRate, uRow._Damage, uRow._Precision, uRow._FiringRate, state);
				} else {
					card.UpdateValues (weaponDamage, weaponPrecision, weaponFireRate, 0, 0, 0, state);
				}
			} else {
				card.UpdateValues (weaponDamage, weaponPrecision, weaponFireRate, 0, 0, 0, state);
			}
		}
	}

	public void ScrollToObject(GameObject obj) {
		ScrollTo (obj.name);
	}

	public void ScrollTo(string name) {
		// i counts the cards before the match, so the third card passes an offset of (-1140, 0).
		// An unknown name does nothing.
		int i = 0;
		foreach (WeaponCard card in weaponCardList) {
			if (name != card.gameObject.name) {
				i++;
				continue;
			}

			scrollRect.selectedObject = name;
			// Sends WEAPONSELECTED to the PlayMakerFSM on this object after recording the selected
			// name on the scroll rect.
			GetComponent<PlayMakerFSM> ().SendEvent ("WEAPONSELECTED");
			UIAnimation.AddPosition ((RectTransform)layoutGroup.transform, 0.5f, new Vector2 (-570 * i, 0.0f), EaseType.QuadInOutEasing);
			break;
		}
	}

	public void ShowWeaponInfo(GameObject card) {
		PopupHandler.singleton.weaponInfoPopup.Display (card.gameObject.name, gameObject);
	}
}
