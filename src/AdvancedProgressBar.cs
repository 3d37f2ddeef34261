using UnityEngine;
using UnityEngine.UI;

public class AdvancedProgressBar : MonoBehaviour {

	public RectTransform baseProgressRectTransform;
	public RectTransform extraProgressRectTransform;
	public GameObject upgradeStatGameObject;
	public Text upgradeValueText;

	public void SetValues(float baseProgress, float extraProgress, float max) {
		SetValues(baseProgress, extraProgress, max, false, 0f);
	}

	public void SetValues(float baseProgress, float extraProgress, float max, bool animate, float time) {
		baseProgress = Mathf.Clamp(baseProgress, 0f, max);
		extraProgress = Mathf.Min(baseProgress + extraProgress, max) - baseProgress;

		Vector2 normBaseMax = Vector2.zero;
		Vector2 normExtraMin = Vector2.zero;
		Vector2 normExtraMax = Vector2.zero;

		normBaseMax = new Vector2(baseProgress/max, 1f);

		if(extraProgress > 0f) { // active Upgrade
			normExtraMax = new Vector2(baseProgress/max, 1f);
			normExtraMin = new Vector2(baseProgress/max, 0f);
			normExtraMax = new Vector2((baseProgress + extraProgress)/max, 1f);
			if(baseProgress > 0f) {
				extraProgressRectTransform.offsetMin = new Vector2(-5f, 0f);
			} else {
				extraProgressRectTransform.offsetMin = new Vector2(0f, 0f);
			}
			extraProgressRectTransform.gameObject.SetActive(true);
			if(upgradeStatGameObject){
				upgradeStatGameObject.gameObject.SetActive(true);
			}
			if(upgradeValueText){
				upgradeValueText.text = extraProgress.ToString();
			}
		} else {
			extraProgressRectTransform.gameObject.SetActive(false);
			if(upgradeStatGameObject){
				upgradeStatGameObject.gameObject.SetActive(false);
			}
		}

		if(animate) {
			UIAnimation.AddAnchor(baseProgressRectTransform, time, Vector2.zero, normBaseMax, EaseType.AppleEasing);
			if(extraProgress > 0f) {
				UIAnimation.AddAnchor(extraProgressRectTransform, time, normExtraMin, normExtraMax, EaseType.AppleEasing);
			}
		} else {
			extraProgressRectTransform.anchorMin = normExtraMin;
			extraProgressRectTransform.anchorMax = normExtraMax;
			baseProgressRectTransform.anchorMax = normBaseMax;
		}
	}
}
