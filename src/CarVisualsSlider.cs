/*
 * Shows car visual categories as an endless button strip, each button with its carVisualIcons
 * sprite and the row's _Title as label, raising VISUALSELECTED.
 */
using UnityEngine;


public class CarVisualsSlider : EndlessButtonSlider {
	protected Google2u.CarVisuals visualsDatabase;
	private PlayMakerHashTableProxy spriteHashTableProxy;

	public void Awake() {
		visualsDatabase = GameObject.Find ("Data").GetComponent<Google2u.CarVisuals> ();
		foreach (PlayMakerHashTableProxy hashtable in GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>()) {
			if (hashtable.referenceName == "carVisualIcons") {
				spriteHashTableProxy = hashtable;
				break;
			}
		}
	}

	protected override float GetSpacing() {
		return ((GetComponentInParent<Canvas> ().transform as RectTransform).sizeDelta.x-572-5f*GetPureObjectWidth())/5f;
	}
	
	protected override string[] GetDatabaseStrings() {
		// Only the first five CarVisuals rows are offered, in table order; the table needs at
		// least five rows or the copy goes past its end.
		string[] returnList = new string[5];
		string[] list = visualsDatabase.rowNames;
		for (int i = 0; i < 5; i++) {
			returnList [i] = list[i];
		}

		return returnList;
	}
	
	protected override Sprite GetSpriteForID(string id) {
		return (Sprite)spriteHashTableProxy._hashTable [id];
	}

	protected override string GetStringForID(string id) {
		return visualsDatabase.GetRow (id)._Title;
	}
	
	protected override string GetEventID() {
		return "VISUALSELECTED";
	}
}
