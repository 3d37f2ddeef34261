/*
 * Fills an endless button strip with one button per car upgrade row, showing the sprite from
 * carUpgradeButtonSprite and the row name in upper case, and names UPGRADESELECTED as its event.
 */
using UnityEngine;

public class CarUpgradesSlider : EndlessButtonSlider {
	private PlayMakerHashTableProxy spriteHashTableProxy;
	
	public void Awake() {
		foreach (PlayMakerHashTableProxy hashtable in GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>()) {
			if (hashtable.referenceName == "carUpgradeButtonSprite") {
				spriteHashTableProxy = hashtable;
				break;
			}
		}
	}
	// Use this for initialization
	public void Start () {
		layoutGroup.spacing = GetSpacing ();
		_objectSize = GetPureObjectWidth () + layoutGroup.spacing;
		
		float currentLength = 0;
		Canvas.ForceUpdateCanvases ();
		
		// Repeats the upgrade list until the content is wider than the slider, giving the endless
		// wrap enough items; an empty list adds none.
		while (currentLength-layoutGroup.spacing < sliderRectTransform.rect.width && GetDatabaseStrings().Length > 0) {
			// GetDatabaseStrings searches for the Data object again on every call, both in the
			// loop test and here.
			foreach (string id in GetDatabaseStrings()) {
				GameObject newObject = Object.Instantiate (prefabGameObject);
				
				newObject.name = id;
				newObject.SetActive (true);
				newObject.transform.SetParent (slideContainerRectTransform,false);
				newObject.GetComponent<EndlessButtonElement> ().image.sprite = GetSpriteForID (id);
				newObject.GetComponent<EndlessButtonElement> ().text.text = GetStringForID (id);
				
				currentLength += _objectSize;
			}
		}
	}
	
	protected override float GetSpacing() {
		// Canvas width minus 572 and five widths, split into five gaps, as in the car slider.
		return ((GetComponentInParent<Canvas> ().transform as RectTransform).sizeDelta.x-572-5f*GetPureObjectWidth())/5f;
	}
	
	protected override string[] GetDatabaseStrings() {
		return GameObject.Find("Data").GetComponent<Google2u.CarUpgrades>().rowNames;
	}
	
	protected override Sprite GetSpriteForID(string id) {
		return (Sprite)spriteHashTableProxy._hashTable [id];
	}

	protected override string GetStringForID(string id) {
		// Labels show the id in upper case, e.g. Engine becomes ENGINE.
		return id.ToUpper ();
	}
	
	protected override string GetEventID() {
		return "UPGRADESELECTED";
	}
}
