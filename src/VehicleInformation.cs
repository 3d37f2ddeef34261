/*
 * Prepares a vehicle's visuals in Start and then keeps its lens flares and ground plane updated.
 * Start swaps the body for a copy without a collider, nested under the original, and moves the
 * license plates and flares onto that copy. It also adds AmplifyMotionObject to every mesh
 * renderer, sets the vehicle's height from a ray cast down, disables projectors and records each
 * flare's starting brightness. Update dims and hides flares by the camera's yaw angle from their
 * heading. LateUpdate snaps the groundAlignedPlane child to the ground.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Google2u;

public class VehicleInformation : MonoBehaviour {

	public MeshRenderer bodyMeshRenderer;
	[HideInInspector]
	public Material brakeMaterial;

	public float engineFrictionOffset = 0.0f;
	public float engineInertiaOffset = 0.0f;
	public float gearRatioOffset = 0.0f;

	public float flareAngle = 90.0f;
	public float flareFadeoutFactor = 0.1f;
	private LensFlare[] flares;
	private float[] flareBrightness;

	[HideInInspector]
	public Transform frontLeftWheelTransform {
		// Each wheel property looks up Axles again on every access and returns the first child of
		// that wheel's transform.
		get {
			return GetComponent<Axles>().frontAxle.leftWheel.transform.GetChild(0);
		}
	}

	[HideInInspector]
	public Transform frontRightWheelTransform {
		get {
			return GetComponent<Axles>().frontAxle.rightWheel.transform.GetChild(0);
		}
	}

	[HideInInspector]
	public Transform backLeftWheelTransform {
		get {
			return GetComponent<Axles>().rearAxle.leftWheel.transform.GetChild(0);
		}
	}

	[HideInInspector]
	public Transform backRightWheelTransform {
		get {
			return GetComponent<Axles>().rearAxle.rightWheel.transform.GetChild(0);
		}
	}

	public Transform overWriteCameraTransform;

	private void Start() {
		// The clone includes the body's children. The original's children are then destroyed, so
		// only the copy nested under the original keeps them.
		GameObject newBody = (GameObject)Object.Instantiate (bodyMeshRenderer.gameObject);
		foreach (Transform child in bodyMeshRenderer.transform) {
			Destroy(child.gameObject);
		}
		newBody.transform.SetParent (bodyMeshRenderer.transform, false);
		newBody.transform.localPosition = Vector3.zero;
		Destroy (newBody.GetComponent<MeshCollider> ());

		// From here on, bodyMeshRenderer refers to the clone, and the original stays in place
		// without rendering.
		bodyMeshRenderer.enabled = false;
		bodyMeshRenderer = newBody.GetComponent<MeshRenderer> ();

		// Children are collected first because reparenting while enumerating the transform would
		// change the collection being walked.
		List<Transform> toMove = new List<Transform> ();
		foreach (Transform child in transform) {
			if (child.gameObject.name.Contains ("vehicleLicensePlate")) {
				toMove.Add (child);
			}
			if (child.GetComponent<LensFlare> () != null) {
				toMove.Add (child);
			}
		}
		foreach (Transform t in toMove) {
			t.SetParent (newBody.transform, true);
		}

		foreach (MeshRenderer meshRend in GetComponentsInChildren<MeshRenderer>()) {
			meshRend.gameObject.AddComponent<AmplifyMotionObject> ();
		}

		// Align to the ground
		RaycastHit hit;
		if (Physics.Raycast (transform.position, Vector3.down, out hit)) {
			Bounds bounds = bodyMeshRenderer.GetComponent<MeshFilter> ().sharedMesh.bounds;
			// offset.y is the height of the vehicle origin above the front-left wheel's child. For
			// example, hit.y 0, offset.y 0.3, radius 0.35 and suspensionTravel 0.2 give y = 0 +
			// 0.3 + 0.35 + 0.04 = 0.69.
			Vector3 offset = transform.position - frontLeftWheelTransform.position;
			Axle frontAxle = GetComponent<Axles> ().frontAxle;
			float radius = frontAxle.leftWheel.radius;

			transform.position = new Vector3 (transform.position.x, hit.point.y + offset.y + radius + frontAxle.suspensionTravel * 0.2f, transform.position.z);
		}

		foreach (Projector projector in GetComponentsInChildren<Projector>()) {
			projector.gameObject.SetActive (false);
		}

		flares = GetComponentsInChildren<LensFlare> ();
		// Original brightness is kept per flare so that Update scales from it and doesn't
		// compound.
		flareBrightness = new float[flares.Length];
		for (int i = 0; i < flares.Length; i++) {
			flareBrightness [i] = flares [i].brightness;
		}

		groundAlignedPlane = transform.Find ("groundAlignedPlane");
	}


	int lastFrameAlignFrameCount = 0;
	int alignCount = 0;
	Transform groundAlignedPlane;
	private void Align(Transform bottomT) {
		RaycastHit hit;
		// The ray starts one unit above the plane, reaches 10 units and tests only layer 0. On a
		// hit, the plane sits 0.005 above the ground; otherwise it is hidden.
		if (Physics.Raycast(bottomT.position + Vector3.up, Vector3.down, out hit, 10.0f, 1)){
			bottomT.position = hit.point + Vector3.up * 0.005f;
			if (!bottomT.gameObject.activeSelf) {
				bottomT.gameObject.SetActive (true);
			}
		} else if (bottomT.gameObject.activeSelf) {
			bottomT.gameObject.SetActive (false);
		}
	}

	private IEnumerator AlignGround() {
		Transform bottomT = transform.Find ("groundAlignedPlane");
		if (bottomT == null) {
			yield break;
		}
		{
			int i = 0;
			while (i < 120) {
				Align (bottomT);
				yield return new WaitForFixedUpdate ();
				yield return new WaitForEndOfFrame ();
				i++;
			}
		}
		while (true) {
			Align (bottomT);
			yield return new WaitForFixedUpdate ();
			yield return new WaitForFixedUpdate ();
			yield return new WaitForFixedUpdate ();
			yield return new WaitForFixedUpdate ();
			yield return new WaitForEndOfFrame ();
		}
	}

	private void Update() {
		// Without an override, the first entry of Camera.allCameras is used.
		Transform cameraTransform = (overWriteCameraTransform != null ? overWriteCameraTransform : Camera.allCameras [0].transform);
		for (int i = 0; i < flares.Length; i++) {
			LensFlare flare = flares [i];
			// dif is the yaw difference between the direction to the camera and the flare's own
			// yaw, folded into 0–180 degrees.
			float dif = (Quaternion.LookRotation(cameraTransform.position - flare.transform.position).eulerAngles - flare.transform.eulerAngles).y;
			while (dif > 360.0f)
				dif -= 360.0f;
			while (dif < 0.0f)
				dif += 360.0f;

			if (dif > 180.0f) {
				dif = 360.0f - dif;
			}

			// With flareAngle 90 and flareFadeoutFactor 0.1 the half-angle is 45. Brightness is
			// full up to dif 40.5, halved at 42.75 ((42.75 - 40.5) / 4.5 = 0.5) and zero at 45.
			float mult = 1.0f - Mathf.Clamp((dif - (flareAngle / 2.0f) * (1.0f - flareFadeoutFactor)) / ((flareAngle / 2.0f) * flareFadeoutFactor), 0.0f, 1.0f);

			flare.brightness = flareBrightness[i] * mult;
			if (overWriteCameraTransform != null) {
				flare.fadeSpeed = 100.0f;
			}
			flare.gameObject.SetActive (dif < flareAngle/2.0f);
		}
	}

	private void LateUpdate() {
		// The first 120 calls align every frame. After that, the frame counter spaces them out, so
		// an alignment at frame 200 is followed by one at frame 206.
		if (alignCount < 120) {
			Align (groundAlignedPlane);
			alignCount++;
		} else if(Time.frameCount > lastFrameAlignFrameCount + 5) {
			lastFrameAlignFrameCount = Time.frameCount;
			Align (groundAlignedPlane);
		}
	}
}
