/*
 * Builds the post-race results screen each time the object is enabled. It compares the player's
 * and the opponent's finish times, then fills both sides with car, card, avatar and time-meter
 * visuals and works out a list of cash prize rows. OnEnable also writes the outcome to encrypted
 * save entries: best times, loss streak, bronze keys, cash, tutorial state, tournament stage, and
 * ranking-race level and experience. Reveal timing is staggered by a counter that SetRow
 * increments, and the same counter schedules the card shake, the key and double-reward rows, the
 * money count-up and the level popup. DelayedMoneyGet and DelayedExpPopupDisplay can each enable
 * the next button, and waitForPopup decides which one does.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using Google2u;

/// <summary>
/// All the work runs in OnEnable, so enabling the object again rebuilds the screen and applies
/// every save and reward again.
/// </summary>
public class FinishStatsHandler : MonoBehaviour {
	public InGameInput			inputHandler;

	/// <summary>
	/// Passed only to the CarInformation built for the player's car; the class's own save calls use
	/// a separate settings object created in OnEnable.
	/// </summary>
	public string				fileString;
	public string				encryptionPW;
	/// <summary>
	/// Looked up on the "Data" object in OnEnable and used to read vehicle tiers for both cars.
	/// </summary>
	private Google2u.Vehicles	vehicleDB;


	public Text					playerMoney;
	public Text					bronzeKeysText;
	public Text					rpText;
	public Text					playerRaceName;
	public Text					opponentRaceName;

	public GameObject			playerWonTag;
	public GameObject			playerLostTag;
	public GameObject			opponentWonTag;
	public GameObject			opponentLostTag;

	public Text					playerRaceTime;
	public Text					opponentRaceTime;

	public GameObject			playerBestTimeObject;

	public Image				playerImage;
	public Image				opponentImage;
	public Image				playerAvatar;
	public Image				opponentAvatar;

	public MyCarEntry			playerCarEntry;
	public MyCarEntry			opponentCarEntry;

	/// <summary>
	/// Faded in at the moment the matching time bar finishes its fill animation, then faded out
	/// about a second later.
	/// </summary>
	public CanvasGroup			playerTimeParticleCV;
	public CanvasGroup			enemyTimeParticleCV;

	public CardObject[]			playerCards;
	public CardObject[]			opponentCards;

	public Transform			playerCardContainer;
	public Transform			opponentCardContainer;

	/// <summary>
	/// The first six rows are passed through SetRow in declaration order, so each one appears 0.425
	/// s after the one before it.
	/// </summary>
	public StatsPrizeRow		racePrizeRow;
	public StatsPrizeRow		perfectStartPrizeRow;
	public StatsPrizeRow		perfectReactionPrizeRow;
	public StatsPrizeRow		cardBonusPrizeRow;
	public StatsPrizeRow		styleBonusPrizeRow;
	public StatsPrizeRow		totalPrizeRow;
	public StatsPrizeRow		keysPrizeRow;
	public StatsPrizeRow		doubleRewardsRow;

	/// <summary>
	/// The anchorMax x of each bar is animated from 0 to a value between 0.5 and 1 that scores the
	/// finish time.
	/// </summary>
	public RectTransform		playerTimeProgressTransform;
	public RectTransform		opponentTimeProgressTransform;

	public RectTransform		expBarRectTransform;

	public Button				nextButton;
	/// <summary>
	/// Set when a level-up popup is scheduled; DelayedMoneyGet then leaves enabling nextButton to
	/// DelayedExpPopupDisplay.
	/// </summary>
	private bool				waitForPopup;

	/// <summary>
	/// Shows or hides a win/lose tag. A shown tag starts fully transparent and fades to full alpha
	/// over 0.4 s, starting one second from now, so the object must carry a CanvasGroup.
	/// </summary>
	void SetTag(GameObject obj, bool show){
		obj.SetActive(show);
		if(show){
			RectTransform rT	= (RectTransform)obj.transform;
			CanvasGroup rCV		= obj.GetComponent<CanvasGroup>();
			rCV.alpha			= 0;

			UIAnimation.AddAlphaAnimation(rCV, Time.time+1f, 0.4f, 1, EaseType.LinearEasing);
		}
	}

	/// <summary>
	/// Waits one frame, so the win event is broadcast on a later frame than the OnEnable that
	/// starts this coroutine.
	/// </summary>
	IEnumerator SendWonEvent(){
		yield return null;
		Debug.Log("Player Won the race, sending the event");
		PlayMakerFSM.BroadcastEvent("PLAYERWON");
	}

	IEnumerator ShakeTransform(RectTransform rT, float delay){
		yield return new WaitForSeconds(delay);

		float t				= 0;
		while(t<1f){
			// The sin(6πt) term gives three full swings of up to 15 px, and the sin(πt) envelope
			// makes the shake start and fade toward zero. Example: at t=0.25 the offset is
			// 15·(−1)·0.707 ≈ −10.6 px. Because t grows 1.75 per second, the shake lasts about
			// 0.57 s, and y is pinned to 0 throughout.
			rT.anchoredPosition	= new Vector2(Mathf.Sin(t*3.1415927f*6f)*15f*Mathf.Sin(3.1415927f*t), 0);
			t += Time.deltaTime * 1.75f;
			yield return null;
		}
	}

	/// <summary>
	/// Runs when the screen becomes active. PrepareStats is called before any race time is read
	/// from inputHandler.
	/// </summary>
	void OnEnable () {
		vehicleDB				= GameObject.Find("Data").GetComponent<Google2u.Vehicles>();

		inputHandler.PrepareStats();
		AudioSystem.SwitchToTrack(null, 1f);

		// Encrypted settings used by most reads and writes below; the card slot, level and count
		// reads pass no settings.
		ES2Settings setting		= new ES2Settings();
		setting.encrypt			= true;
		setting.encryptionPassword = "ENCRYPTION_PASSWORD";

		bool mpRace				= PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "Multiplayer";

		string vehicleName		= PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName").Value;
		// The tier comes from the player's vehicle row. It keys the best-time entries, the
		// finish-time meter row and the tournament entries.
		int tierNum				= vehicleDB.GetRow(vehicleName)._Tier;
		// Early in the tutorial (state below 2) tier 1 is forced. A missing state loads as 999,
		// which counts as past the tutorial.
		if(FTUEHandler.Load("ftue_state", 999)<2){
			tierNum				= 1;
		}

		bool ftue				= FTUEHandler.Load("ftue_state", 999) < 10;

		// Clamped so a race end stored before the start yields 0 rather than a negative time.
		float playerTime		= Mathf.Max(inputHandler.playerRaceEndTime - inputHandler.realRaceStartTime, 0);
		// A missing best time loads as 999 s, so any real time beats it.
		float prevHighscore		= ES2.Exists("defaultFile.txt?tag=playerHighestTimeInTier"+tierNum)	? ES2.Load<float>("defaultFile.txt?tag=playerHighestTimeInTier"+tierNum, setting) : 999f;
		float prevHighscoreGlob	= ES2.Exists("defaultFile.txt?tag=playerHighestTime")				? ES2.Load<float>("defaultFile.txt?tag=playerHighestTime", setting) : 999f;
		// A negative opponent time becomes one second slower than the player, so the player wins.
		// Example: player 10.5 s gives opponent 11.5 s.
		float enemyTime			= inputHandler.opponentRaceEndTime - inputHandler.realRaceStartTime;
		if(enemyTime<0){
			enemyTime			= playerTime+1;
		}

		// Best times, the leaderboard post and the loss streak are only updated from tutorial
		// state 9 onward. Each best keeps the smaller of the stored and current times, and only
		// times over 5 s are posted.
		if(FTUEHandler.Load("ftue_state", 999) >= 9){
			ES2.Save(Mathf.Min(prevHighscore, playerTime),		"defaultFile.txt?tag=playerHighestTimeInTier"+tierNum, setting);
			ES2.Save(Mathf.Min(prevHighscoreGlob, playerTime),	"defaultFile.txt?tag=playerHighestTime", setting);

			// post time to leaderboard
			if(playerTime > 5f) { SocialHandler.PostHighscore(playerTime); }

			// FTLE back reward
			if(playerTime > enemyTime) {
				// Only a strictly slower time extends the streak; a tie resets it, matching the
				// rule below that ties count as wins.
				FTUEHandler.Save("consecutiveRacesLost", FTUEHandler.Load("consecutiveRacesLost", 0) + 1);
			} else {
				FTUEHandler.Save("consecutiveRacesLost", 0);
			}
		}

		// Ties count as a player win throughout this method because every win check uses <=.
		if(playerTime <= enemyTime && FTUEHandler.Load("ftue_state", 999) > 3) { StartCoroutine(SendWonEvent()); }
		SetTag(playerWonTag,	playerTime <= enemyTime);
		SetTag(playerLostTag,	playerTime >  enemyTime);
		SetTag(opponentLostTag,	playerTime <= enemyTime);
		SetTag(opponentWonTag,	playerTime >  enemyTime);

		playerRaceTime.text		= playerTime.ToString("0.000")+"<size=36>s</size>";
		opponentRaceTime.text	= enemyTime.ToString("0.000")+"<size=36>s</size>";
		// Only the displayed text changes; the win checks above already used the computed opponent
		// time.
		if(mpRace && !inputHandler.multiplayerRaceOpponentFinished){
			opponentRaceTime.text = "DID NOT FINISH";            
		}

		// Compared against the tier best loaded before the save above, so the badge marks a new
		// record for this tier.
		playerBestTimeObject.SetActive(playerTime < prevHighscore);

		playerRaceName.text		= PlayMakerGlobals.Instance.Variables.FindFsmString("PlayerName").Value;
		opponentRaceName.text	= PlayMakerGlobals.Instance.Variables.FindFsmString("RaceOpponentDisplayName").Value;

		PlayMakerHashTableProxy carImages, cardImages, carRimSprites, tournamentAvatars;
		carImages		= carRimSprites = cardImages = tournamentAvatars = null;
		// Each proxy is matched by its referenceName, and any proxy not found stays null. The code
		// below reads from all four, so the Data object is expected to carry each one.
		PlayMakerHashTableProxy[] proxies = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
		foreach(PlayMakerHashTableProxy proxy in proxies){
			if(proxy.referenceName == "carTierImages"){
				carImages = proxy;
			}
			if(proxy.referenceName == "cardImages"){
				cardImages = proxy;
			}
			if(proxy.referenceName == "carRimSprites"){
				carRimSprites = proxy;
			}
			if(proxy.referenceName == "tournamentAvatars"){
				tournamentAvatars = proxy;
			}
		}

		// setup cars
		CarInformation playerCarInfo			= new CarInformation(fileString, encryptionPW, GameObject.Find("Data"), vehicleName, string.Empty);
		MyCarEntry entry						= playerCarEntry;
		entry.contentObject.SetActive(true);
		// Shows the vehicle's own tier, not the tier forced during the tutorial. The sprite key is
		// "tier" plus that number.
		entry.tierText.text 					= "T"+(vehicleDB.GetRow(vehicleName)._Tier);
		entry.tierImage.sprite 					= (Sprite)carImages.hashTable["tier"+vehicleDB.GetRow(vehicleName)._Tier];

		// In a daily race the player's entry shows the saved opponent car image. Other modes show
		// a per-vehicle user image, and a missing file leaves the current texture in place.
		if(PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "DailyRace"){
			// daily race
			if(ES2.Exists("opponentCarImage.png")){
				entry.carImage.texture	= ES2.LoadImage("opponentCarImage.png");
			}	
		} else {
			// multiplayer etc
			if(ES2.Exists(vehicleName + "UserImage.png")){
				entry.carImage.texture	= ES2.LoadImage(vehicleName + "UserImage.png");
			}	
		}

		entry.carScoreText.text					= playerCarInfo.totalScore.ToString();

		// Scales the card rows by aspect ratio divided by 1.7. Example: 1920x1080 gives 1.778/1.7
		// ≈ 1.05, while 1024x768 gives about 0.78.
		playerCardContainer.localScale			= Vector3.one * (((float)Screen.width / (float)Screen.height) / 1.7f);
		opponentCardContainer.localScale		= Vector3.one * (((float)Screen.width / (float)Screen.height) / 1.7f);

		// setup cards
		int cardPointsPlayerTotal				= 0;
		Google2u.Cards cardDB					= GameObject.Find("Data").GetComponent<Google2u.Cards>();
		// Three card slots. Daily races treat every slot as empty, so only card backs show.
		for(int i=0; i<3; ++i){
			string cardID = (PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "DailyRace") ? null : (ES2.Exists("defaultFile.txt?tag=playerCardSlot"+i) ? ES2.Load<string>("defaultFile.txt?tag=playerCardSlot"+i) : null);
			if(cardID != null){
				playerCards[i].transform.GetChild(0).gameObject.SetActive(true);
				Google2u.CardsRow cardRow			= cardDB.GetRow(cardID);

				// The level defaults to 1. In multiplayer it is capped by the active race setting,
				// which defaults to 10.
				int level		= ES2.Exists("defaultFile.txt?tag="+"card"+cardID+"Level") ? ES2.Load<int>("defaultFile.txt?tag="+"card"+cardID+"Level") : 1;
				if(mpRace){
					level		= Mathf.Min(level, FTUEHandler.Load("activeMultiplayerRaceSettingsMaxCardLevel", 10));
				}

				int cardCount	= ES2.Exists("defaultFile.txt?tag="+"card"+cardID+"CardCount") ? ES2.Load<int>("defaultFile.txt?tag="+"card"+cardID+"CardCount") : 0;
				// Each card adds 2^(level−1) points. Example: levels 1, 2 and 3 give 1+2+4 = 7
				// points, which the card-bonus row later multiplies by cashPerCard.
				cardPointsPlayerTotal += (int)Mathf.Pow(2, level-1);

				// The value argument is 2^level, twice the points counted for the same card.
				playerCards[i].SetValues(cardID, cardRow._Name, (Sprite)cardImages.hashTable[cardID], level, cardCount, (int)Mathf.Pow(2, level), cardRow._Rarity, cardRow._Active, cardRow);
				playerCards[i].ShowFront();
			} else {
				playerCards[i].ShowBack();
			}
		}

		// setup opponent car
		vehicleName								= PlayMakerGlobals.Instance.Variables.FindFsmString("RaceOpponentCar").Value;
		// The variable now holds the opponent's car, built from the opponent's name and five
		// upgrade values in the globals. From here on vehicleName is also the opponent's car.
		playerCarInfo							= new CarInformation(
			PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value,
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value,
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value,
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value,
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value,
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value);
		entry									= opponentCarEntry;
		entry.contentObject.SetActive(true);
		entry.tierText.text 					= "T"+(vehicleDB.GetRow(vehicleName)._Tier);
		entry.tierImage.sprite 					= (Sprite)carImages.hashTable["tier"+vehicleDB.GetRow(vehicleName)._Tier];

		// set the opponents picture
		if(ES2.Exists("opponentCarImage.png")){
			// The same saved image is used for the opponent in every race type when the file
			// exists.
			entry.carImage.texture				= ES2.LoadImage("opponentCarImage.png");
		}	

		entry.carScoreText.text					= playerCarInfo.totalScore.ToString();

		// In a daily race the player's entry is overwritten with the opponent car's tier and
		// score. Together with the image set earlier, both sides then show the same car.
		if(PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "DailyRace"){
			entry									= playerCarEntry;
			entry.tierText.text 					= "T"+(vehicleDB.GetRow(vehicleName)._Tier);
			entry.tierImage.sprite 					= (Sprite)carImages.hashTable["tier"+vehicleDB.GetRow(vehicleName)._Tier];
			entry.carScoreText.text					= playerCarInfo.totalScore.ToString();
		}

		// setup opponent cards
		Google2u.Opponents opponentDB			= GameObject.Find("Data").GetComponent<Google2u.Opponents>();
		// The opponent row is looked up by name in every mode, but only outside multiplayer do its
		// card and avatar fields drive what is shown.
		Google2u.OpponentsRow opponentRow		= opponentDB.GetRow(PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentName").Value);

		string[] opponentCardIDs				= new string[3];
		if(mpRace){
			// Multiplayer card IDs come from globals RaceOpponentCard0 to RaceOpponentCard2, and
			// the literal text "null" is turned into a real null.
			for(uint i=0; i<3; ++i){
				opponentCardIDs[i]				= PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCard"+i).Value;	
				if(opponentCardIDs[i] == "null"){
					opponentCardIDs[i]			= null;
				}
			}
		} else {
			// For computer opponents, "none" marks an empty slot. The third slot holds the passive
			// card.
			opponentCardIDs[0]					= (opponentRow._CardActive1 == "none") ? null : opponentRow._CardActive1;
			opponentCardIDs[1]					= (opponentRow._CardActive2 == "none") ? null : opponentRow._CardActive2;
			opponentCardIDs[2]					= (opponentRow._CardPassive == "none") ? null : opponentRow._CardPassive;
		}

		// The multiplayer avatar key is "default"; other modes use the opponent row's avatar.
		string avatar							= (mpRace) ? "default" : opponentRow._Avatar;

		// At tutorial state 11 with a zero entry fee, a fixed avatar key replaces the chosen one.
		// This check defaults the state to 1, not 999.
		if(FTUEHandler.Load("ftue_state", 1) == 11 && FTUEHandler.Load("activeMultiplayerRaceSettingsEntryFee", 0) == 0){
			avatar								= "sabrinaAvatar";
		}

		// set the opponents picture
		if(mpRace && ES2.Exists("OpponentProfilePic.png")){
			// use FB avatar
			opponentImage.gameObject.SetActive(false);
			// Hides the stock image and shows the avatar frame by activating the avatar's parent.
			opponentAvatar.transform.parent.gameObject.SetActive(true);

			Texture2D avatarTexture			= ES2.LoadImage("OpponentProfilePic.png");
			// The sprite covers the whole loaded texture, with its pivot at the centre.
			opponentAvatar.sprite			= Sprite.Create(avatarTexture, new Rect(0,0,avatarTexture.width,avatarTexture.height), Vector2.one/2);
		} else {
			// use default image
			if(tournamentAvatars._hashTable.ContainsKey(avatar)){
				// The sprite is only replaced when the key exists, so an unknown avatar keeps
				// whatever sprite the image already has.
				opponentImage.sprite			= (Sprite)tournamentAvatars._hashTable[avatar];
			}
		}

		// The player's avatar is only turned on when a saved profile picture exists.
		if(ES2.Exists("FBProfilePic.png")){
			playerAvatar.gameObject.SetActive(true);

			Texture2D avatarTexture			= ES2.LoadImage("FBProfilePic.png");
			playerAvatar.sprite				= Sprite.Create(avatarTexture, new Rect(0,0,avatarTexture.width,avatarTexture.height), Vector2.one/2);
		}

		for(int i=0; i<3; ++i){
			string cardID = (PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "DailyRace") ? null : opponentCardIDs[i];
			// A slot is shown face up when it has a card or while the tutorial state is 4 or
			// lower.
			if(cardID != null || FTUEHandler.Load("ftue_state", 999)<=4){
				// card_check for opponent
				int level = 0;
				if(mpRace){
					// The multiplayer level comes from a global named per slot, for example
					// "RaceOpponentCard1Level", and is capped like the player's.
					level = PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentCard"+i+"Level").Value;
					if(mpRace){
						level = Mathf.Min(level, FTUEHandler.Load("activeMultiplayerRaceSettingsMaxCardLevel", 10));
					}
				} else {
					// For computer opponents the level comes from the row's field for that slot;
					// slot 2 reads the passive card level.
					if(i==0){
						level						= opponentRow._Card1Level;
					}
					if(i==1){
						level						= opponentRow._Card2Level;
					}
					if(i==2){
						level						= opponentRow._CardPassiveLevel;
					}
				}

				Google2u.CardsRow cardRow			= cardDB.GetRow(cardID);

				// The opponent's card count is always passed as 0.
				opponentCards[i].SetValues(cardID, cardRow._Name, (Sprite)cardImages.hashTable[cardID], level, 0, (int)Mathf.Pow(2, level), cardRow._Rarity, cardRow._Active, cardRow);
				opponentCards[i].ShowFront();
			} else {
				opponentCards[i].ShowBack();
			}
		}

		// setup meters
		playerTimeProgressTransform.anchorMax	= new Vector2(0, 1);
		opponentTimeProgressTransform.anchorMax	= new Vector2(0, 1);

		Google2u.FinishTimes finishTimesDB		= GameObject.Find("Data").GetComponent<Google2u.FinishTimes>();
		Google2u.FinishTimesRow row				= finishTimesDB.GetRow("tier"+tierNum);

		// Fill = 1 − clamp((time − perfect)/wid, 0, 0.5), with wid = 2·(bad − perfect). A perfect
		// time fills 1, and the bad time or slower fills 0.5. Example: perfect 10, bad 14, time 12
		// gives wid 8, then 2/8 = 0.25, so the fill is 0.75.
		float perf								= row._PerfectTime;
		float wid								= (row._BadTime - row._PerfectTime)*2f;
		// The fill starts one second from now. The flash below turns on just before that point and
		// off at two seconds.
		UIAnimation.AddAnchor(playerTimeProgressTransform, Time.time+1, 1, 		Vector2.zero, new Vector2(1-Mathf.Clamp((playerTime - perf)/wid,0,0.5f), 1), EaseType.LinearEasing);
		playerTimeParticleCV.alpha				= 0;
		UIAnimation.AddAlphaAnimation(playerTimeParticleCV, Time.time+0.95f, 0.05f, 1, EaseType.LinearEasing);
		UIAnimation.AddAlphaAnimation(playerTimeParticleCV, Time.time+2f, 0.05f, 0, EaseType.LinearEasing);

		UIAnimation.AddAnchor(opponentTimeProgressTransform, Time.time+1, 1, 		Vector2.zero, new Vector2(1-Mathf.Clamp((enemyTime - perf)/wid,0,0.5f), 1), EaseType.LinearEasing);
		enemyTimeParticleCV.alpha				= 0;
		UIAnimation.AddAlphaAnimation(enemyTimeParticleCV, Time.time+0.95f, 0.05f, 1, EaseType.LinearEasing);
		UIAnimation.AddAlphaAnimation(enemyTimeParticleCV, Time.time+2f, 0.05f, 0, EaseType.LinearEasing);

		// handle prize list
		int styleBonusInt						= 0;
		// Reloads the player's vehicle name, because vehicleName was reused for the opponent's car
		// above.
		vehicleName								= PlayMakerGlobals.Instance.Variables.GetFsmString("PlayerVehicleName").Value;
		// The style bonus is up to 4 points: one each for an owned height modifier, at least two
		// owned rims, at least two owned colours and at least two owned caliper colours. Each loop
		// stops at its second match. Example: a height modifier plus three colours gives 2.
		if(ES2.Exists("defaultFile.txt?tag="+vehicleName+"OwnsHeightModifier")){
			styleBonusInt						+= 1;
		}
		int pt									= 0;
		foreach(string id in carRimSprites.preFillKeyList){
			if(ES2.Exists("defaultFile.txt?tag="+vehicleName+id+"Owned")){
				pt								+= 1;
				if(pt>=2){
					styleBonusInt				+= 1;
					break;
				}
			}
		}

		int pc									= 0;
		Google2u.Colors colorDB					= GameObject.Find("Data").GetComponent<Google2u.Colors>();
		foreach(string id in colorDB.rowNames){
			if(ES2.Exists("defaultFile.txt?tag="+vehicleName+id+"Owned")){
				pc								+= 1;
				if(pc>=2){
					styleBonusInt				+= 1;
					break;
				}
			}
		}

		int pcc									= 0;
		foreach(string id in colorDB.rowNames){
			if(ES2.Exists("defaultFile.txt?tag="+vehicleName+id+"CaliperOwned")){
				pcc								+= 1;
				if(pcc>=2){
					styleBonusInt				+= 1;
					break;
				}
			}
		}

		// prizeNumber counts the rows revealed so far and sets their timing; totalPrize sums their
		// amounts.
		int prizeNumber							= 0;
		int totalPrize							= 0;

		// The race prize is only paid on a win or a tie.
		int raceWinAmount						= (playerTime <= enemyTime) ? PlayMakerGlobals.Instance.Variables.FindFsmInt("RacePrize").Value : 0;
		Google2u.ResultScreenRewards resultRewardsDB = GameObject.Find("Data").GetComponent<Google2u.ResultScreenRewards>();

		// race win
		SetRow(racePrizeRow, true, raceWinAmount, ref prizeNumber, ref totalPrize);

		// perfect start
		bool perfectStart						= inputHandler.perfectStart;
		// A perfect start pays a flat reward. The rows after it scale their rewards by reaction
		// count, card points and style points.
		SetRow(perfectStartPrizeRow, true, 	perfectStart 					? resultRewardsDB.GetRow("cashPerPerfectStart")._Reward : 0, ref prizeNumber, ref totalPrize);

		// perfect reactions
		SetRow(perfectReactionPrizeRow, true,									inputHandler.perfectReactions					* resultRewardsDB.GetRow("cashPerPerfectReaction")._Reward, ref prizeNumber, ref totalPrize);

		// card bonus
		SetRow(cardBonusPrizeRow, true, 										cardPointsPlayerTotal							* resultRewardsDB.GetRow("cashPerCard")._Reward, ref prizeNumber, ref totalPrize);

		// style bonus
		SetRow(styleBonusPrizeRow, true, 										styleBonusInt									* resultRewardsDB.GetRow("cashPerVisual")._Reward, ref prizeNumber, ref totalPrize);

		// A stored reward end time later than the current Unix time in seconds means double
		// rewards are active.
		int startTimestamp						= FTUEHandler.Load("raceRewardEndTimestamp", 0);
		int endTimestamp						= (int)(System.DateTime.Now.ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;
		if(startTimestamp > endTimestamp){
			// This changes the multiplier on inputHandler itself, not a local copy.
			inputHandler.rewardMultiplier		*= 2;
		}

		// Floors the scaled total. Example: 1250 × 2 = 2500, or 1250 × 1.5 = 1875.
		totalPrize								= Mathf.FloorToInt(totalPrize*inputHandler.rewardMultiplier);

		// total prize
		SetRow(totalPrizeRow, true, totalPrize, ref prizeNumber, ref totalPrize);

		// If the third card slot holds a reward-multiplier card, that card shakes at 0.85 +
		// (prizeNumber−1)·0.425 s. With six rows this is 2.975 s, when the total row appears.
		if(playerCards[2].identifier == "rewardMultiplier1" || playerCards[2].identifier == "rewardMultiplier2" || playerCards[2].identifier == "rewardMultiplier3"){
			StartCoroutine(ShakeTransform((RectTransform)playerCards[2].transform, 0.85f+(prizeNumber-1)*0.425f));
		}

		// bronze keys
		keysPrizeRow.gameObject.SetActive(playerTime <= enemyTime);
		int keyReward							= (FTUEHandler.Load("ftue_state", 999) <= 4) ? 30 : 10;
		keysPrizeRow.priceText.text				= "+ "+keyReward+" x";
		keysPrizeRow.canvasGroup.alpha			= 0;
		keysPrizeRow.flareImage.color			= Color.white;
		if(playerTime <= enemyTime){
			// Keys are saved right away; DelayedMoneyGet later subtracts this reward back out to
			// get its count-up start value.
			int currentKeys						= ES2.Exists("defaultFile.txt?tag="+"bronzeKeys") ? ES2.Load<int>("defaultFile.txt?tag="+"bronzeKeys", setting) : 0;
			ES2.Save(currentKeys+keyReward, 	"defaultFile.txt?tag="+"bronzeKeys", setting);
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent (GameAnalyticsSDK.GAResourceFlowType.Source, "BronzeKeys", (float)keyReward, "Reward", "RaceFinish");

			// Appears together with the last revealed row, and its flare fades 0.25 s later.
			UIAnimation.AddAlphaAnimation(keysPrizeRow.canvasGroup, Time.time+0.85f+(prizeNumber-1)*0.425f, 0.25f, 1, EaseType.LinearEasing);
			UIAnimation.AddColorAnimation(keysPrizeRow.flareImage, Time.time+1.1f+(prizeNumber-1)*0.425f, 0.1f, new Color(1,1,1,0), EaseType.LinearEasing);

			// Tutorial steps move on by result: a win at state 4 or below goes to 5, a win at 9
			// goes to 10, and a loss at 5 goes to 6. Each change is reported with the old state
			// before it is saved.
			if(FTUEHandler.Load("ftue_state", 999) <= 4){
				FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load("ftue_state", 1), 5);
				FTUEHandler.Save("ftue_state", 5);
			}

			if(FTUEHandler.Load("ftue_state", 999) == 9){
				FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load("ftue_state", 1), 10);
				FTUEHandler.Save("ftue_state", 10);
			}
		} else {
			if(FTUEHandler.Load("ftue_state", 999) == 5){
				FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load("ftue_state", 1), 6);
				FTUEHandler.Save("ftue_state", 6);
			}
		}

		// double rewards
		doubleRewardsRow.canvasGroup.alpha			= 0;

		// The double-reward row is only faded in while the boost is active. Otherwise it stays at
		// the zero alpha set above.
		if(startTimestamp > endTimestamp){
			doubleRewardsRow.flareImage.color		= Color.white;
			UIAnimation.AddAlphaAnimation(doubleRewardsRow.canvasGroup, Time.time+0.85f+(prizeNumber-1)*0.425f, 0.25f, 1, EaseType.LinearEasing);
			UIAnimation.AddColorAnimation(doubleRewardsRow.flareImage, Time.time+1.1f+(prizeNumber-1)*0.425f, 0.1f, new Color(1,1,1,0), EaseType.LinearEasing);
		}

		// first win?
		if(FTUEHandler.Load("ftue_state", 999) == 18){
			// States 18 and 20 move on by one whatever the result.
			FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load("ftue_state", 1), 19);
			FTUEHandler.Save("ftue_state", 19);
		}

		// first purchase prompt
		if(FTUEHandler.Load("ftue_state", 999) == 20){
			FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load("ftue_state", 1), 21);
			FTUEHandler.Save("ftue_state", 21);
		}

		// update current cash
		int playerCashMoney						= ES2.Load<int>("defaultFile.txt?tag="+"playerCashMoney", setting);
		// Only half the total is credited, using integer division. Example: 1875 credits 937.
		ES2.Save(playerCashMoney +totalPrize/2, 	"defaultFile.txt?tag="+"playerCashMoney", setting);

		// update how much player has earned
		int playerCash							= (ES2.Exists("defaultFile.txt?tag=playerCashEarned") ? ES2.Load<int>("defaultFile.txt?tag=playerCashEarned", setting) : 0) + totalPrize/2;
		// Lifetime earnings also grow by the same half, and the achievements below check this
		// running value.
		ES2.Save(playerCash, "defaultFile.txt?tag=playerCashEarned", setting);
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent (GameAnalyticsSDK.GAResourceFlowType.Source, "Cash", totalPrize/2, "Reward", "RaceFinish");

		// achievements
		if(playerCash >= 100000)				{ SocialHandler.UnlockAchievement("IGotCashI"); }
		// The thresholds are 100,000, 500,000 and 1,000,000 lifetime cash.
		if(playerCash >= 500000)				{ SocialHandler.UnlockAchievement("IGotCashII"); }
		if(playerCash >= 1000000)				{ SocialHandler.UnlockAchievement("IGotCashIII");}

		// The count-up delay equals the reveal time of the last row. It starts from the cash
		// balance before this prize.
		StartCoroutine(DelayedMoneyGet(0.85f+(prizeNumber-1)*0.425f, playerCashMoney, totalPrize/2, playerTime <= enemyTime, keyReward));

		int moneyChange							= totalPrize/2;
		int newMoney							= playerCashMoney + moneyChange;
		string analyticID						= "CashEarn";
		Analytics.CustomEvent(analyticID, new Dictionary<string, object>{ { "change", moneyChange }, { "total", newMoney } });

		// The next button stays disabled until one of the delayed coroutines turns it back on.
		waitForPopup							= false;
		nextButton.enabled						= false;

		// tournament handling
		if(PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "Tournament"){
			// Records Win or Loss under the current stage (default 0), then moves the stage on by
			// one.
			int playerTournamentStage			= ES2.Exists("defaultFile.txt?tag="+"playerTournament"+tierNum+"Stage") ? ES2.Load<int>("defaultFile.txt?tag="+"playerTournament"+tierNum+"Stage", setting) : 0;
			ES2.Save((playerTime <= enemyTime) ? "Win" : "Loss",	"defaultFile.txt?tag="+"tournament"+tierNum+"Stage"+playerTournamentStage+"Result", setting);
			ES2.Save(playerTournamentStage+1,	"defaultFile.txt?tag="+"playerTournament"+tierNum+"Stage", setting);
			if(playerTime <= enemyTime){
				int prevRank					= ES2.Exists("defaultFile.txt?tag="+"playerTier"+tierNum+"CurrentRank") ? ES2.Load<int>("defaultFile.txt?tag="+"playerTier"+tierNum+"CurrentRank", setting) : 1;
				// Progress = (rank − 1 + new stage)/28. Example: rank 2 after stage 3 gives (1 +
				// 4)/28 ≈ 0.18.
				float progress					= (float)(prevRank-1+(playerTournamentStage+1))/(float)28;
				string tierProgress				= "TierProgress";
				Analytics.CustomEvent(tierProgress, new Dictionary<string, object>{ { "progress", progress }, { "tier", tierNum } });
			}
		} else if(playerTime <= enemyTime && PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "RankingRace"){
			// Ranking-race wins add experience. Level defaults to 1 and experience to 0.
			int playerLevel						= ES2.Exists("defaultFile.txt?tag="+"playerLevel") ? ES2.Load<int>("defaultFile.txt?tag="+"playerLevel", setting) : 1;
			int playerExperience				= ES2.Exists("defaultFile.txt?tag="+"playerExperience") ? ES2.Load<int>("defaultFile.txt?tag="+"playerExperience", setting) : 0;

			Google2u.ExperienceSettings		experienceSettingsDB = GameObject.Find("Data").GetComponent<Google2u.ExperienceSettings>();
			// Experience only grows while the level is below the number of rows in the experience
			// settings.
			if(playerLevel < experienceSettingsDB.rowNames.Length){
				playerExperience				+=1;

				Google2u.ExperienceSettingsRow	experienceSettingsRow = experienceSettingsDB.GetRow("level"+playerLevel);
				// On reaching the row's RaceWins the level rises, experience resets to 0 and a
				// popup is scheduled at 1.35 + prizeNumber·0.65 s.
				if(playerExperience>=experienceSettingsRow._RaceWins){
					playerLevel					+=1;
					StartCoroutine(DelayedExpPopupDisplay(1.35f+(prizeNumber+0)*0.65f, experienceSettingsRow._GoldReward, playerExperience-1, playerLevel, experienceSettingsRow));
					playerExperience			= 0;
					waitForPopup				= true;
				}
			}

			// Veteran achievements unlock at levels 10, 20 and 30.
			if(playerLevel >= 10){
				SocialHandler.UnlockAchievement("VeteranI");
			}
			if(playerLevel >= 20){
				SocialHandler.UnlockAchievement("VeteranII");
			}
			if(playerLevel >= 30){
				SocialHandler.UnlockAchievement("VeteranIII");
			}

			ES2.Save(playerLevel,		"defaultFile.txt?tag="+"playerLevel", setting);
			ES2.Save(playerExperience,	"defaultFile.txt?tag="+"playerExperience", setting);

			int prevRank						= ES2.Exists("defaultFile.txt?tag="+"playerTier"+tierNum+"CurrentRank") ? ES2.Load<int>("defaultFile.txt?tag="+"playerTier"+tierNum+"CurrentRank", setting) : 1;
			string analyticRankingWinID			= "RankingRaceWin";
			Analytics.CustomEvent(analyticRankingWinID, new Dictionary<string, object>{ { "rank", prevRank }, { "tier", tierNum } });

			// send tier progress
			int cs								= ES2.Exists("defaultFile.txt?tag="+"playerTournament"+tierNum+"Stage") ? ES2.Load<int>("defaultFile.txt?tag="+"playerTournament"+tierNum+"Stage", setting) : 0;
			// Unlike the tournament branch, this uses the stored stage without adding one.
			float progress						= (float)(prevRank-1+(cs))/(float)28;
			string tierProgress					= "TierProgress";
			Analytics.CustomEvent(tierProgress, new Dictionary<string, object>{ { "progress", progress }, { "tier", tierNum } });

			// Analytics
			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent (GameAnalyticsSDK.GAProgressionStatus.Complete, "Tier"+tierNum, "RankingRace"+prevRank);
		}
	}

	/// <summary>
	/// After the delay, animates the experience bar to xp/RaceWins, opens the level popup, and
	/// enables the next button half a second later.
	/// </summary>
	IEnumerator DelayedExpPopupDisplay(float delay, int gold, int xp, int lvl, Google2u.ExperienceSettingsRow row){
		yield return new WaitForSeconds(delay);

		UIAnimation.AddAnchor(expBarRectTransform, 0.2f, Vector2.zero, new Vector2((float)xp/(float)row._RaceWins, 1), EaseType.AppleEasing);
		PopupHandler.singleton.experienceLevelPopup.Display(gold, xp, lvl, row, gameObject);

		yield return new WaitForSeconds(0.5f);
		nextButton.enabled = true;
	}

	/// <summary>
	/// Waits 0.85 s, then the remaining delay, so the flare fires at the full delay. Example: 2.975
	/// s gives the prize sound at 0.85 s and the flare at 2.975 s.
	/// </summary>
	IEnumerator DelayedMoneyGet(float delay, int startvalue, int change, bool won, int keyReward){
		yield return new WaitForSeconds(0.85f);

		delay							-= 0.85f;
		AudioSystem.Play("resultScreenPrizePopup");

		yield return new WaitForSeconds(delay);
		PlayMakerFSM.BroadcastEvent("SHOWCASHFLARE");

		float t							= 0f;
		AudioSystem.Play("moneyGain");

		ES2Settings setting				= new ES2Settings();
		setting.encrypt					= true;
		setting.encryptionPassword		= "ENCRYPTION_PASSWORD";

		int keyGet						= won ? keyReward : 0;
		// The bronze keys were already saved with the reward added, so it is subtracted here to
		// count up from the old value; a missing entry starts at 0.
		int startkeys					= ES2.Exists("defaultFile.txt?tag="+"bronzeKeys") ? ES2.Load<int>("defaultFile.txt?tag="+"bronzeKeys", setting) - keyGet : 0;

		bool mpRace						= PlayMakerGlobals.Instance.Variables.FindFsmString ("RaceType").Value == "Multiplayer";
		int startRP						= 0;
		// On a multiplayer win, RP from the active race settings is added to both the current
		// season's total and the overall total before the count-up.
		int changeRP					= won ? FTUEHandler.Load("activeMultiplayerRaceSettingsRPGain", 0) : 0;
		if(mpRace){
			startRP						= FTUEHandler.Load("playerSeason"+FirebaseHandler.ThisSeasonInfo.seasonNumber+"RP", 0);
			FTUEHandler.Save("playerSeason"+FirebaseHandler.ThisSeasonInfo.seasonNumber+"RP", startRP + changeRP);
			FTUEHandler.Save("playerTotalRP", FTUEHandler.Load("playerTotalRP", 0) + changeRP);

			GameSparksManager.SendRPUpdate(won);
		}

		// t grows 4 per second, so the count-up takes about 0.25 s. Example: start 5000, change
		// 937, t = 0.5 shows 5,468.
		while(t<1f){
			playerMoney.text		= string.Format("{0:n0}", Mathf.Floor(startvalue + change*t));
			bronzeKeysText.text		= Mathf.FloorToInt(startkeys + keyGet*t).ToString();
			if(mpRace){
				rpText.text			= "<b>+</b>"+Mathf.FloorToInt(startRP + changeRP*t).ToString();
			}
			t += Time.deltaTime * 4f;
			yield return null;
		}

		// Writes the exact end values, because the loop can stop before t reaches exactly 1.
		playerMoney.text			= string.Format("{0:n0}", startvalue + change);
		bronzeKeysText.text			= Mathf.FloorToInt(startkeys + keyGet).ToString();
		if(mpRace){
			rpText.text				= "<b>+</b>"+Mathf.FloorToInt(startRP + changeRP).ToString();
		}

		PlayMakerFSM.BroadcastEvent("RELOADTOPUI");
		yield return new WaitForSeconds(0.5f);
		// Skipped when a level popup is pending, since DelayedExpPopupDisplay enables the button
		// instead.
		if(!waitForPopup){
			nextButton.enabled = true;
		}
	}

	IEnumerator _TakeScreenshot() {
		// Waiting for the end of the frame lets the capture include the fully rendered screen. The
		// fixed path means each capture replaces the last one.
		yield return new WaitForEndOfFrame();
		Application.CaptureScreenshot(Application.persistentDataPath + "/latestFinishStats.png");
    }

	public void TakeScreenshot(){
		StartCoroutine (_TakeScreenshot());
	}

	/// <summary>
	/// When shown, the row fades in at 0.85 + number·0.425 s and its flare fades 0.25 s later. Then
	/// the counter and the running total both grow. Example: number 2 fades in at 1.7 s and flares
	/// at 1.95 s.
	/// </summary>
	void SetRow(StatsPrizeRow row, bool display, int prizeAmount, ref int number, ref int totalPrize){
		row.gameObject.SetActive(display); // race win prize
		if(display){
			row.priceText.text					= string.Format("{0:n0}", prizeAmount);
			row.canvasGroup.alpha				= 0;
			row.flareImage.color				= Color.white;
			UIAnimation.AddAlphaAnimation(row.canvasGroup, Time.time+0.85f+(number)*0.425f, 0.25f, 1, EaseType.LinearEasing);
			UIAnimation.AddColorAnimation(row.flareImage, Time.time+1.1f+(number)*0.425f, 0.1f, new Color(1,1,1,0), EaseType.LinearEasing);
			number += 1;
			totalPrize += prizeAmount;
		}
	}
}
