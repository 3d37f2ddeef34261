/*
 * Plays the clips of one sound entry, named by identifier, either as overlapping one-shots or as a
 * looping track that fades. Each one-shot gets a temporary child GameObject with its own
 * AudioSource, which is destroyed after the clip ends. Fades instead use an AudioSource on this
 * object, created by the first FadeIn from the first clip. fadeCoroutine holds the running fade,
 * so each new fade call stops the previous one before it starts.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class AudioFile : MonoBehaviour {

	public AudioClip[] clips;
	public string identifier;

	/// <summary>
	/// Runs as a coroutine so the wait before cleanup doesn't block the caller. A null clip logs a
	/// warning and creates nothing.
	/// </summary>
	IEnumerator CreateAndPlay(AudioClip clip, float volume) {
		if (clip == null) {
			Debug.LogWarning("Missing audio clip: " + identifier);
			yield break;
		}

		GameObject obj = new GameObject ("Audio: " + identifier);
		obj.transform.parent = this.transform;
		AudioSource source = obj.AddComponent<AudioSource> ();
		source.clip = clip;
		source.volume = volume;
		source.Play ();

		// The wait is the clip length plus 0.5 s, so a 1.5 s clip is destroyed after 2.0 s.
		yield return new WaitForSeconds (clip.length + 0.5f);
		Destroy (obj);
	}

	public void Play (float volume) {
		Play (0, volume);
	}

	public void Play() {
		Play (1.0f);
	}

	/// <summary>
	/// Indices at or past the end of clips are ignored without a message.
	/// </summary>
	public void Play (int num, float vol) {
		if (num >= clips.Length) {
			return;
		}

		StartCoroutine (CreateAndPlay (clips [num], vol));
	}

	public void Play (int num) {
		Play (num, 1.0f);
	}

	public void PlayRandom (float vol) {
		// The int overload of Random.Range excludes the upper bound, so the index ranges from 0 to
		// clips.Length - 1.
		StartCoroutine (CreateAndPlay (clips[Random.Range(0, clips.Length)], vol));
	}

	public void PlayRandom() {
		PlayRandom (1.0f);
	}

	private IEnumerator fadeCoroutine;

	/// <summary>
	/// Blends linearly from the current volume to targetVol. t advances at twice the unscaled frame
	/// time, so a fade takes about 0.5 s even when Time.timeScale is 0.
	/// </summary>
	private IEnumerator _FadeToVolume(AudioSource source, float targetVol) {
		float t = 0;
		float startVol = source.volume;
		while (t < 1.0f) {
			source.volume = startVol * (1.0f - t) + targetVol * t;
			t += Time.unscaledDeltaTime * 2.0f;
			yield return null;
		}
		source.volume = targetVol;

		fadeCoroutine = null;
	}

	public void FadeIn(float toVolume) {
		AudioSource source = GetComponent<AudioSource> ();
		if (source == null) {
			source = gameObject.AddComponent<AudioSource> ();
			// A new source starts silent and looping, so the fade below ramps it up from 0.
			source.clip = clips[0];
			source.volume = 0;
			source.loop = true;
		}

		source.Play ();

		// Stopping the old fade first keeps two coroutines from writing the volume at once.
		if (fadeCoroutine != null) {
			StopCoroutine (fadeCoroutine);
		}
		fadeCoroutine = _FadeToVolume (source, toVolume);
		StartCoroutine (fadeCoroutine);
	}

	public void FadeOut() {
		AudioSource source = GetComponent<AudioSource> ();
		if (source == null) {
			return;
		}

		if (fadeCoroutine != null) {
			StopCoroutine (fadeCoroutine);
		}
		// Only the volume goes to 0; the source keeps playing, and FadeIn calls Play again.
		fadeCoroutine = _FadeToVolume (source, 0.0f);
		StartCoroutine (fadeCoroutine);
	}

	public void FadeVolume(float newVolume) {
		AudioSource source = GetComponent<AudioSource> ();
		if (source == null) {
			return;
		}
		
		if (fadeCoroutine != null) {
			StopCoroutine (fadeCoroutine);
		}
		fadeCoroutine = _FadeToVolume (source, newVolume);
		StartCoroutine (fadeCoroutine);
	}
}
