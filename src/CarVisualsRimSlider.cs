/*
 * Shows rim choices as an endless image strip whose ids are the carRimSprites table's prefill
 * keys, in that list's order, with sprites from the same table.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarVisualsRimSlider : EndlessImageSlider {

	private PlayMakerHashTableProxy spriteHashTableProxy;

	public void Awake() {
		foreach (PlayMakerHashTableProxy hashtable in GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>()) {
			if (hashtable.referenceName == "carRimSprites") {
				spriteHashTableProxy = hashtable;
				break;
			}
		}
	}

	protected override string[] GetDatabaseStrings() {
		return spriteHashTableProxy.preFillKeyList.ToArray();
	}
	
	protected override Sprite GetSpriteForID(string id) {
		return (Sprite)spriteHashTableProxy._hashTable [id];
	}
	
	protected override string GetEventID() {
		return "RIMSELECTED";
	}

	/// <summary>
	/// LateUpdate reads positions after all of this frame's Update calls; alpha falls linearly,
	/// e.g. half width 400 and offset 200 give 0.45, not squared as in the color slider.
	/// </summary>
	public void LateUpdate() {
		foreach (Transform child in slideContainerRectTransform) {
			Image pic = child.GetComponent<Image>();

			float delta = 1f-1.1f*(Mathf.Abs(pic.rectTransform.anchoredPosition.x+slideContainerRectTransform.anchoredPosition.x-(slideContainerRectTransform.sizeDelta.x/2))/(sliderRectTransform.rect.width/2));

			pic.color = new Color (1, 1, 1, delta);
		}
	}
}
