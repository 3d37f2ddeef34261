using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIHandler : BaseCarHandler {

	public float skill0StartRPMAim;
	public float skill10StartRPMAim;
	public float shiftRPMSpreadSkill0;
	public float shiftRPMSpreadSkill10;

	public InGameInput playerInput;

	private UnityCarController vehicleControl;
	private UnityCarController playerVehicleControl;

	private bool isFTUEFirstRace = false;
	private bool isFTUESecondRace = false;
	private int skillLevel;

	private float raceStartTime;
	private bool handledRaceStart;

	private string[] cards;
	private Google2u.Cards cardsDB;
	private PlayMakerHashTableProxy cardImages;

	private float nextRPMShiftState;

	[HideInInspector]
	public float carFrontOffset;

	private Google2u.OpponentsRow opponentRow;

	private bool playerInFront = false;
	private bool raceThirdCard = false;
	private bool raceTwoThirdCard = false;

	public float maxStartAccelClamp = 0.35f;

	private bool isFTUEFourthRace = false;

	private bool multiplayerRace = false;
	public static AIHandler Instance;

	private float multiplayerDeltaPositionOffset;
	private float multiplayerPositionUpdateTimestamp;
	private float multiplayerListUpdateTimestamp;
	private LinkedList<KeyValuePair<float, Vector4>> multiplayerVelocityPosition;

	void Start() {
		Instance = this;
		isFTUEFirstRace = FTUEHandler.Load<int>("ftue_state", 999) < 2;
		isFTUESecondRace = FTUEHandler.Load<int>("ftue_state", 999) <= 4;
		isFTUEFourthRace = FTUEHandler.Load<int>("ftue_state", 999) == 9;
		multiplayerRace = PlayMakerGlobals.Instance.Variables.FindFsmString("RaceType").Value == "Multiplayer";
		raceThirdCard = false;
		raceTwoThirdCard = false;
		raceStartTime = float.MaxValue;
		acceleration = 1f;
		deflectChance = 0f;
		rewardMultiplier = 1f;
		playerHeadstartTime = 0f;
		evasionChance = 0f;
		remainingCardProgress = new float[2];

		skillLevel = PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value;
		int currentMaxTier = PlayMakerGlobals.Instance.Variables.GetFsmInt("PlayerCurrentTier").Value;

		opponentRow = GameObject.Find("Data").GetComponent<Google2u.Opponents>().GetRow(PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentName").Value);

		cardsDB = GameObject.Find("Data").GetComponent<Google2u.Cards>();
		PlayMakerHashTableProxy[] itemImages = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
		foreach (PlayMakerHashTableProxy itemImage in itemImages) {
			if(itemImage.referenceName == "cardImages"){
				cardImages = itemImage;
				break;
			}
		}

		cards = new string[3];
		if(isFTUEFirstRace || isFTUESecondRace || PlayMakerGlobals.Instance.Variables.FindFsmString("RaceType").Value == "DailyRace") {
			cards[0] = null;
			cards[1] = null;
			cards[2] = null;
		} else if(multiplayerRace) {
			for(uint i=0; i<3; ++i){
				cards[i] = PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCard"+i).Value;
				if(cards[i] == "null") {
					cards[i] = null;
				}
			}
		} else {
			cards[0] = opponentRow._CardActive1 != "none" ? opponentRow._CardActive1 : null;
			cards[1] = opponentRow._CardActive2 != "none" ? opponentRow._CardActive2 : null;
			cards[2] = opponentRow._CardPassive != "none" ? opponentRow._CardPassive : null;
		}
		if(cards[2] != null) {
			HandlePassiveCard(cards[2], multiplayerRace ? Mathf.Min(PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard2Level").Value, FTUEHandler.Load<int>("activeMultiplayerRaceSettingsMaxCardLevel", 10)) : opponentRow._CardPassiveLevel, 10, false);
		}
		vehicleTier = GameObject.Find("Data").GetComponent<Google2u.Vehicles>().GetRow(PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value)._Tier;
		multiplayerPositionUpdateTimestamp = 0f;
		multiplayerDeltaPositionOffset = 0f;
		multiplayerVelocityPosition = new LinkedList<KeyValuePair<float, Vector4>>();
	}

	private float _GetCurrentShiftState() {
		float shiftStrength = 5*(vehicleControl.Drivetrain.rpm - _ScaleOnGear(playerInput.shiftLightStartRPMGear0, playerInput.shiftLightStartRPMGear6, vehicleControl.Gear)) / (_ScaleOnGear(playerInput.perfectShiftStartGear0, playerInput.perfectShiftStartGear6, vehicleControl.Gear) - _ScaleOnGear(playerInput.shiftLightStartRPMGear0, playerInput.shiftLightStartRPMGear6, vehicleControl.Gear));
		return shiftStrength;
	}

	private int _GetCurrentShiftType() {
		float rpm = (isFTUEFirstRace || isFTUEFourthRace? playerVehicleControl.Drivetrain.rpm : vehicleControl.Drivetrain.rpm);
		if(rpm < _ScaleOnGear(playerInput.goodShiftGear0, playerInput.goodShiftGear6, vehicleControl.Gear)){
			return 0;
		}
		if(rpm < _ScaleOnGear(playerInput.perfectShiftStartGear0, playerInput.perfectShiftStartGear6, vehicleControl.Gear)){
			return 1;
		}
		if(rpm < _ScaleOnGear(playerInput.perfectShiftEndGear0, playerInput.perfectShiftEndGear6, vehicleControl.Gear)){
			return 2;
		}
		return 3;
	}

	private void CalculateNewRPM() {
		float skillSpecificOffset = 0.3f + skillLevel / 100f * 0.7f;
		float min = _ScaleOnGear(playerInput.shiftLightStartRPMGear0, playerInput.shiftLightStartRPMGear6, vehicleControl.Gear) * (1f - skillSpecificOffset) + _ScaleOnGear(playerInput.perfectShiftStartGear0, playerInput.perfectShiftStartGear6, vehicleControl.Gear) * skillSpecificOffset;
		float max = _ScaleOnGear(playerInput.perfectShiftStartGear0, playerInput.perfectShiftStartGear6, vehicleControl.Gear) * (1f - skillSpecificOffset) + _ScaleOnGear(playerInput.perfectShiftEndGear0, playerInput.perfectShiftEndGear6, vehicleControl.Gear) * skillSpecificOffset;
		float avg = (min + max) * 0.5f;
		float spread = shiftRPMSpreadSkill0 * (1f-skillSpecificOffset) + shiftRPMSpreadSkill10 * skillSpecificOffset;
		nextRPMShiftState = Random.Range(avg - spread, avg + spread);
	}

	bool TryCard(bool nitrous) {
		for(int i=0; i<2; ++i){
			if(cards[i] != null && (cardsDB.GetRow(cards[i])._CardType == Google2u.Cards.ColumnType._CardType.Nitrous) == nitrous){
				StartCoroutine(EnqueueCard(i));
				return true;
			}
		}
		return false;
	}
	
	void Update() {

		if(vehicleControl == null || playerVehicleControl == null) {
			GameObject go = GameObject.Find("OpponentSpawn");
			if(go == null){
				return;
			}
			if(go.transform.childCount > 0){
				vehicleControl = go.transform.GetChild(0).GetComponent<UnityCarController>();
				MeshCollider collider = vehicleControl.GetComponentInChildren<MeshCollider>();
				if(collider != null) {
					MeshFilter meshFilter = collider.gameObject.GetComponent<MeshFilter>();
					if(meshFilter != null) {
						carFrontOffset = meshFilter.mesh.bounds.extents.z + collider.transform.localPosition.z;
					}
				}
			}
			go = GameObject.Find("PlayerSpawn");
			if(go == null){
				return;
			}
			if(go.transform.childCount > 0){
				playerVehicleControl = go.transform.GetChild(0).GetComponent<UnityCarController>();
			}
		} else {

			if(Time.time > raceStartTime){
				// AI SHIFT AND SIMULATE START
				if(!handledRaceStart){

					handledRaceStart = true;
					vehicleControl.accel = acceleration;
					vehicleControl.ShiftUp();
					CalculateNewRPM();
					int shiftState = _GetCurrentShiftType();
					if(shiftState == 3){
						StartCoroutine(FrictionOffset(vehicleControl, playerInput.badStartHighRPMFrictionOffset, playerInput.badStartHighRPMPenaltyLength));
						StartCoroutine(ShiftBoost(vehicleControl, playerInput.badStartHighRPMPowerBasedBoost, playerInput.badStartHighRPMBoostPenaltyLength));
					} else if(shiftState == 2){
						StartCoroutine(FrictionOffset(vehicleControl, playerInput.perfectStartFrictionOffset, playerInput.perfectStartBoostLength));
					} else if(shiftState == 1){
						StartCoroutine(ShiftBoost(vehicleControl, playerInput.goodStartBoostStrengthPowerBased, playerInput.goodStartBoostLength));
						StartCoroutine(FrictionOffset(vehicleControl, playerInput.goodStartFrictionOffset, playerInput.goodStartFrictionLength));
					} else if(shiftState == 0){
						StartCoroutine(ShiftBoost(vehicleControl, playerInput.badStartLowRPMBoostStrengthPowerBased, playerInput.badStartLowRPMBoostLength));
						StartCoroutine(FrictionOffset(vehicleControl, playerInput.badStartLowRPMFrictionOffset, playerInput.badStartLowRPMPenaltyLength));
					}
				} else {
				
					if(Time.time > raceStartTime + 1){
						if(vehicleControl.Drivetrain.rpm >= nextRPMShiftState) {
							if(!multiplayerRace || FTUEHandler.Load<bool>("activeMultiplayerRaceSettingsAIType", false)) {	// don't shift always
								if(vehicleControl.ShiftUp()){
									if(vehicleControl.Gear == 1){
										if(Random.value > 0.5f && TryCard(true)){
											
										} else {
											if(Random.value > 0.75f){
												TryCard(false);
											}
										}
									}
									CalculateNewRPM();
									int shiftState = _GetCurrentShiftType();
									if(shiftState == 3){
										StartCoroutine(ShiftBoost(vehicleControl, playerInput.badShiftHighRPMBoostStrengthPowerBased, playerInput.badShiftHighRPMBoostLength));
									} else if(shiftState == 2){
										StartCoroutine(ShiftBoost(vehicleControl, playerInput.perfectShiftBoostStrengthPowerBased, playerInput.perfectShiftBoostLength));
									} else if(shiftState == 1){
										StartCoroutine(ShiftBoost(vehicleControl, playerInput.goodShiftBoostStrengthPowerBased, playerInput.goodShiftBoostLength));
									} else {
										StartCoroutine(ShiftBoost(vehicleControl, playerInput.badShiftLowRPMBoostStrengthPowerBased, playerInput.badShiftLowRPMBoostLength));
									}
								}
							}
						}
					}

					if(multiplayerRace) {
						if(multiplayerPositionUpdateTimestamp + 0.5f > Time.time) {
							vehicleControl.transform.localPosition += new Vector3(0f, 0f, multiplayerDeltaPositionOffset*Time.deltaTime);
						}
						if(multiplayerListUpdateTimestamp + 0.05f < Time.time) {
							multiplayerListUpdateTimestamp = Time.time;
							Vector3 velocity = vehicleControl.GetComponent<Rigidbody>().velocity;
							multiplayerVelocityPosition.AddLast(new KeyValuePair<float, Vector4>(Time.time - playerInput.realRaceStartTime, new Vector4(velocity.x, velocity.y, velocity.z, vehicleControl.transform.position.x)));
						}
						return;
					}

					if(vehicleControl.Gear >= 2) {
						if(vehicleControl.transform.localPosition.z + carFrontOffset < playerVehicleControl.transform.localPosition.z + playerInput.carFrontOffset && !playerInFront) {
							if(Random.value > 0.5f && TryCard(false)) {

							} else {
								if(Random.value > 0.5f) {
									TryCard(true);
									TryCard(false);
								}
							}
						}
					}
					playerInFront = vehicleControl.transform.localPosition.z + carFrontOffset < playerVehicleControl.transform.localPosition.z + playerInput.carFrontOffset;

					if(!raceThirdCard) {
						if(vehicleControl.transform.localPosition.z + carFrontOffset > 132.99f || playerVehicleControl.transform.localPosition.z + playerInput.carFrontOffset > 132.99f) {
							raceThirdCard = true;
							if(Random.value > 0.5f && TryCard(true)) {

							} else {
								TryCard(false);
							}
						}
					}
					
					if(!raceTwoThirdCard) {
						if(vehicleControl.transform.localPosition.z + carFrontOffset > 265.98f || playerVehicleControl.transform.localPosition.z + playerInput.carFrontOffset > 265.98f) {
							raceTwoThirdCard = true;
							TryCard(true);
						}
					}
				}
			} else if(Time.time > raceStartTime - 4f && !isFTUEFirstRace && !isFTUEFourthRace) { // AI START
				if(!multiplayerRace || FTUEHandler.Load<bool>("activeMultiplayerRaceSettingsAIType", false)) {
					float skillSpecificOffset = 0.3f + skillLevel / 100f * 0.7f;
					float rpm = skill0StartRPMAim * (1f-skillSpecificOffset) + skill10StartRPMAim * skillSpecificOffset;
					if(vehicleControl.Drivetrain.rpm > rpm){
						vehicleControl.accel = 0f;
					} else {
						vehicleControl.accel = 1f-Mathf.Min(1f-maxStartAccelClamp, vehicleControl.Drivetrain.rpm / rpm);
					}
				}
			}
		}
	}

	public void SetOfficialStartTime(float time) {
		raceStartTime = time - playerHeadstartTime;
		if(!multiplayerRace || FTUEHandler.Load<bool>("activeMultiplayerRaceSettingsAIType", false)) {
			vehicleControl.accel = 1f; // give him full gas when the GO was given
		}
	}
	
	void ActivateCard(string card, int level) {
		if(multiplayerRace) {
			level = Mathf.Min(level, FTUEHandler.Load<int>("activeMultiplayerRaceSettingsMaxCardLevel", 10));
		}
		GameObject cardObject = Instantiate(cardDisplayPrefab);
		activeCard = cardObject.GetComponent<CardObject>();
		Google2u.CardsRow item = cardsDB.GetRow(card);
		level = Mathf.Max(1, level);
		activeCard.SetValues(card, item._Name, (Sprite)cardImages.hashTable[card], level, 0, 1, item._Rarity, item._Active, item);
		activeCard.ShowFront();
		cardObject.transform.SetParent(transform, false);
		cardObject.SetActive(true);
		RectTransform cardRect = (RectTransform)cardObject.transform;
		cardRect.anchorMin = new Vector2(1, 0.5f);
		cardRect.anchorMax = new Vector2(1, 0.5f);
		cardRect.anchoredPosition = new Vector2(300f, 300f);
		activeCard.canvasGroup.alpha = 0;
		UIAnimation.AddAlphaAnimation(activeCard.canvasGroup, Time.time, 0.5f, 1, EaseType.LinearEasing);
		UIAnimation.AddPosition(cardRect, 0.5f, new Vector2(-275, 300), EaseType.AppleEasing);
		if(GameObject.Find("Data").GetComponent<Google2u.Cards>().GetRow(card)._CardType == Google2u.Cards.ColumnType._CardType.Nitrous) {
			StartCoroutine(ActivateNitrous(activeCard, vehicleControl, activeCard, 0, false));
		} else {
			StartCoroutine(WeaponSimulation(activeCard, vehicleControl, playerVehicleControl, 1, activeCard, 1, playerInput));
		}
	}

	public void ShowPassiveCard() {
		if(cards[2] == null) {
			return;
		}
		GameObject cardObject = Instantiate(cardDisplayPrefab);
		activeCard = cardObject.GetComponent<CardObject>();
		Google2u.CardsRow item = cardsDB.GetRow(cards[2]);
		int cardLevel = Mathf.Clamp(multiplayerRace ? PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard2Level").Value : opponentRow._CardPassiveLevel, 1, FTUEHandler.Load<int>("activeMultiplayerRaceSettingsMaxCardLevel", 10));
		activeCard.SetValues(cards[2], item._Name, (Sprite)cardImages.hashTable[cards[2]], cardLevel, 0, 1, item._Rarity, item._Active, item);
		activeCard.ShowFront();
		cardObject.transform.SetParent(transform, false);
		cardObject.SetActive(true);
		RectTransform cardRect = (RectTransform)cardObject.transform;
		cardRect.anchorMin = new Vector2(1, 0.5f);
		cardRect.anchorMax = new Vector2(1, 0.5f);
		cardRect.anchoredPosition = new Vector2(300f, 360f);
		activeCard.canvasGroup.alpha = 0;
		AudioSystem.Play(_wildcardSoundReference);
		UIAnimation.AddAlphaAnimation(activeCard.canvasGroup, Time.time, 0.5f, 1, EaseType.LinearEasing);
		UIAnimation.AddPosition(cardRect, 0.5f, new Vector2(-275, 300), EaseType.AppleEasing);
		UIAnimation.AddAlphaAnimation(activeCard.canvasGroup, Time.time+2f, 0.5f, 0, EaseType.LinearEasing);
		UIAnimation.AddPosition(cardRect, Time.time+2f, 0.5f, new Vector2(300, 300), EaseType.AppleEasing);
		Destroy(cardObject, 2.5f);
		activeCard = null;
	}

	protected override void HideCard() {
		Destroy(activeCard.gameObject, 0.5f);
		UIAnimation.AddAlphaAnimation(activeCard.canvasGroup, Time.time, 0.5f, 0f, EaseType.LinearEasing);
		UIAnimation.AddPosition((RectTransform)activeCard.transform, 0.5f, new Vector2(300, 300), EaseType.AppleEasing);
		if(cards[0] == activeCard.identifier){
			cards[0] = null;
		} else if(cards[1] == activeCard.identifier) {
			cards[1] = null;
		}
		activeCard = null;
	}

	IEnumerator DelayedReaction() {
		if(multiplayerRace && !FTUEHandler.Load<bool>("activeMultiplayerRaceSettingsAIType", false)) {
			yield break;
		}
		yield return new WaitForSeconds(1f);
		if(Random.value > 0.5f && TryCard(true)){
			
		} else {
			if(Random.value > 0.5f){
				TryCard(false);
			}
		}
	}

	public void ReactToPlayerCard() {
		StartCoroutine(DelayedReaction());
	}

	IEnumerator EnqueueCard(int num) {
		if(multiplayerRace && !FTUEHandler.Load<bool>("activeMultiplayerRaceSettingsAIType", false)) {
			yield break;
		}
		while(activeCard) {
			yield return null;
		}
		if(cards[num] == null){
			yield break;
		}
		ActivateCard(cards[num], multiplayerRace ? PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard"+num+"Level").Value : (num == 0 ? opponentRow._Card1Level : opponentRow._Card2Level));
		cards[num] = null;
	}

	public void HandleCard(int num) {
		ActivateCard(cards[num], PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard"+num+"Level").Value);
	}

	public void Shift(bool up, int shiftState) {
		if(up){
			if(vehicleControl.ShiftUp()){
				if(shiftState == 3){
					StartCoroutine(ShiftBoost(vehicleControl, playerInput.badShiftHighRPMBoostStrengthPowerBased, playerInput.badShiftHighRPMBoostLength));
				} else if(shiftState == 2){
					StartCoroutine(ShiftBoost(vehicleControl, playerInput.perfectShiftBoostStrengthPowerBased, playerInput.perfectShiftBoostLength));
				} else if(shiftState == 1){
					StartCoroutine(ShiftBoost(vehicleControl, playerInput.goodShiftBoostStrengthPowerBased, playerInput.goodShiftBoostLength));
				} else {
					StartCoroutine(ShiftBoost(vehicleControl, playerInput.badShiftLowRPMBoostStrengthPowerBased, playerInput.badShiftLowRPMBoostLength));
				}
			}
		} else {
			vehicleControl.ShiftDown();
		}
	}

	public void Accelerate(bool active) {
		if(Time.time >= raceStartTime) {
			return;
		}
		vehicleControl.accel = active ? acceleration : 0f;
	}

	public void UpdateSync(float raceTime, Vector3 velocity, float position) {
		if(multiplayerVelocityPosition.First == null || multiplayerVelocityPosition.First.Value.Key > raceTime) {
			return;
		}
		KeyValuePair<float, Vector4> before = new KeyValuePair<float, Vector4>(0, Vector4.zero);
		KeyValuePair<float, Vector4> after = new KeyValuePair<float, Vector4>(1, Vector4.zero);
		for(LinkedListNode<KeyValuePair<float, Vector4>> elem = multiplayerVelocityPosition.First; elem != multiplayerVelocityPosition.Last.Next; elem = elem.Next) {
			if(elem.Value.Key > raceTime) {
				after = elem.Value;
				break;
			} else {
				before = elem.Value;
			}
		}
		while(multiplayerVelocityPosition.First != null && !multiplayerVelocityPosition.First.Value.Equals(before)) {
			multiplayerVelocityPosition.RemoveFirst();
		}
		float factor = (raceTime - before.Key) / (after.Key - before.Key);
		Vector4 lerp = Vector4.Lerp(before.Value, after.Value, factor);
		Vector3 update = velocity - new Vector3(lerp.x, lerp.y, lerp.z);
		Vector3 posdif = new Vector3(position - lerp.w + update.x * (Time.time - playerInput.realRaceStartTime - raceTime), 0f, 0f);
		vehicleControl.GetComponent<Rigidbody>().velocity += update + new Vector3(posdif.x * Time.deltaTime * 2f, 0f, 0f);

		for(LinkedListNode<KeyValuePair<float, Vector4>> elem = multiplayerVelocityPosition.First; elem != multiplayerVelocityPosition.Last.Next; elem = elem.Next) {
			if(elem.Value.Key > raceTime) {
				break;
			}
			Vector4 elemyd = elem.Value.Value;
			elemyd = new Vector3(elemyd.x, elemyd.y, elemyd.z) + update;
			elemyd.w = elem.Value.Value.w + posdif.x;
			elem.Value = new KeyValuePair<float, Vector4>(elem.Value.Key, elemyd);
		}
	}
}
