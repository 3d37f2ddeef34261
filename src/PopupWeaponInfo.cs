/*
 * Weapon detail popup. The title is the name from the weapon's row, the image comes from the Data
 * object's weaponCardImages hash table, and the damage, precision and fire-rate numbers come from
 * WeaponStoreHandler.CalculateValues.
 */
using UnityEngine;
using UnityEngine.UI;
using Google2u;

public class PopupWeaponInfo : Popup
{
	public Image weaponImage;
	public Text damageText;
	public Text precisionText;
	public Text fireRateText;

	public void Display(string weaponID, GameObject eventFSMObject)
	{
		GameObject dataObject = GameObject.Find("Data");
		WeaponsRow row = dataObject.GetComponent<Weapons>().GetRow(weaponID);

		// The content key is the weapon ID plus "Info".
		Display(null, null, null, null, weaponID + "Info", "weaponInfoButton", eventFSMObject);
		titleText.text = row._Name;

		foreach (PlayMakerHashTableProxy p in dataObject.GetComponents<PlayMakerHashTableProxy>()) {
			if (p.referenceName == "weaponCardImages") {
				// Only the first proxy with that reference name is read.
				weaponImage.sprite = (Sprite)p._hashTable[weaponID];
				break;
			}
		}

		int damage;
		int precision;
		int fireRate;
		WeaponStoreHandler.CalculateValues(weaponID, out damage, out precision, out fireRate);
		damageText.text = damage.ToString();
		precisionText.text = precision.ToString();
		fireRateText.text = fireRate.ToString();
	}
}
