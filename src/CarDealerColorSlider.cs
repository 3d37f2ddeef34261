/*
 * Shows color choices as an endless image strip, with ids from the Colors table and sprites from
 * colorSprites, and fades each swatch by its distance from the center every frame before the base
 * update runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarDealerColorSlider : EndlessImageSlider {
	private Google2u.Colors colorDatabase;
	private PlayMakerHashTableProxy spriteHashTableProxy;

	public void Awake() {
		colorDatabase = GameObject.Find ("Data").GetComponent<Google2u.Colors> ();
		foreach (PlayMakerHashTableProxy hashtable in GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>()) {
			if (hashtable.referenceName == "colorSprites") {
				spriteHashTableProxy = hashtable;
				break;
			}
		}
	}

	protected override string[] GetDatabaseStrings() {
		return colorDatabase.rowNames;
	}

	protected override Sprite GetSpriteForID(string id) {
		return (Sprite)spriteHashTableProxy._hashTable [id];
	}

	protected override string GetEventID() {
		return "COLORSELECTED";
	}

	public void Update() {
		foreach (Transform child in slideContainerRectTransform) {
			Image pic = child.GetComponent<Image>();

			// Offset from the visible center over half the slider width, e.g. half width 400 and
			// offset 200 give 1 - 0.55 = 0.45, so alpha 0.2025.
			float delta = 1f-1.1f*(Mathf.Abs(pic.rectTransform.anchoredPosition.x+slideContainerRectTransform.anchoredPosition.x-(slideContainerRectTransform.sizeDelta.x/2))/(sliderRectTransform.rect.width/2));

			pic.color = new Color (1, 1, 1, delta*delta);
		}

		base.Update ();
	}
}
