/*
 * Runs the player's side of a race. Start resets the card stats, fills the card slots, waits until
 * both spawned cars and AIHandler exist, then fixes the start time, from the server in multiplayer
 * or from a countdown otherwise, and shows the countdown. Update launches the car at that time,
 * detects either car passing finishDistance, sends position syncs in relayed races and pauses the
 * first race for tutorial prompts. Launch and upshifts grade engine RPM with ShiftType and start
 * the matching boost and friction coroutines; FinishRace then waits for the opponent before
 * showing results.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class InGameInput : BaseCarHandler {

	public static InGameInput Instance;

	/// <summary>
	/// Each pair gives a value for gear 0 and one for gear 6, and _ScaleOnGear turns a pair into
	/// the threshold for the current gear.
	/// </summary>
	public float shiftLightStartRPMGear0 = 3000f;
	public float shiftLightStartRPMGear6 = 5000f;
	public float goodShiftGear0 = 4000f;
	public float goodShiftGear6 = 5800f;
	public float perfectShiftStartGear0 = 5000f;
	public float perfectShiftStartGear6 = 6300f;
	public float perfectShiftEndGear0 = 5800f;
	public float perfectShiftEndGear6 = 6800f;

	/// <summary>
	/// Launch tuning for each grade: strengths go to ShiftBoost and offsets to FrictionOffset, each
	/// for its matching length in seconds.
	/// </summary>
	public float badStartLowRPMBoostStrengthPowerBased = -0.004f;
	public float badStartLowRPMBoostLength = 1f;
	public float badStartLowRPMFrictionOffset = 0f;
	public float badStartLowRPMPenaltyLength = 1f;
	public float goodStartBoostStrengthPowerBased = 0.004f;
	public float goodStartBoostLength = 1f;
	public float goodStartFrictionOffset = 0.1f;
	public float goodStartFrictionLength = 1f;
	public float perfectStartFrictionOffset = 0.3f;
	public float perfectStartBoostLength = 1.5f;
	public float badStartHighRPMFrictionOffset = -0.4f;
	public float badStartHighRPMPenaltyLength = 1.5f;
	public float badStartHighRPMPowerBasedBoost = -0.002f;
	public float badStartHighRPMBoostPenaltyLength = 1f;

	/// <summary>
	/// Upshift tuning, indexed by ShiftType in HandleUpshift.
	/// </summary>
	public float badShiftLowRPMBoostStrengthPowerBased = -0.003f;
	public float badShiftLowRPMBoostLength = 0.5f;
	public float goodShiftBoostStrengthPowerBased = 0.004f;
	public float goodShiftBoostLength = 0.75f;
	public float perfectShiftBoostStrengthPowerBased = 0.008f;
	public float perfectShiftBoostLength = 1f;
	public float badShiftHighRPMBoostStrengthPowerBased = -0.003f;
	public float badShiftHighRPMBoostLength = 0.5f;

	public float countdownLength = 4f;
	public float opponentFinishTimeout = 10f;
	public float resultsDelay = 1.5f;

	public Text countdownText;
	public CardObject[] cardSlots;
	public FinishStatsHandler finishStats;

	/// <summary>
	/// All race times use the Time.time clock. realRaceStartTime excludes the headstart and is the
	/// zero point for times sent to the server.
	/// </summary>
	[HideInInspector] public float realRaceStartTime;
	[HideInInspector] public float playerRaceEndTime;
	/// <summary>
	/// Stays -1 until an opponent finish time is recorded or estimated.
	/// </summary>
	[HideInInspector] public float opponentRaceEndTime = -1f;
	[HideInInspector] public bool multiplayerRaceOpponentFinished;
	[HideInInspector] public bool perfectStart;
	[HideInInspector] public int perfectReactions;
	/// <summary>
	/// Gap from the car's pivot to its front along z, added in Distance so that finishing is judged
	/// by the car's front.
	/// </summary>
	[HideInInspector] public float carFrontOffset;

	// three times the distance at which AIHandler plays its first card
	const float finishDistance = 398.97f;

	private UnityCarController vehicleControl;
	private UnityCarController opponentControl;
	/// <summary>
	/// MaxValue keeps Update from launching before Start has set the real time.
	/// </summary>
	private float raceStartTime = float.MaxValue;
	private bool started, finished, opponentFinished, throttle;
	private bool multiplayerRace, relayedRace, ftueRace;
	/// <summary>
	/// ftueShown counts tutorial prompts reached, 0 to 3. ftueStep is the prompt now waiting for
	/// input, 0 when none. activeSlot is the slot of the card in play.
	/// </summary>
	private int ftueShown, ftueStep, activeSlot;
	private float nextSyncTime;
	/// <summary>
	/// Card ids per slot. Slots 0 and 1 are playable and set to null once used; slot 2 holds the
	/// passive card.
	/// </summary>
	private string[] cards = new string[3];

	IEnumerator Start() {
		Instance = this;
		multiplayerRace = PlayMakerGlobals.Instance.Variables.FindFsmString("RaceType").Value == "Multiplayer";
		// When the saved AI-type flag is set, a multiplayer race is not relayed and the opponent's
		// finish is detected locally, as in single player.
		relayedRace = multiplayerRace && !FTUEHandler.Load<bool>("activeMultiplayerRaceSettingsAIType", false);
		ftueRace = FTUEHandler.Load<int>("ftue_state", 999) < FTUEHandler.StateFirstRace;
		acceleration = 1f;
		deflectChance = 0f;
		rewardMultiplier = 1f;
		playerHeadstartTime = 0f;
		evasionChance = 0f;
		// One progress value for each playable slot, read through activeSlot in Update.
		remainingCardProgress = new float[] { 1f, 1f };
		vehicleTier = GameObject.Find("Data").GetComponent<Google2u.Vehicles>().GetRow(PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName").Value)._Tier;
		// Runs after the defaults above; SetupCards passes the slot-2 card to HandlePassiveCard.
		SetupCards();

		// Polls once per frame until both spawn points hold a car and AIHandler exists.
		while (vehicleControl == null || opponentControl == null || AIHandler.Instance == null) {
			vehicleControl = SpawnedCar("PlayerSpawn");
			opponentControl = SpawnedCar("OpponentSpawn");
			yield return null;
		}
		MeshCollider meshCollider = vehicleControl.GetComponentInChildren<MeshCollider>();
		if (meshCollider != null && meshCollider.GetComponent<MeshFilter>() != null) {
			// Mesh half-depth plus the collider's local z gives the front offset; without such a
			// collider it stays 0.
			carFrontOffset = meshCollider.GetComponent<MeshFilter>().mesh.bounds.extents.z + meshCollider.transform.localPosition.z;
		}
		AIHandler.Instance.playerInput = this;

		float startTime;
		if (multiplayerRace) {
			GameSparksManager.SendFinishedLoadingPacket(!relayedRace);
			// StartTime holds a year of 1970 or earlier until the server supplies a start, so this
			// loop waits for it.
			while (GameSparksManager.StartTime.Year <= 1970) {
				yield return null;
			}
			// Converts the UTC start to the Time.time clock: 3.2 s remaining at Time.time 10 gives
			// 13.2.
			startTime = Time.time + (float)(GameSparksManager.StartTime - System.DateTime.UtcNow).TotalSeconds;
		} else {
			if (ftueRace) {
				ShowMessage(FTUEHandler.singleton.revMessage, true);
				while (!throttle) {
					yield return null;
				}
				ShowMessage(FTUEHandler.singleton.revMessage, false);
				ShowMessage(FTUEHandler.singleton.engineSpeedMessage, true);
			}
			startTime = Time.time + countdownLength;
		}
		realRaceStartTime = startTime;
		// A headstart moves only the local launch earlier: a 0.5 s headstart with a start of 13.2
		// launches at 12.7, while the official time stays 13.2.
		raceStartTime = startTime - playerHeadstartTime;
		AIHandler.Instance.SetOfficialStartTime(startTime);

		countdownText.gameObject.SetActive(true);
		while (Time.time < startTime) {
			// Rounding up shows 4, 3, 2, 1 and never 0 before GO; for example, 3.2 s left shows 4.
			countdownText.text = Mathf.CeilToInt(startTime - Time.time).ToString();
			yield return null;
		}
		countdownText.text = "GO";
		yield return new WaitForSeconds(1f);
		countdownText.gameObject.SetActive(false);
	}

	UnityCarController SpawnedCar(string spawnName) {
		GameObject go = GameObject.Find(spawnName);
		// The car is the spawn point's first child, and this returns null until one exists.
		return go != null && go.transform.childCount > 0 ? go.transform.GetChild(0).GetComponent<UnityCarController>() : null;
	}

	void SetupCards() {
		Google2u.Cards cardsDB = GameObject.Find("Data").GetComponent<Google2u.Cards>();
		PlayMakerHashTableProxy cardImages = null;
		foreach (PlayMakerHashTableProxy proxy in GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>()) {
			if (proxy.referenceName == "cardImages") {
				cardImages = proxy;
			}
		}
		bool dailyRace = PlayMakerGlobals.Instance.Variables.FindFsmString("RaceType").Value == "DailyRace";
		for (int i = 0; i < 3; ++i) {
			// Daily races run with no cards. In other races a slot with no saved card stays null
			// and its UI is hidden.
			cards[i] = dailyRace ? null : FTUEHandler.Load<string>("playerCardSlot" + i, null);
			cardSlots[i].gameObject.SetActive(cards[i] != null);
			if (cards[i] == null) {
				continue;
			}
			Google2u.CardsRow row = cardsDB.GetRow(cards[i]);
			// Card level is at least 1, and multiplayer settings can cap it, with a default cap of
			// 10.
			int level = Mathf.Max(1, FTUEHandler.Load<int>("card" + cards[i] + "Level", 1));
			if (multiplayerRace) {
				level = Mathf.Min(level, FTUEHandler.Load<int>("activeMultiplayerRaceSettingsMaxCardLevel", 10));
			}
			cardSlots[i].SetValues(cards[i], row._Name, (Sprite)cardImages.hashTable[cards[i]], level, 0, 1, row._Rarity, row._Active, row);
			cardSlots[i].ShowFront();
			if (i == 2) {
				HandlePassiveCard(cards[i], level, row._MaxLevel, true);
			}
		}
	}

	float Distance(UnityCarController car, float frontOffset) {
		return car.transform.localPosition.z + frontOffset;
	}

	/// <summary>
	/// Grades RPM against the current gear's thresholds: 0 too low, 1 good, 2 perfect, 3 too high.
	/// With thresholds 4000, 5000 and 5800, RPM 4500 gives 1, 5500 gives 2 and 6000 gives 3.
	/// </summary>
	int ShiftType() {
		float rpm = vehicleControl.Drivetrain.rpm;
		int gear = vehicleControl.Gear;
		if (rpm < _ScaleOnGear(goodShiftGear0, goodShiftGear6, gear)) {
			return 0;
		}
		if (rpm < _ScaleOnGear(perfectShiftStartGear0, perfectShiftStartGear6, gear)) {
			return 1;
		}
		if (rpm < _ScaleOnGear(perfectShiftEndGear0, perfectShiftEndGear6, gear)) {
			return 2;
		}
		return 3;
	}

	void Update() {
		// This check runs before the started and finished returns, so the opponent's finish is
		// still caught while FinishRace waits. Relayed races get it from SetOpponentFinishTime
		// instead.
		if (started && !opponentFinished && !relayedRace && Distance(opponentControl, AIHandler.Instance.carFrontOffset) > finishDistance) {
			opponentFinished = multiplayerRaceOpponentFinished = true;
			opponentRaceEndTime = Time.time;
		}
		if (!started) {
			if (Time.time >= raceStartTime) {
				Launch();
			}
			return;
		}
		if (finished) {
			return;
		}
		// Setting finished first stops FinishRace from starting again on the next frame.
		if (Distance(vehicleControl, carFrontOffset) > finishDistance) {
			finished = true;
			StartCoroutine(FinishRace());
			return;
		}
		if (activeCard != null && activeCard.progressBar != null) {
			activeCard.progressBar.SetValues(remainingCardProgress[activeSlot], 0f, 1f);
		}
		// Sends every 0.1 s, the first send 0.5 s after launch.
		if (relayedRace && Time.time > nextSyncTime) {
			nextSyncTime = Time.time + 0.1f;
			GameSparksManager.SendSyncUpdate(Time.time - realRaceStartTime, vehicleControl.GetComponent<Rigidbody>().velocity, vehicleControl.transform.position.x);
		}
		// Checked only while no prompt is waiting. Each prompt fires once and in order, because
		// FTUEPause advances ftueShown.
		if (ftueRace && ftueStep == 0) {
			if (ftueShown == 0 && Time.time > raceStartTime + 1f && !vehicleControl.Drivetrain.changingGear && vehicleControl.Drivetrain.rpm >= _ScaleOnGear(perfectShiftStartGear0, perfectShiftStartGear6, vehicleControl.Gear)) {
				FTUEPause(FTUEHandler.singleton.shiftUpMessage, FTUEHandler.singleton.ShiftUpHighlight, true);
			} else if (ftueShown == 1 && Distance(vehicleControl, carFrontOffset) > 132.99f) {
				FTUEPause(FTUEHandler.singleton.weaponTapMessage, null, HasCard(false));
			} else if (ftueShown == 2 && Distance(vehicleControl, carFrontOffset) > 265.98f) {
				FTUEPause(FTUEHandler.singleton.boosterTapMessage, null, HasCard(true));
			}
		}
	}

	void Launch() {
		started = true;
		nextSyncTime = Time.time + 0.5f;
		int shiftType = ShiftType();
		perfectStart = shiftType == 2;
		vehicleControl.accel = acceleration;
		vehicleControl.ShiftUp();
		// Too high brings grip and power penalties plus wheel blur. Perfect gets only a grip
		// offset. Good and too low each get both, from their own values.
		if (shiftType == 3) {
			StartCoroutine(FrictionOffset(vehicleControl, badStartHighRPMFrictionOffset, badStartHighRPMPenaltyLength));
			StartCoroutine(ShiftBoost(vehicleControl, badStartHighRPMPowerBasedBoost, badStartHighRPMBoostPenaltyLength));
			foreach (WheelBlur wheelBlur in vehicleControl.GetComponentsInChildren<WheelBlur>()) {
				wheelBlur.Overwrite(badStartHighRPMPenaltyLength);
			}
		} else if (shiftType == 2) {
			StartCoroutine(FrictionOffset(vehicleControl, perfectStartFrictionOffset, perfectStartBoostLength));
		} else if (shiftType == 1) {
			StartCoroutine(ShiftBoost(vehicleControl, goodStartBoostStrengthPowerBased, goodStartBoostLength));
			StartCoroutine(FrictionOffset(vehicleControl, goodStartFrictionOffset, goodStartFrictionLength));
		} else {
			StartCoroutine(ShiftBoost(vehicleControl, badStartLowRPMBoostStrengthPowerBased, badStartLowRPMBoostLength));
			StartCoroutine(FrictionOffset(vehicleControl, badStartLowRPMFrictionOffset, badStartLowRPMPenaltyLength));
		}
		if (ftueRace) {
			ShowMessage(FTUEHandler.singleton.engineSpeedMessage, false);
		}
		if (cards[2] != null) {
			AudioSystem.Play(_wildcardSoundReference);
		}
		AIHandler.Instance.ShowPassiveCard();
	}

	IEnumerator FinishRace() {
		playerRaceEndTime = Time.time;
		vehicleControl.accel = 0f;
		vehicleControl.handbreak = true;
		if (relayedRace) {
			GameSparksManager.SendFinishTime(playerRaceEndTime - realRaceStartTime);
		}
		// Waits for the opponent's finish or for opponentFinishTimeout, whichever comes first.
		while (!opponentFinished && Time.time < playerRaceEndTime + opponentFinishTimeout) {
			yield return null;
		}
		yield return new WaitForSeconds(resultsDelay);
		StartCoroutine(FadeCarVolume(0f));
		if (ftueRace) {
			UnityEngine.SceneManagement.SceneManager.LoadScene("cutscene_FTUE_001");
		} else {
			finishStats.gameObject.SetActive(true);
		}
	}

	public void PrepareStats() {
		// The opponent's time is estimated from the remaining distance at current speed, floored
		// at 1: 50 left at speed 25 gives now plus 2 s.
		if (!opponentFinished && !relayedRace) {
			float speed = Mathf.Max(opponentControl.GetComponent<Rigidbody>().velocity.magnitude, 1f);
			opponentRaceEndTime = Time.time + (finishDistance - Distance(opponentControl, AIHandler.Instance.carFrontOffset)) / speed;
			multiplayerRaceOpponentFinished = true;
		}
	}

	public void SetOpponentFinishTime(float time, bool didFinish) {
		// time is measured from the official start; a didFinish of false still ends FinishRace's
		// wait.
		opponentRaceEndTime = realRaceStartTime + time;
		multiplayerRaceOpponentFinished = didFinish;
		opponentFinished = true;
	}

	// UI buttons; in a relayed online race the server echoes the input back to HandleAccel/HandleUpshift/HandleDownshift
	public void AccelButton(bool pressed) {
		if (relayedRace) {
			GameSparksManager.SendAcceleration(pressed);
		} else {
			HandleAccel(pressed);
		}
	}

	public void UpshiftButton() {
		if (relayedRace) {
			// The shift is graded locally at the moment of the press and sent with the request.
			GameSparksManager.SendShift(true, ShiftType());
		} else {
			HandleUpshift();
		}
	}

	public void DownshiftButton() {
		if (relayedRace) {
			GameSparksManager.SendShift(false);
		} else {
			HandleDownshift();
		}
	}

	public void HandleAccel(bool active) {
		// Before launch the pedal revs the engine on the line. After launch only throttle is
		// stored, and only the tutorial wait in Start reads it.
		throttle = active;
		if (!started && vehicleControl != null) {
			vehicleControl.accel = active ? acceleration : 0f;
		}
	}

	public void HandleUpshift() {
		if (!started || finished) {
			return;
		}
		// Graded before ShiftUp changes the gear. A refused shift gives no boost and adds no
		// perfect reaction.
		int shiftType = ShiftType();
		if (!vehicleControl.ShiftUp()) {
			return;
		}
		if (shiftType == 2) {
			perfectReactions++;
		}
		// Both arrays are indexed by ShiftType, so their order must stay low, good, perfect, high.
		float[] boost = { badShiftLowRPMBoostStrengthPowerBased, goodShiftBoostStrengthPowerBased, perfectShiftBoostStrengthPowerBased, badShiftHighRPMBoostStrengthPowerBased };
		float[] length = { badShiftLowRPMBoostLength, goodShiftBoostLength, perfectShiftBoostLength, badShiftHighRPMBoostLength };
		StartCoroutine(ShiftBoost(vehicleControl, boost[shiftType], length[shiftType]));
		if (ftueStep == 1) {
			ftueStep = 0;
		}
	}

	public void HandleDownshift() {
		if (started && !finished) {
			vehicleControl.ShiftDown();
		}
	}

	public void UseCard(int slot) {
		// Only slots 0 and 1 can be used, one card at a time and each card once; activeCard stays
		// set until HideCard.
		if (!started || finished || slot > 1 || activeCard != null || cards[slot] == null) {
			return;
		}
		bool nitrous = cardSlots[slot].cardRow._CardType == 1;
		// During the shift prompt no card works. The weapon prompt, step 2, accepts only a
		// non-nitrous card, and the booster prompt, step 3, only nitrous.
		if (ftueStep == 1 || (ftueStep > 1 && nitrous != (ftueStep == 3))) {
			return;
		}
		ftueStep = 0;
		activeCard = cardSlots[slot];
		activeSlot = slot;
		cards[slot] = null;
		if (relayedRace) {
			GameSparksManager.SendCardUse(slot);
		}
		if (nitrous) {
			StartCoroutine(ActivateNitrous(activeCard, vehicleControl, activeCard, slot, true));
		} else {
			StartCoroutine(WeaponSimulation(activeCard, vehicleControl, opponentControl, -1, activeCard, slot, AIHandler.Instance));
		}
		AIHandler.Instance.ReactToPlayerCard();
	}

	bool HasCard(bool nitrous) {
		for (int i = 0; i < 2; ++i) {
			// Lets FTUEPause skip a prompt the player cannot act on.
			if (cards[i] != null && (cardSlots[i].cardRow._CardType == 1) == nitrous) {
				return true;
			}
		}
		return false;
	}

	protected override void HideCard() {
		// activeCard is cleared at once, so another card can be played while this one fades over
		// 0.5 s.
		UIAnimation.AddAlphaAnimation(activeCard.canvasGroup, Time.time, 0.5f, 0f, EaseType.LinearEasing);
		activeCard.gameObject.AddComponent<DelayedDisable>().delay = 0.5f;
		activeCard = null;
	}

	void ShowMessage(CanvasGroup message, bool show) {
		if (message != null) {
			message.gameObject.SetActive(show);
			message.alpha = show ? 1f : 0f;
		}
	}

	// the first race stops time until the player does what the message asks
	void FTUEPause(CanvasGroup message, CanvasGroup highlight, bool available) {
		// ftueShown advances even when the prompt is skipped, so Update moves on to the next one.
		ftueShown++;
		if (available) {
			ftueStep = ftueShown;
			Time.timeScale = 0f;
			ShowMessage(message, true);
			ShowMessage(highlight, true);
			StartCoroutine(FTUEResume(message, highlight));
		}
	}

	IEnumerator FTUEResume(CanvasGroup message, CanvasGroup highlight) {
		// yield null still resumes every frame while timeScale is 0.
		while (ftueStep != 0) {
			yield return null;
		}
		ShowMessage(message, false);
		ShowMessage(highlight, false);
		Time.timeScale = 1f;
	}

	public IEnumerator FadeCarVolume(float volume) {
		if (vehicleControl == null || opponentControl == null) {
			yield break;
		}
		List<AudioSource> sources = new List<AudioSource>(vehicleControl.GetComponentsInChildren<AudioSource>());
		sources.AddRange(opponentControl.GetComponentsInChildren<AudioSource>());
		float[] startVolumes = sources.ConvertAll(s => s.volume).ToArray();
		// Unscaled time keeps the fade running while paused; t climbs by 2 per second, so the fade
		// takes about 0.5 s.
		for (float t = 0f; t < 1f; t += Time.unscaledDeltaTime * 2f) {
			for (int i = 0; i < sources.Count; i++) {
				sources[i].volume = Mathf.Lerp(startVolumes[i], volume, t);
			}
			yield return null;
		}
		// Sets the exact target, since the loop stops before t reaches 1.
		foreach (AudioSource source in sources) {
			source.volume = volume;
		}
	}

	void OnDestroy() {
		if (relayedRace) {
			GameSparksManager.DisconnectFromRace();
		}
	}
}
