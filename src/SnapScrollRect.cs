/*
 * A horizontal ScrollRect that snaps its content to multiples of snapDistance once scrolling
 * slows. It records the name of the child at the snapped slot and sends eventID to a PlayMaker
 * state machine. The dragging flag set by the drag handlers gates snapping in LateUpdate.
 * LateUpdate starts a position animation toward the nearest multiple and destroys that animation
 * if scrolling picks up again.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class SnapScrollRect : ScrollRect
{
	public GameObject fsmEventObject;
	public int snapDistance = 100;
	public string eventID = string.Empty;
	public string selectedObject = string.Empty;
	public bool fireInitialEvent = true;

	bool dragging = false;

	public override void OnBeginDrag (PointerEventData eventData)
	{
		base.OnBeginDrag (eventData);
		dragging = true;
	}

	public override void OnEndDrag (PointerEventData eventData)
	{
		base.OnEndDrag (eventData);
		dragging = false;

		RectTransform rt = content;
		if (velocity.magnitude < 50.0f) {
			// The content is already within 1 unit of a snap point, so no animation is needed and
			// the selection is sent at once.
			if (Mathf.Abs (rt.anchoredPosition.x - Mathf.RoundToInt (rt.anchoredPosition.x / snapDistance) * snapDistance) < 1.0f) {
				SetSelectedObject ();
				if (fsmEventObject) {
					fsmEventObject.GetComponent<PlayMakerFSM> ().SendEvent (eventID);
				}
			}
		}
	}

	/// <summary>
	/// Only active children are counted, and the slot is -x / snapDistance, rounded. Example: x =
	/// -230 with snapDistance 100 gives slot 2, the third active child. If no child matches,
	/// selectedObject keeps its old value.
	/// </summary>
	void SetSelectedObject ()
	{
		RectTransform rt = content;
		int num = -1;
		for (int i = 0; i < content.childCount; i++) {
			if (content.GetChild (i).gameObject.activeSelf) {
				num++;
			}

			if (num == Mathf.RoundToInt (-rt.anchoredPosition.x / snapDistance)) {
				selectedObject = content.GetChild (i).gameObject.name;
				return;
			}
		}
	}

	protected override void LateUpdate ()
	{
		base.LateUpdate ();

		// With fireInitialEvent set, this retries every frame until a child name has been found,
		// so the first selection is sent once content exists.
		if (fireInitialEvent && selectedObject == string.Empty) {
			SetSelectedObject ();
			if (fsmEventObject) {
				fsmEventObject.GetComponent<PlayMakerFSM> ().SendEvent (eventID);
			}
		}

		if (content.childCount < 2) {
			return;
		}

		RectTransform rt = content;
		// Below 50 units per second the inertia is cleared. Unless an animation is already
		// running, the content then glides over 0.5 s to the nearest multiple; for example, x =
		// -230 moves to -200.
		if (velocity.magnitude < 50.0f && !dragging) {
			velocity = Vector2.zero;
			if (rt.GetComponent<UIAnimation> () == null) {
				if (Mathf.Abs (rt.anchoredPosition.x - Mathf.RoundToInt (rt.anchoredPosition.x / snapDistance) * snapDistance) > 1.0f) {
					SetSelectedObject ();
					if (fsmEventObject) {
						fsmEventObject.GetComponent<PlayMakerFSM> ().SendEvent (eventID);
					}
					UIAnimation.AddPosition (rt, 0.5f, new Vector2 (Mathf.RoundToInt (rt.anchoredPosition.x / snapDistance) * snapDistance, rt.anchoredPosition.y), EaseType.QuadInOutEasing);
				}
			}
		} else if (rt.GetComponent<UIAnimation> () != null) {
			GameObject.Destroy (rt.GetComponent<UIAnimation> ());
		}
	}
}
