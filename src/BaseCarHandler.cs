/*
 * Card effects for a racing car, shared by subclasses. Passive wildcards set stat fields from a
 * stats row. Weapon and nitrous coroutines apply their effect over time, write a 1-to-0 remaining
 * fraction per card slot into remainingCardProgress, and finish by calling the virtual HideCard. A
 * weapon changes the target's velocity, using the target's deflectChance and setting its beingShot
 * fields. Nitrous sets nitroActive and reads _offsetingFriction, which FrictionOffset writes while
 * it runs. Stats rows come from components on the scene object named "Data".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;

public class BaseCarHandler : MonoBehaviour {

	/// <summary>
	/// Grip factor increments: each has a default of 0.02.
	/// </summary>
	protected CardObject activeCard;
	public GameObject impactParticlePrefab, bulletTrailParticlePrefab, windowSmokeParticlePrefab;
	public GameObject cardDisplayPrefab;
	public GameObject skidMarkObject;

	protected float acceleration;

	[HideInInspector] public float _weightReductionFactor = 0.02f;
	[HideInInspector] public float _burnoutFactor = 0.02f;
	[HideInInspector] public float _launchControlFactor = 0.02f;
	/// <summary>
	/// Multiplier on the nitrous power boost. It stays 1 unless the "bottleDoubler" passive card
	/// sets it.
	/// </summary>
	[HideInInspector] public float _boostFactor = 1f;
	/// <summary>
	/// Multiplier on weapon damage. It stays 1 unless the "marksman" passive card sets it.
	/// </summary>
	[HideInInspector] public float _weaponFactor = 1f;

	[HideInInspector] public float deflectChance;
	[HideInInspector] public float rewardMultiplier;
	public float playerHeadstartTime;

	[HideInInspector] public bool nitroActive;
	/// <summary>
	/// Set on the target car by another car's WeaponSimulation, together with the time the shooting
	/// started.
	/// </summary>
	[HideInInspector] public bool beingShot;
	[HideInInspector] public float shootingStartTime;

	[HideInInspector] public float evasionChance;

	/// <summary>
	/// Remaining fraction of each card slot's effect, from 1 down to 0. It is indexed by slot, so
	/// it needs an element for every slot a coroutine is given.
	/// </summary>
	protected float[] remainingCardProgress;

	protected int vehicleTier;

	/// <summary>
	/// Name of the sound for the last passive card handled. HandlePassiveCard sets it and does not
	/// play it.
	/// </summary>
	protected string _wildcardSoundReference = string.Empty;

	protected void HandlePassiveCard(string identifier, int level, int maxLevel, bool isPlayer) {

		// write in case statement any changes based on the wild card identifier
		Google2u.WildcardCardStatsRow statsRow = GameObject.Find ("Data").GetComponent<Google2u.WildcardCardStats>().GetRow(identifier);
		// Each stat is base + perLevel * level. For example, base 0.1, perLevel 0.05 and level 3
		// give 0.25. An identifier not listed here changes nothing, and "fuelSaver" only sets its
		// sound.
		switch (identifier) {
		case "rewardMultiplier":
			rewardMultiplier = statsRow._BaseValue + statsRow._ChangePerLevelValue * level;
			_wildcardSoundReference = "wildcardRewardMultiplier";
			break;
		case "fuelSaver":
			_wildcardSoundReference = "wildcardFuelSaver";
			break;
		case "burnout":
			acceleration = statsRow._BaseValue + statsRow._ChangePerLevelValue * level;
			skidMarkObject.SetActive (true);
			_wildcardSoundReference = "wildcardBurnout";
			break;
		case "armor":
			deflectChance = statsRow._BaseValue + statsRow._ChangePerLevelValue * level;
			_wildcardSoundReference = "wildcardArmor";
			break;
		case "headStart":
			playerHeadstartTime = statsRow._BaseValue + statsRow._ChangePerLevelValue * level;
			_wildcardSoundReference = "wildcardHeadstart";
			break;
		case "marksman":
			_weaponFactor = statsRow._BaseValue + statsRow._ChangePerLevelValue * level;
			_wildcardSoundReference = "wildcardMarksman";
			break;
		case "bottleDoubler":
			_boostFactor = statsRow._BaseValue + statsRow._ChangePerLevelValue * level;
			_wildcardSoundReference = "wildcardBottleDoubler";
			break;
		}
	}

	/// <summary>
	/// Counts down the slot's fraction using scaled frame time. It then keeps counting with
	/// unscaled time until 1.5 s have passed in total, and hides the card. For example, a length of
	/// 1 s gives 0.5 s more of waiting, while a length of 1.5 s or more hides the card at once.
	/// </summary>
	IEnumerator UpdateRemainingPercentage(int slot, float length) {

		float elapsedTime = 0f;
		while (elapsedTime < length) {
			remainingCardProgress [slot] = 1f - (elapsedTime / length);
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		remainingCardProgress [slot] = 0f;

		while (elapsedTime < 1.5f) {
			elapsedTime += Time.unscaledDeltaTime;
			yield return null;
		}

		HideCard ();
	}
		
	static protected float tier1WeaponScaleFactor = 1f;
	static protected float tier5WeaponScaleFactor = 0.5f;

	/// <summary>
	/// Marks the target as being shot, waits 0.5 s, works out the damage per shot, and then fires
	/// the row's number of shots at the target one delay apart. Each shot pushes the target back
	/// along x.
	/// </summary>
	protected IEnumerator WeaponSimulation(CardObject displayedCard, UnityCarController thisVehicleControl, 
		UnityCarController otherControl, int direction, CardObject card, int slot, BaseCarHandler otherCarHandler) {

		PlayMakerFSM.BroadcastEvent("PLAYERUSEDWEAPON");
		AudioSystem.Play ("shootTap");
		AudioSystem.Play ("cameraWhoosh");
		otherCarHandler.beingShot = true;
		otherCarHandler.shootingStartTime = Time.time;

		yield return new WaitForSeconds (.5f);

		float elapsedTime = 0f;

		int level = card.level;
		int maxLevel = card.cardRow._MaxLevel;

		float lastShotTime = -10f;

		float startTime = Time.time;

		Google2u.WeaponCardStatsRow weaponStatsRow = GameObject.Find ("Data").GetComponent<Google2u.WeaponCardStats> ().GetRow (card.identifier);

		float weaponSpeed = weaponStatsRow._DelayBetweenShots;
		float weaponDamage = weaponStatsRow._BaseEfficiency + level * weaponStatsRow._LevelEfficiency;

		// Blends damage by the shooter's x position. At x = 0 the factor is
		// _StartEfficiencyFactor, and at x = 403 it is 1.
		weaponDamage *= (thisVehicleControl.transform.position.x / 403f) + weaponStatsRow._StartEfficiencyFactor * (1f - thisVehicleControl.transform.position.x / 403f);
		weaponDamage *= _ScaleOnTier (weaponStatsRow._Tier1Factor, weaponStatsRow._Tier5Factor);

		weaponDamage *= _weaponFactor;

		// While the saved "ftue_state" is below 2, damage is five times higher. A missing key
		// reads as 999, so the boost does not apply.
		if (FTUEHandler.Load<int> ("ftue_state", 999) < 2) {
			weaponDamage *= 5f;
		}

		StartCoroutine (UpdateRemainingPercentage(slot, weaponStatsRow._NumberOfShots * weaponStatsRow._DelayBetweenShots));

		// Shots span the delay times (shots - 1), plus 0.1 s. The progress bar above runs for
		// shots times delay.
		float length = weaponStatsRow._DelayBetweenShots * (weaponStatsRow._NumberOfShots - 1) + 0.1f;

		AudioSystem.Play (weaponStatsRow._Sound);

		Vector3 raycastStartPoint = thisVehicleControl.transform.position + new Vector3 (1f, 0, 5 * direction);
		RaycastHit hit;
		Physics.Raycast (raycastStartPoint, thisVehicleControl.transform.position - raycastStartPoint, out hit);

		bool otherCarAlreadyUsingNitrous = otherCarHandler.nitroActive;

		ParticleSystem[] particles = displayedCard.gameObject.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++) {
			particles [i].gameObject.SetActive (false);
		}

		for (int i = 0; i < weaponStatsRow._NumberOfShots; i++) {
			Vector3 hitPosition = Vector3.zero;
			Vector3 hitNormal = Vector3.zero;
			// Casts from a random point near the target, tilted up to ±20° on x and 0–10° on y,
			// toward the target's centre. It repeats until a hit point other than the world origin
			// is found.
			do {
				raycastStartPoint = otherControl.transform.position - Quaternion.Euler (Random.Range (-20, 20), Random.Range (0, 10), 0) * new Vector3 (0f, 0f, 5 * direction);
				if (Physics.Raycast (raycastStartPoint, otherControl.transform.position - raycastStartPoint, out hit)) {
					hitNormal = hit.normal;
					hitPosition = hit.point;
				}
			} while (hitPosition.magnitude <= 0f);

			GameObject sparks = Instantiate (impactParticlePrefab);
			sparks.transform.position = hitPosition;
			sparks.transform.rotation = Quaternion.FromToRotation(Vector3.forward, hitNormal);
			// The sparks are parented to the target with world position kept, so they follow the
			// car.
			sparks.transform.SetParent (otherControl.transform, true);

			// The x velocity drop is damage * 5 * (1 - deflectChance). For example, damage 2 and
			// deflectChance 0.25 take 7.5 off per shot.
			otherControl.GetComponent<Rigidbody> ().velocity -= new Vector3 (weaponDamage * 5f * (1f - otherCarHandler.deflectChance), 0f, 0f);

			yield return new WaitForSeconds (weaponSpeed);
		}

		otherCarHandler.evasionChance = 0f;

		yield break;
	}

	protected IEnumerator ActivateNitrous(CardObject displayedCard, UnityCarController vehicleControl, CardObject card, int slot, bool isPlayer) {
		float length = 0f;
		float elapsedTime = 0f;
		int level = card.level;
		int maxLevel = card.cardRow._MaxLevel;

		Google2u.BoosterCardStatsRow statsRow = GameObject.Find("Data").GetComponent<Google2u.BoosterCardStats> ().GetRow (card.identifier);

		float startTime = Time.time;

		Transform nitrousLeft = vehicleControl.transform.Find ("NitrousFlareLeft");
		Transform nitrousRight = vehicleControl.transform.Find ("NitrousFlareRight");

		if (nitrousLeft != null) {
			nitrousLeft.gameObject.SetActive (true);
		}

		if (nitrousRight != null) {
			nitrousRight.gameObject.SetActive (true);
		}

		// For the player only, the duration is multiplied by the saved "superNitrousTimeFactor".
		// The factor is then reset to 1, so it applies to one activation only.
		if (isPlayer) {
			length = statsRow._DurationBaseValue + level * statsRow._DurationChangePerLevelValue;
			length *= FTUEHandler.Load<float>("superNitrousTimeFactor", 1f);
			FTUEHandler.Save<float>("superNitrousTimeFactor", 1f);
		} else {
			length = statsRow._DurationBaseValue + level * statsRow._DurationChangePerLevelValue;
		}
		vehicleControl.Drivetrain.powerMultiplier = (statsRow._EfficiencyBaseValue + level * statsRow._EfficiencyChangePerLevelValue) * _boostFactor;
		nitroActive = true;

		// While a FrictionOffset is running, its offset is also added to both axles' grip here,
		// and the wheel parameters are applied again.
		if (_offsetingFriction > 0f) {
			Axles axles = vehicleControl.GetComponent<Axles> ();
			axles.frontAxle.forwardGripFactor += _offsetingFriction;
			axles.rearAxle.forwardGripFactor += _offsetingFriction;
			vehicleControl.GetComponent<CarDynamics> ().SetWheelsParams ();
		}

		AudioSystem.Play ("cardActivate");

		ParticleSystem[] particles = displayedCard.gameObject.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++) {
			particles [i].gameObject.SetActive (false);
		}

		// NitrousUpdate receives the fraction of time elapsed, from 0 to 1, and the total length
		// on each frame.
		while (elapsedTime < length) {
			remainingCardProgress [slot] = 1f - (elapsedTime / length);
			elapsedTime += Time.deltaTime;
			NitrousUpdate (elapsedTime / length, length);
			yield return null;
		}

		remainingCardProgress [slot] = 0f;
		vehicleControl.Drivetrain.powerMultiplier = 1f;
		nitroActive = false;

		if (nitrousLeft != null) {
			nitrousLeft.gameObject.SetActive (false);
		}

		if (nitrousRight != null) {
			nitrousRight.gameObject.SetActive (false);
		}

		// The wait is measured from activation with Time.time. If the nitrous lasted 1.5 s or
		// more, the card hides immediately.
		while (Time.time < startTime + 1.5f) {
			yield return null;
		}

		HideCard ();
	}

	protected virtual void NitrousUpdate(float percentage, float length) {
	}

	protected void HandleSparkAnimation(CardObject displayedCard, float length) {
		ParticleSystem[] particles = displayedCard.gameObject.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particles.Length; i++) {

			// particle starts at the bottom left corner, or at the top right corner
			RectTransform parent = (RectTransform)particles [i].transform.parent;
			// Even-indexed particles start at the bottom-left corner (0,0) and odd-indexed ones at
			// the top-right (1,1). Each is sent to the opposite corner.
			parent.pivot = parent.anchorMin = parent.anchorMax = new Vector2((float)(i % 2), (float)(i % 2));

			// animate to top right corner, or to bottom left corner, over the given length
			UIAnimation.AddAnchor (parent, length, new Vector2 ((float)(1 - i % 2), (float)(1 - i % 2)), new Vector2 ((float)(1 - i % 2), (float)(1 - i % 2)));
		}
	}

	protected virtual void HideCard() {}

	/// <summary>
	/// Adds maxPower * powerVal * deltaTime to the x velocity every frame for the given length, so
	/// the total gain is about maxPower * powerVal * length. For example, 100 * 0.01 * 2 gives 2.
	/// </summary>
	protected IEnumerator ShiftBoost(UnityCarController controller, float powerVal, float length) {
		float t = 0f;
		Rigidbody rbody = controller.GetComponent<Rigidbody>();
		while (t < length) {
			rbody.velocity += new Vector3 (controller.Drivetrain.maxPower * powerVal * Time.deltaTime, 0f, 0f);
			t += Time.deltaTime;
			yield return null;
		}

		yield break;
	}

	/// <summary>
	/// Non-zero only while FrictionOffset is waiting. ActivateNitrous reads it.
	/// </summary>
	private float _offsetingFriction = 0f;

	/// <summary>
	/// Both axles are restored to their own old grip values afterwards.
	/// </summary>
	protected IEnumerator FrictionOffset (UnityCarController controller, float frictionOffset, float length) {
		_offsetingFriction = frictionOffset;
		Axles axles = controller.GetComponent<Axles> ();
		// The grip factors are captured before the offset is added, so the restore returns exactly
		// these values.
		float oldFactor = axles.frontAxle.forwardGripFactor;
		float oldRearFactor = axles.rearAxle.forwardGripFactor;
		axles.frontAxle.forwardGripFactor += frictionOffset;
		axles.rearAxle.forwardGripFactor += frictionOffset;
		controller.GetComponent<CarDynamics> ().SetWheelsParams ();
		yield return new WaitForSeconds (length);
		axles.frontAxle.forwardGripFactor = oldFactor;
		axles.rearAxle.forwardGripFactor = oldRearFactor;
		controller.GetComponent<CarDynamics> ().SetWheelsParams ();
		_offsetingFriction = 0f;
	}

	/// <summary>
	/// Blends linearly by vehicle tier: tier 1 gives t1, tier 5 gives t5, and tier 3 gives 0.5 * t1
	/// + 0.5 * t5.
	/// </summary>
	protected float _ScaleOnTier(float t1, float t5) {
		return (t1 * ((5 - vehicleTier) / 4f)) + (t5 * ((vehicleTier - 1) / 4f));
	}

	/// <summary>
	/// Blends quadratically by gear: gear 0 gives t0, gear 5 gives t6, and gear 3 gives the weight
	/// 0.36 toward t6.
	/// </summary>
	protected float _ScaleOnGear(float t0, float t6, int gear) {
		float i = gear / 5f;
		i *= i;
		return (t0 * (1f - i)) + (t6 * (i));
	}
}
