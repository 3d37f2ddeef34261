using UnityEngine;

/// <summary>
/// A group is only clickable and only blocks raycasts while its alpha is at or above the threshold,
/// so faded panels let input through.
/// </summary>
public class CanvasAutoDisable : MonoBehaviour {
	private CanvasGroup canvasGroup;
	public float minAlphaDisable = 0.9f;

	// Use this for initialization
	void Start () {
		canvasGroup = GetComponent<CanvasGroup>();
	}
	
	// Update is called once per frame
	void Update () {
		if (canvasGroup.alpha < minAlphaDisable) {
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		} else {
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;
		}
	}
}
