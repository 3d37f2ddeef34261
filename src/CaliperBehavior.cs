using UnityEngine;

/// <summary>
/// Copies the grandparent's rotation with the x angle negated, after the other Update calls each
/// frame.
/// </summary>
public class CaliperBehavior : MonoBehaviour {

	// LateUpdate is called once per frame
	void LateUpdate () {
		transform.localEulerAngles = new Vector3 (-transform.parent.parent.localEulerAngles.x,
			transform.parent.parent.localEulerAngles.y, transform.parent.parent.localEulerAngles.z);
	}
}
