/*
 * Each frame, sets a wheel blur material's alpha to time scale times the parent Rigidbody's speed,
 * divided by blurFactor. Overwrite takes over temporarily: SpinBlur raises alpha to 1 over 0.1 s
 * and holds it for 0.25 s. It then blends back to the speed-based value over the given duration,
 * with disable keeping Update from writing meanwhile.
 */
using UnityEngine;
using System.Collections;

public class WheelBlur : MonoBehaviour {

	private Material mat;
	private Rigidbody rigidbody;
	private bool disable = false;

	public static float blurFactor = 15.0f;

	public void Overwrite(float time) {
		StartCoroutine (SpinBlur(time));
	}

	private IEnumerator SpinBlur(float duration) {
		disable = true;
		float t = 0;
		while (t < 0.1f) {
			t += Time.deltaTime;
			mat.color = new Color (1.0f, 1.0f, 1.0f, t / 0.1f);
			yield return null;
		}
		t = 0;
		while (t < 0.25f) {
			t += Time.deltaTime;
			mat.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
			yield return null;
		}
		
		t = 0;
		while (t < duration) {
			t += Time.deltaTime;
			mat.color = new Color(1.0f,1.0f,1.0f,1.0f - t/duration + (Time.timeScale * rigidbody.velocity.magnitude / blurFactor) * (t / duration));
			yield return null;
		}

		disable = false;
	}

	// Use this for initialization
	void Start () {
		mat = GetComponent<MeshRenderer> ().material;
		rigidbody = GetComponentInParent<Rigidbody> ();
		disable = false;
	}
	
	// Update is called once per frame
	void Update () {
		if (!disable) {
			// A speed of 7.5 at time scale 1 gives alpha 0.5; values above 1 are not clamped here.
			mat.color = new Color(1.0f,1.0f,1.0f,Time.timeScale * rigidbody.velocity.magnitude / blurFactor);
		}
	}
}
