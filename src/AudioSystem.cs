/*
 * Static front end that finds AudioFile entries by identifier and checks the saved sound and music
 * settings before playing. Awake keeps the first instance across scene loads and destroys later
 * duplicates. It then indexes the AudioFile on each child of soundEffects and musicTracks by its
 * identifier. The static Play and PlayRandom overloads forward to a sound effect when sounds are
 * enabled. SwitchToTrack fades out the current music track and fades in the next one, and
 * AdjustTrackVolume fades the current track to a new volume.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSystem : MonoBehaviour {

	public GameObject soundEffects;
	public GameObject musicTracks;

	private static AudioSystem singleton;
	public static bool soundsEnabled = true;
	public static bool musicEnabled = true;

	private Dictionary<string, AudioFile> soundFiles;
	private Dictionary<string, AudioFile> musicFiles;

	private AudioFile currentMusicTrack;

	private void Awake() {
		// A second instance, for example from a scene that also contains this object, destroys its
		// own GameObject and leaves the existing singleton in place.
		if (singleton != null) {
			if (singleton != this) {
				Destroy(gameObject);
			}
			return;
		}

		DontDestroyOnLoad (gameObject);
		singleton = this;

		soundFiles = new Dictionary<string, AudioFile> ();
		// Each child needs an AudioFile, and identifiers must be unique within each group, because
		// Dictionary.Add throws on a duplicate key.
		for (int i = 0; i < soundEffects.transform.childCount; i++) {
			AudioFile file = soundEffects.transform.GetChild (i).GetComponent<AudioFile> ();
			soundFiles.Add (file.identifier, file);
		}
		
		musicFiles = new Dictionary<string, AudioFile> ();
		for (int i = 0; i < musicTracks.transform.childCount; i++) {
			AudioFile file = musicTracks.transform.GetChild (i).GetComponent<AudioFile> ();
			musicFiles.Add (file.identifier, file);
		}

		ES2Settings settings = new ES2Settings();
		settings.encrypt = true;
		settings.encryptionPassword = "ENCRYPTION_PASSWORD"; // Password that ES2 will use to encrypt your data
		
		// Both flags come from the same encrypted save file, and a missing tag counts as enabled.
		musicEnabled = (ES2.Exists("defaultFile.txt?tag=settingsMusic", settings) ? ES2.Load<bool>("defaultFile.txt?tag=settingsMusic", settings) : true);
		soundsEnabled = (ES2.Exists("defaultFile.txt?tag=settingsSound", settings) ? ES2.Load<bool>("defaultFile.txt?tag=settingsSound", settings) : true);
	}

	public static void Play(string identifier, float volume) {
		if (!soundsEnabled) {
			return;
		}
		// An unknown identifier throws KeyNotFoundException from the dictionary indexer. These
		// static calls also need Awake to have set singleton already.
		singleton.soundFiles [identifier].Play (volume);
	}

	public static void Play(string identifier) {
		if (!soundsEnabled) {
			return;
		}
		singleton.soundFiles [identifier].Play ();
	}

	public static void Play(string identifier, int num, float volume) {
		if (!soundsEnabled) {
			return;
		}
		singleton.soundFiles [identifier].Play (num, volume);
	}

	public static void Play(string identifier, int num) {
		if (!soundsEnabled) {
			return;
		}
		singleton.soundFiles [identifier].Play (num);
	}

	public static void PlayRandom(string identifier, float volume) {
		if (!soundsEnabled) {
			return;
		}
		singleton.soundFiles [identifier].PlayRandom (volume);
	}
	
	public static void PlayRandom(string identifier) {
		if (!soundsEnabled) {
			return;
		}
		singleton.soundFiles [identifier].PlayRandom ();
	}

	public static void SwitchToTrack(string identifier, float volume) {
		if (singleton == null) {
			return;
		}

		// With music disabled, the current track is left as it is.
		if (!musicEnabled) {
			return;
		}

		if (singleton.currentMusicTrack != null) {
			singleton.currentMusicTrack.FadeOut ();
			singleton.currentMusicTrack = null;
		}
		// A null or empty identifier only fades out the current track, so no track is left
		// playing.
		if (identifier != null && identifier != string.Empty) {
			singleton.currentMusicTrack = singleton.musicFiles [identifier];
			// When sounds are off, the track still starts but fades to volume 0. AdjustTrackVolume
			// applies the same rule.
			singleton.currentMusicTrack.FadeIn (soundsEnabled ? volume : 0.0f);
		}
	}

	public static void SwitchToTrack(string identifier) {
		SwitchToTrack (identifier, 1.0f);
	}

	public static void AdjustTrackVolume(float volume) {
		if (singleton == null) {
			return;
		}

		if (singleton.currentMusicTrack != null) {
			singleton.currentMusicTrack.FadeVolume (soundsEnabled ? volume : 0.0f);
		}
	}
}
