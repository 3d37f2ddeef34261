/*
 * Runs the tournament bracket screen for the player's current tier. On first entry for a tier,
 * Start builds an eight-slot quarter-final bracket and saves it with encrypted ES2 saves. It then
 * fills the rows, reveals later rounds according to the saved stage, reads the last race result
 * and sets buttons, popups and the next opponent's PlayMaker globals. The coroutines below play
 * the result animations and popups. ShowNextMessage either continues after a win or clears the
 * tier's tournament keys and sends SHOWGARAGE after a loss. blockerObject is switched on in Start
 * and is turned off only in ShowNextMessage at stage 0 or at the end of _DelayedMessageDisplay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Google2u;

public class TournamentHandler : MonoBehaviour {

	public GameObject previousButtonObject;
	public GameObject nextButtonObject;
	public GameObject raceButtonObject;

	public TournamentEntry[] quaterFinalEntries;
	public TournamentEntry[] semiFinalEntries;
	public TournamentEntry[] finalEntries;

	public Text trophyText;
	public Text priceText;

	/// <summary>
	/// Encryption password for every ES2 load and save here, so these keys can only be read back
	/// with the same value.
	/// </summary>
	public string password;

    /// <summary>
    /// Start leaves this field as set; _DelayedMessageDisplay overwrites it with the TopBar
    /// progress fill before animating it.
    /// </summary>
    public RectTransform expBarRectTransform;

    /// <summary>
    /// Prefab that ShowTag instantiates under a loser mark when the mark is revealed with
    /// animation.
    /// </summary>
    public GameObject loserParticles;

    public GameObject blockerObject;

    public Image flagImage;

    /// <summary>
    /// Indexed by tier minus one, so tier 1 uses element 0.
    /// </summary>
    public Sprite[] flags;

    GameObject dataObject;
    /// <summary>
    /// The PlayMakerHashTableProxy on the Data object whose referenceName is "tournamentAvatars".
    /// It maps avatar keys to sprites.
    /// </summary>
    PlayMakerHashTableProxy avatarTable;

    int currentTier;
    /// <summary>
    /// Number of races won in this tier's tournament: 0 before the quarter-final, 1 before the
    /// semi-final, 2 before the final, and 3 once the final is won. A value of -1 means no stage
    /// key was saved.
    /// </summary>
    int currentStage;

    /// <summary>
    /// These values serve both as saved bracket slot values and as the _Position looked up in the
    /// Opponents table. Slot value 0 always means the player.
    /// </summary>
    const int BOSS1ID = 22;
    const int BOSS2ID = 23;
    const int BOSS3ID = 24;

    /// <summary>
    /// Does a linear scan over every Opponents row and returns the first row whose _Position and
    /// _Tier both match. Returns null when no row matches.
    /// </summary>
    OpponentsRow GetOpponentFromPosition(int position){
        Opponents tournamentOpponents = dataObject.GetComponent<Opponents>();
        foreach (string rowName in tournamentOpponents.rowNames) {
            OpponentsRow row = tournamentOpponents.GetRow(rowName);
            if (row._Position == position && row._Tier == currentTier){
                return row;
            }
        }
        return null;
    }

    /// <summary>
    /// Keeps shortening the name by one more character each frame until the text fits in 190 units.
    /// This covers cases where preferredWidth stays the same within one frame. Each step keeps the
    /// first Length - currentCut characters and appends "..", so currentCut must stay below the
    /// name length.
    /// </summary>
    private IEnumerator FramewiseDelay(Text txt, string nameString, int currentCut)
	{
		while(txt.preferredWidth > 190f)
		{
			txt.text = nameString.Substring(0, nameString.Length - currentCut) + "..";
			currentCut ++;
			yield return null; // wait one frame
		}
		yield break;
	}

    /// <summary>
    /// Writes a name and avatar into one bracket row, where position 0 or lower is the player and
    /// any other value is an opponent slot value. Names wider than 190 units are shortened to a
    /// prefix plus "..". When display is false, the row keeps its content but gets alpha 0, so
    /// _ShowNextStageAvatars can fade it in later.
    /// </summary>
    void SetRow(TournamentEntry entry, int position, bool display)
	{
		// 0 is the player
		if (position <= 0){
			string nameString = PlayMakerGlobals.Instance.Variables.FindFsmString("PlayerName").Value;
			entry.nameText.text = nameString;

            // A saved profile picture goes on innerAvatar, with the pivot at the sprite centre.
            // Without one, innerAvatar keeps whatever state it had.
            if (ES2.Exists("FBProfilePic.png")){
                Texture2D texture = ES2.LoadImage("FBProfilePic.png");
                entry.innerAvatar.sprite =  Sprite.Create(texture, new Rect( 0, 0, texture.width, texture.height), Vector2.one/2 );
                entry.innerAvatar.gameObject.SetActive(true);
            }

            float textSize = 0f;
			int currentCut = 2;
			// Trims synchronously while preferredWidth keeps changing. The first pass at cut 2
			// turns "ABCDEFGHIJ" into "ABCDEFGH..", the next into "ABCDEFG..". If the width stops
			// changing while still too wide, the coroutine continues the trimming on later frames.
			while (entry.nameText.preferredWidth > 190f && textSize != entry.nameText.preferredWidth)
			{
				textSize = entry.nameText.preferredWidth;
				entry.nameText.text = nameString.Substring(0, nameString.Length - currentCut) + "..";
				currentCut ++;
			}

			if (entry.nameText.preferredWidth > 190f)
			{
				StartCoroutine(FramewiseDelay(entry.nameText, nameString, currentCut));
			}
		}
		// All other rows are opponents
		else {
			// A position with no matching row for the current tier gives null here, and the
			// dereference below then fails.
			OpponentsRow row = GetOpponentFromPosition(position);
			entry.nameText.text = row._Name;

			string nameString = row._Name;
			float textSize = 0f;
			int currentCut = 2;
			while (entry.nameText.preferredWidth > 190f && textSize != entry.nameText.preferredWidth)
			{
				textSize = entry.nameText.preferredWidth;
				entry.nameText.text = nameString.Substring(0, nameString.Length - currentCut) + "..";
				currentCut ++;
			}

			if (entry.nameText.preferredWidth > 190f)
			{
				StartCoroutine(FramewiseDelay(entry.nameText, nameString, currentCut));
			}

			// Avatar sprites are looked up by the row's _Avatar key in the tournamentAvatars
			// table.
			entry.avatar.sprite = (Sprite) avatarTable.hashTable[row._Avatar];
		}

		if (!display)
		{
			// Only alpha is zeroed, so the name keeps its tint for the later fade-in. The avatar
			// is set to transparent white.
			entry.nameText.color = new Color(entry.nameText.color.r, entry.nameText.color.g, entry.nameText.color.b, 0);
			entry.avatar.color = new Color(1, 1, 1, 0);

			if (position <= 0)
				return;

			OpponentsRow row = GetOpponentFromPosition(position);
			entry.avatar.sprite = (Sprite) avatarTable.hashTable[row._Avatar];
		}
	}

    /// <summary>
    /// Finds the Opponents row name for a row object by reference equality, scanning all rows.
    /// Returns null if the row is not in the table.
    /// </summary>
    string GetRowID(OpponentsRow row){
        Opponents tournamentOpponents = dataObject.GetComponent<Opponents>();
        foreach (string rowName in tournamentOpponents.rowNames) {
            OpponentsRow candidate = tournamentOpponents.GetRow(rowName);
            if (row == candidate){
                return rowName;
            }
        }
        return null;
    }

    /// <summary>
    /// Reveals a loser mark. When animated, the mark starts 50 units left and transparent, then
    /// after a 0.5 s delay slides to its anchor and fades in over 0.4 s. A particle instance is
    /// parented to the mark, pushed 150 units toward the camera, and given a z scale equal to the x
    /// scale of the mark's grandparent. The object must have a CanvasGroup and a RectTransform.
    /// </summary>
    void ShowTag(GameObject obj, bool animated = true){
        obj.SetActive(true);
        RectTransform rect = (RectTransform) obj.transform;
        CanvasGroup cg = obj.GetComponent<CanvasGroup>();

        if (animated){
            rect.anchoredPosition = new Vector2(-50, 0);

            UIAnimation.AddPosition(rect, Time.time + 0.5f, 0.4f, Vector2.zero,  EaseType.CubicOutEasing);

            cg.alpha = 0;

            UIAnimation.AddAlphaAnimation(cg, Time.time + 0.5f, 0.4f, 1,  EaseType.LinearEasing);

            GameObject particle = Instantiate(loserParticles);
            particle.transform.SetParent(obj.transform, false);
            particle.transform.localPosition = new Vector3(0f, 0f, -150f);
            particle.transform.localScale = new Vector3(1f, 1f, obj.transform.parent.parent.localScale.x);
        } else {
            rect.anchoredPosition = Vector2.zero;
            cg.alpha = 1;
        }
    }

    void Start(){
        // Every ES2 load and save below passes these encrypted settings. The Exists checks are
        // made without them.
        ES2Settings settings = new ES2Settings();
        settings.encrypt = true;
        settings.encryptionPassword = password;

        blockerObject.SetActive(true);

        dataObject = GameObject.Find("Data");

        string tag = "defaultFile.txt?tag=";
        // With no saved tier this defaults to tier 1. With no stage key, currentStage is -1 until
        // bracket generation sets it to 0.
        currentTier = ES2.Exists(tag + "playerCurrentTier") ? ES2.Load<int>(tag + "playerCurrentTier", settings) : 1;
        currentStage =  ES2.Exists(tag + "playerTournament" + currentTier + "Stage") ? ES2.Load<int>(tag + "playerTournament" + currentTier + "Stage", settings) : -1;

        string generatedTag = tag + "generatedTournamentTier" + currentTier;

        PlayMakerHashTableProxy[] arr = dataObject.GetComponents<PlayMakerHashTableProxy>();

        GameModeSettings gameSettings = dataObject.GetComponent<GameModeSettings>();
        int tournamentPrize = gameSettings.GetRow("tournamentTier" + currentTier + "PrizeReward")._Value;
        // The "N0" format groups thousands with no decimals, for example 25000 shows as "25,000"
        // under an invariant-style culture.
        priceText.text = tournamentPrize.ToString("N0") + "";

        foreach (PlayMakerHashTableProxy table in arr){
            if (table.referenceName == "tournamentAvatars"){
                avatarTable = table;
                break;
            }
        }


        // Builds a new bracket only when this tier's generated flag is missing. After a loss, that
        // flag is deleted, so the next visit starts a fresh bracket at stage 0.
        if (!ES2.Exists(tag + "generatedTournamentTier" + currentTier)){
            ES2.Save(true, tag + "generatedTournamentTier" + currentTier, settings);
            ES2.Save(0,    tag + "playerTournament" + currentTier + "Stage",   settings);

            currentStage = 0;

            // The constructor argument is only a capacity. The loop fills the pool with opponent
            // values 1 to 21, leaving out all three bosses.
            List<int> remainingOpponents = new List<int>(BOSS1ID);

            for (int i = 1; i < BOSS3ID; i++){
                if (i != BOSS1ID && i != BOSS2ID)
                    remainingOpponents.Add(i);
            }

            // Quarter-final pairs are slots 1-2, 3-4, 5-6 and 7-8. The player meets boss 1, a
            // random opponent meets boss 2, boss 3 meets a random opponent, and the last two slots
            // are random. Each random draw is removed from the pool, so no opponent appears twice.
            ES2.Save(0, generatedTag + "QuaterFinal1", settings);
            ES2.Save(BOSS1ID, generatedTag + "QuaterFinal2", settings);

            // random
            int num = UnityEngine.Random.Range(0, remainingOpponents.Count);
            ES2.Save(remainingOpponents[num], generatedTag + "QuaterFinal3", settings);
            remainingOpponents.RemoveAt(num);

            ES2.Save(BOSS2ID, generatedTag + "QuaterFinal4", settings);
            ES2.Save(BOSS3ID, generatedTag + "QuaterFinal5", settings);

            // random
            num = UnityEngine.Random.Range(0, remainingOpponents.Count);
            ES2.Save(remainingOpponents[num], generatedTag + "QuaterFinal6", settings);
            remainingOpponents.RemoveAt(num);

            // random
            num = UnityEngine.Random.Range(0, remainingOpponents.Count);
            ES2.Save(remainingOpponents[num], generatedTag + "QuaterFinal7", settings);
            remainingOpponents.RemoveAt(num);

            // random
            num = UnityEngine.Random.Range(0, remainingOpponents.Count);
            ES2.Save(remainingOpponents[num], generatedTag + "QuaterFinal8", settings);
            remainingOpponents.RemoveAt(num);

            // The semi-finals are fixed to the player against boss 2 and boss 3 against the slot-7
            // winner, so the slot-3, slot-6 and slot-8 entrants always lose. The final is always
            // the player against boss 3.
            ES2.Save(0, generatedTag + "SemiFinal1", settings);
            ES2.Save(BOSS2ID, generatedTag + "SemiFinal2", settings);
            ES2.Save(BOSS3ID, generatedTag + "SemiFinal3", settings);
            ES2.Save(ES2.Load<int>(generatedTag + "QuaterFinal7", settings), generatedTag + "SemiFinal4", settings);

            ES2.Save(0, generatedTag + "Final1", settings);
            ES2.Save(BOSS3ID, generatedTag + "Final2", settings);
        }

        // Quarter-finals are always drawn fully visible. Later rounds depend on the stage.
        for (int i = 0; i < 8; i++){
            SetRow(quaterFinalEntries[i], ES2.Load<int>(generatedTag + "QuaterFinal" + (i+1), settings), true);
        }

        Sprite defaultPortrait = (Sprite) avatarTable._hashTable["default"];
        Sprite bossPortrait = null;

        OpponentsRow nextOpponent;

		// For stage 1 or later, the losers of the other three quarter-finals get their marks
		// without animation. Boss 1's mark is added here only once the animated reveal for that
		// stage has already happened, at stage 2 or later.
		if (currentStage > 0)
		{
			ShowTag(quaterFinalEntries[2].loserMark, false);
			ShowTag(quaterFinalEntries[5].loserMark, false);
			ShowTag(quaterFinalEntries[7].loserMark, false);
			if (currentStage > 1)
				ShowTag(quaterFinalEntries[1].loserMark, false);

			for (int i = 0; i < 4; i++)
			{
				SetRow(semiFinalEntries[i], ES2.Load<int>(generatedTag + "SemiFinal" + (i+1), settings), currentStage > 1);

				// Rounds reached at this exact stage are laid out hidden and offset: semis go left
				// or right by 50 and to y -20 or -120. _ShowNextStageAvatars later slides them in.
				if (currentStage <= 1)
				{
					semiFinalEntries[i].avatar.rectTransform.anchoredPosition = new Vector2(i < 2 ? -50 : 50, i%2 == 0 ? -20 : -120);
				}
			}

			if (currentStage > 1)
			{
				ShowTag(semiFinalEntries[3].loserMark, false);
                // The next race is chosen by stage: boss 1 at stage 0, boss 2 at stage 1, and boss
                // 3 at stage 2 or later.
                nextOpponent = GetOpponentFromPosition(BOSS3ID);
				if (currentStage > 2)
					ShowTag(semiFinalEntries[1].loserMark, false);

				for (int i = 0; i < 2; i++)
				{
					SetRow(finalEntries[i], ES2.Load<int>(generatedTag + "Final" + (i+1), settings), currentStage > 2);

					if (currentStage <= 2)
					{
						finalEntries[i].avatar.rectTransform.anchoredPosition = new Vector2(i == 0 ? -50 : 50, -20);
					}
				}
			}
			else {
                nextOpponent = GetOpponentFromPosition(BOSS2ID);
				for (int i = 0; i < 2; i++)
				{
					// Rounds not yet reached show "..." with a fully transparent avatar.
					finalEntries[i].nameText.text = "...";
					finalEntries[i].avatar.color = Color.clear;
				}
			}
		}
		else {
            nextOpponent = GetOpponentFromPosition(BOSS1ID);

			for (int i = 0; i < 4; i++)
			{
				semiFinalEntries[i].nameText.text = "...";
				semiFinalEntries[i].avatar.color = Color.clear;
			}

			for (int i = 0; i < 2; i++)
			{
				finalEntries[i].nameText.text = "...";
				finalEntries[i].avatar.color = Color.clear;
			}
		}

        flagImage.sprite = flags[currentTier-1];

		// display results
		string result = "Pre";
		if (currentStage > 0)
			result = ES2.Load<string>("defaultFile.txt?tag=tournament" + currentTier + "Stage" + (currentStage-1) + "Result", settings);

		Debug.Log("tournament" + currentTier + "Stage" + (currentStage-1) + "Result = " + result);

		// Winning the final: the previous button is disabled and dimmed, the next button replaces
		// the race button, and the unlocked tier is raised. With 2 unlocked in tier 2, max(2,3) =
		// 3. In tier 5, min(6,5) keeps it at 5.
		if (result == "Win" && currentStage == 3)
		{
			previousButtonObject.GetComponent<Button>().interactable = false;

			foreach (Transform child in previousButtonObject.transform)
			{
				child.GetComponent<Graphic>().color = new Color(1, 1, 1, 0.6f);
			}

			nextButtonObject.SetActive(true);
			raceButtonObject.SetActive(false);
            FTUEHandler.Save("wonTournament" + currentTier, true);
            ES2.Save(Mathf.Min(Mathf.Max(ES2.Load<int>("defaultFile.txt?tag=playerUnlockedTier", settings), currentTier+1), 5), "defaultFile.txt?tag=playerUnlockedTier", settings);


            int ttier = currentTier+1;
			Analytics.CustomEvent("TierUnlock", new Dictionary<string, object>
            {
                { "tier", ttier }
            });

            SocialHandler.UnlockAchievement("CompleteTier" + currentTier);
		}
		else {
			nextButtonObject.SetActive(false);
			raceButtonObject.SetActive(true);
		}

		if (result == "Loss")
		{
			// After a loss, the race button is disabled, its children are dimmed to 60% alpha, and
			// the generated flag is removed so the bracket is rebuilt on the next visit.
			raceButtonObject.GetComponent<Button>().interactable = false;

			foreach (Transform child in raceButtonObject.transform)
			{
				child.GetComponent<Graphic>().color = new Color(1, 1, 1, 0.6f);
			}

			ES2.Delete(tag + "generatedTournamentTier" + currentTier, settings);
			StartCoroutine(_LossMessageDisplay());
		}
		else {
            if (result == "Pre"){
                // Stage 0 shows the pre-race popup directly. Mathf.Max(1, currentStage) maps stage
                // 0 to race 1 in the popup keys.
                PopupHandler.singleton.generalPopup.Display((Sprite) avatarTable._hashTable["tier" + currentTier + "boss" + Mathf.Max(1, currentStage) + "Large"],
                                                            "tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "Name",
                                                            "tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "Title",
                                                            "tournamentRace" + Mathf.Max(1, currentStage) + "Title",
                                                            "tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + result + "Content",
                                                            "tournamentPrePopupButton",gameObject);
                AudioSystem.Play("characterPopup");
            } else {
                StartCoroutine(_WinMessageDisplay());
            }

			// Hands the chosen opponent's identity, car setup and upgrades to PlayMaker globals,
			// then enables the OpponentSpawn FSM that uses them. After a final win at stage 3,
			// this still runs with boss 3 as the opponent.
			PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentName").Value = GetRowID(nextOpponent);

			PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCar").Value = nextOpponent._Vehicle;
			PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentRims").Value = nextOpponent._Rims;
			PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentColor").Value = nextOpponent._PrimaryPaint;
			PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentCaliperColor").Value = nextOpponent._CaliperPaint;
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value = nextOpponent._Skill;
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeEngine").Value = nextOpponent._EngineUpgrade;
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeExhaust").Value = nextOpponent._ExhaustUpgrade;
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeGearbox").Value = nextOpponent._GearboxUpgrade;
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTires").Value = nextOpponent._TiresUpgrade;
			PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentUpgradeTurbo").Value = nextOpponent._TurboUpgrade;
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentHeight").Value = nextOpponent._RideHeight;
            PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value = nextOpponent._Name;

            // The tier prize is only paid on the final race, which is stage 2.
            PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value = currentStage == 2 ? tournamentPrize : 0;

            GameObject fsmObj = GameObject.Find("FSM");
            PlayMakerFSM[] fsms = fsmObj.GetComponents<PlayMakerFSM>();

            foreach (PlayMakerFSM fsm in fsms){
                if (fsm.FsmName == "OpponentSpawn"){
                    fsm.enabled = true;
                }
            }
		}
	}

	/// <summary>
	/// Animates the round that becomes visible at the current stage. At stage 1, the four semi
	/// avatars slide to (0,-70) and fade to white. At stage 2, the two final avatars slide to
	/// (0,-45) and (0,-70). In both cases each flare brightens over 0.3 s and fades out from 0.55 s
	/// over 0.2 s. Other stages do nothing.
	/// </summary>
	void _ShowNextStageAvatars()
	{
		if (currentStage > 0)
		{
			if (currentStage == 1)
			{
				for (int i = 0; i < 4; i++)
				{
					UIAnimation.AddPosition(semiFinalEntries[i].avatar.rectTransform, Time.time + 0.25f, 0.5f, new Vector2(0f, -70f), EaseType.QuintOutEasing);
					UIAnimation.AddColorAnimation(semiFinalEntries[i].nameText, Time.time + 0.25f, 0.5f, Color.white, EaseType.LinearEasing);
					UIAnimation.AddColorAnimation(semiFinalEntries[i].avatar, Time.time + 0.25f, 0.5f, Color.white, EaseType.LinearEasing);

					UIAnimation.AddColorAnimation(semiFinalEntries[i].flareImage, Time.time + 0.25f, 0.3f, Color.white, EaseType.LinearEasing);
                    UIAnimation.AddColorAnimation(semiFinalEntries[i].flareImage, Time.time + 0.55f, 0.2f, new Color(1f, 1f, 1f, 0f), EaseType.LinearEasing);
				}
			}

			if (currentStage > 1)
			{
				if (currentStage == 2)
				{
					for (int i = 0; i < 2; i++)
					{
						UIAnimation.AddPosition(finalEntries[i].avatar.rectTransform, Time.time + 0.25f, 0.5f, new Vector2(0f, i == 0 ? -45f : -70f), EaseType.QuintOutEasing);
						UIAnimation.AddColorAnimation(finalEntries[i].nameText, Time.time + 0.25f, 0.5f, Color.white, EaseType.LinearEasing);
						UIAnimation.AddColorAnimation(finalEntries[i].avatar, Time.time + 0.25f, 0.5f, Color.white, EaseType.LinearEasing);

						UIAnimation.AddColorAnimation(finalEntries[i].flareImage, Time.time + 0.25f, 0.3f, Color.white, EaseType.LinearEasing);
						UIAnimation.AddColorAnimation(finalEntries[i].flareImage, Time.time + 0.55f, 0.2f, new Color(1f, 1f, 1f, 0f), EaseType.LinearEasing);
					}
				}
			}
		}
	}

	/// <summary>
	/// Animates the loser mark for the race just finished, chosen by stage: quarter-final (1),
	/// semi-final (2) or final (3 or later). If the player won, the opponent's row, index 1, gets
	/// the mark. Otherwise the player's row, index 0, gets it. At stage 1, the final rows are also
	/// reset to "..." placeholders.
	/// </summary>
	void _ShowLoserTags(bool playerWon)
	{
		if (currentStage > 0)
		{
			if (currentStage == 1)
			{
				if (playerWon || currentStage > 1)
					ShowTag(quaterFinalEntries[1].loserMark, true);
				else
					ShowTag(quaterFinalEntries[0].loserMark, true);
			}

			if (currentStage > 1)
			{
				if (currentStage == 2)
				{
					if (playerWon || currentStage > 2)
						ShowTag(semiFinalEntries[1].loserMark, true);
					else
						ShowTag(semiFinalEntries[0].loserMark, true);
				}

				if (currentStage > 2)
				{
					if (playerWon || currentStage > 3)
						ShowTag(finalEntries[1].loserMark, true);
					else
						ShowTag(finalEntries[0].loserMark, true);
				}
			}
			else {
				for (int i = 0; i < 2; i++)
				{
					finalEntries[i].nameText.text = "...";
					finalEntries[i].avatar.color = Color.clear;
				}
			}
		}
	}

	/// <summary>
	/// Runs after a loss: waits 0.25 s, marks the player's row as loser, waits 1 s, then shows the
	/// race's loss popup.
	/// </summary>
	IEnumerator _LossMessageDisplay() {
		yield return new WaitForSeconds(0.25f);
		_ShowLoserTags(false);
		yield return new WaitForSeconds(1.0f);
		AudioSystem.Play("characterPopup");
		PopupHandler.singleton.generalPopup.Display((Sprite) avatarTable._hashTable["tier" + currentTier + "boss" + Mathf.Max(1, currentStage) + "Large"],
                                                    "tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "Name",
													"tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "Title",
													"tournamentRace" + Mathf.Max(1, currentStage) + "Title",
													"tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "LossContent",
                                                    "tournamentLossPopupButton", gameObject);
	}

	/// <summary>
	/// Runs after a win: waits 0.25 s, marks the opponent as loser, waits 1 s, then shows the
	/// race's win popup.
	/// </summary>
	IEnumerator _WinMessageDisplay() {
		yield return new WaitForSeconds(0.25f);
		_ShowLoserTags(true);
		yield return new WaitForSeconds(1.0f);
		AudioSystem.Play("characterPopup");
		PopupHandler.singleton.generalPopup.Display((Sprite) avatarTable._hashTable["tier" + currentTier + "boss" + Mathf.Max(1, currentStage) + "Large"],
                                                    "tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "Name",
													"tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "Title",
													"tournamentRace" + Mathf.Max(1, currentStage) + "Title",
													"tournamentTier" + currentTier + "Race" + Mathf.Max(1, currentStage) + "WinContent",
                                                    "tournamentWinPopupButton", gameObject);
	}

	/// <summary>
	/// Continues after the win popup. It waits 0.5 s, animates the newly revealed round, and waits
	/// 1.25 s. Then it shows the next race's pre-race popup, or after the final grants a level-up.
	/// It clears the blocker 0.5 s later.
	/// </summary>
	IEnumerator _DelayedMessageDisplay(bool playerWon) {
		yield return new WaitForSeconds(0.5f);

		_ShowNextStageAvatars();

		yield return new WaitForSeconds(1.25f);

		if (playerWon && currentStage < 3){
            AudioSystem.Play("characterPopup");
            PopupHandler.singleton.generalPopup.Display((Sprite) avatarTable._hashTable["tier" + currentTier + "boss" + (currentStage+1) + "Large"],
                                                        "tournamentTier" + currentTier + "Race" + (currentStage+1) + "Name",
                                                        "tournamentTier" + currentTier + "Race" + (currentStage+1) + "Title",
                                                        "tournamentRace" + (currentStage+1) + "Title",
                                                        "tournamentTier" + currentTier + "Race" + (currentStage+1) + "PreContent",
                                                        "tournamentPrePopupButton",gameObject);
		} else if (playerWon && currentStage >= 3) {
            // Winning the final grants one level. The current level's row supplies the gold
            // reward, the experience bar is animated, and experience resets to 0. No level is
            // granted once level reaches the number of experience rows.
            ES2Settings settings = new ES2Settings();
            settings.encrypt = true;
            settings.encryptionPassword = password;

            int level = ES2.Exists("defaultFile.txt?tag=playerLevel") ? ES2.Load<int>("defaultFile.txt?tag=playerLevel", settings) : 1;
            int xp    = ES2.Exists("defaultFile.txt?tag=playerExperience") ? ES2.Load<int>("defaultFile.txt?tag=playerExperience", settings) : 0;

            ExperienceSettings exp = GameObject.Find("Data").GetComponent<ExperienceSettings>();

            if (level < exp.rowNames.Length){
                ExperienceSettingsRow row = exp.GetRow("level" + level);
                level++;

                Transform top = transform.parent.Find("TopBar");
                expBarRectTransform = top.Find("Health/Progress/ProgressBarPadding/ProgressBarFill").GetComponent<RectTransform>();

                UIAnimation.AddAnchor(expBarRectTransform, 0.2f, Vector2.zero, Vector2.one, EaseType.AppleEasing);

                // beaten ttier, play the levelup immediately
                PopupHandler.singleton.experienceLevelPopup.Display(row._GoldReward, xp, level, row, gameObject);

                xp = 0;
            }

            // The thresholds are checked independently, so a level of 30 or more requests all
            // three achievements each time.
            if (level >= 10){
                SocialHandler.UnlockAchievement("VeteranI");
            }

            if (level >= 20){
                SocialHandler.UnlockAchievement("VeteranII");
            }

            if (level >= 30){
                SocialHandler.UnlockAchievement("VeteranIII");
            }

            ES2.Save(level, "defaultFile.txt?tag=playerLevel", settings);
            ES2.Save(xp, "defaultFile.txt?tag=playerExperience", settings);
		}

        yield return new WaitForSeconds(0.5f);
        blockerObject.SetActive(false);
	}

	/// <summary>
	/// Acts only after at least one race. A win moves on through _DelayedMessageDisplay. A loss
	/// deletes the tier's stage and generated keys and sends SHOWGARAGE to each PlayMakerFSM on
	/// this object. At stage 0 or below, it only releases the blocker.
	/// </summary>
	public void ShowNextMessage()
	{
        if (currentStage > 0){
            ES2Settings settings = new ES2Settings();
            settings.encrypt = true;
            settings.encryptionPassword = password;

            bool playerWon = ES2.Load<string>("defaultFile.txt?tag=tournament" + currentTier + "Stage" + (currentStage-1) + "Result", settings) == "Win";
            Debug.Log("defaultFile.txt?tag=tournament" + currentTier + "Stage" + (currentStage-1) + "Result = " + ES2.Load<string>("defaultFile.txt?tag=tournament" + currentTier + "Stage" + (currentStage-1) + "Result", settings));

            if (playerWon){
                StartCoroutine(_DelayedMessageDisplay(true));
            } else {
                ES2.Delete("defaultFile.txt?tag=playerTournament" + currentTier + "Stage");
                ES2.Delete("defaultFile.txt?tag=generatedTournamentTier" + currentTier);

                PlayMakerFSM[] fsms = GetComponents<PlayMakerFSM>();

                foreach (PlayMakerFSM fsm in fsms){
                    fsm.SendEvent("SHOWGARAGE");
                }
            }
        } else {
            blockerObject.SetActive(false);
        }
	}
}
