/*
 * Runs a card collection screen: a scrolling row of small cards built from a card table and saved
 * progress, three equip slots holding larger copies, and popups for card details and upgrades.
 * Start sorts the card ids, creates one slider card per in-game row, restores the slot cards from
 * saved ids and may start one of two tutorial coroutines, depending on the saved tutorial state.
 * Tapping a slider card through SelectCard makes it the held card, and SelectSlot then places a
 * copy in a slot and writes all three slot ids back to storage. The info and upgrade entry points
 * set activeUpgradeCard, and UpradeCurrentCard and SaveUpgrade read it to open the popup, charge
 * cash, save the new level and refresh every copy of that card. CardStatInformation turns a card
 * id and level into the labels and formatted values that the info popup and the upgrade stats box
 * show.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/**
 * Class for handling the card slider as well as the selected cards
 */
public class CardHandler : MonoBehaviour{
	public enum Rarity { Common, Rare, Epic }

	/// <summary>
	/// Builds display stats for one card id at one level. It reads the card's type code from the
	/// card table, then the matching stat table: 0 gives weapon labels, 1 booster labels and 2
	/// wildcard labels. The constructor fills every public field, and FormatModifier formats any
	/// later value with the same per-type rules.
	/// </summary>
	public class CardStatInformation {
		
		public string cardType;
		public string duration;
		public string modifierType;
		public string modifierValueString;

		/// <summary>
		/// Kept together with id so that FormatModifier, which switches on both, can format values
		/// after construction.
		/// </summary>
		int type;
		string id;
		public float modifierValue;
		public float modifierLevelChange;

		public CardStatInformation(string id, int level) {

			type =  GameObject.Find ("Data").GetComponent<Google2u.Cards> ().GetRow(id)._CardType;

			this.id = id;

			// A type code outside 0 to 2 leaves every string null and both values 0, and
			// FormatModifier then returns null.
			switch (type) {

				case 0:

					Google2u.WeaponCardStatsRow weaponRow = GameObject.Find ("Data").GetComponent<Google2u.WeaponCardStats> ().GetRow (id);

				// Example: base 0.002, level step 0.0005, level 2 gives (0.002 + 0.001) * 1000 =
				// 3, shown as "3.0", with a level change of 0.5.
				modifierValue = (weaponRow._BaseEfficiency + weaponRow._LevelEfficiency * level) * 1000f;
				modifierLevelChange = weaponRow._LevelEfficiency * 1000f;

					cardType = "WEAPON";
					duration = weaponRow._NumberOfShots + " SHOTS";

					modifierType = "SHOT POWER:";
					break;

				case 1:

					Google2u.BoosterCardStatsRow boosterRow = GameObject.Find ("Data").GetComponent<Google2u.BoosterCardStats> ().GetRow (id);

					// The base value acts as a multiplier, so subtracting 1 leaves the gain as a
					// percentage. Example: base 1.2, step 0.05, level 2 gives (1.2 + 0.1 - 1) *
					// 100 = 30, shown as "+30.0%".
					modifierValue = (boosterRow._EfficiencyBaseValue + boosterRow._EfficiencyChangePerLevelValue * level - 1) * 100;
					modifierLevelChange = boosterRow._EfficiencyChangePerLevelValue * 100f;

					cardType = "BOOSTER";
					// Only the base duration is shown, so it does not grow with level. The 0.##
					// format drops trailing zeros: 2.50 becomes "2.5s".
					duration = string.Format ("{0:0.##}", boosterRow._DurationBaseValue) + "s";

					modifierType = "BOOST AMOUNT:";
					break;

				case 2:

					Google2u.WildcardCardStatsRow wildcardRow = GameObject.Find ("Data").GetComponent<Google2u.WildcardCardStats> ().GetRow (id);

					cardType = "WILDCARD";
					// Wildcards have no duration. This null is passed as it stands to the info
					// popup's SetCardStats.
					duration = null;

					// An id not listed below keeps modifierType null and both values 0, and
					// FormatModifier returns null for it.
					switch (id) {

						case "rewardMultiplier":

							modifierType = "REWARD AMOUNT:";
							modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * level - 1) * 100;
							modifierLevelChange = wildcardRow._ChangePerLevelValue * 100f;

							break;

						case "fuelSaver":
							modifierType = "SAVED FUEL:";
							// This value is already a fraction, so there is no subtraction: 0.15
							// becomes 15, shown as "15.0%".
							modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * level) * 100;
							modifierLevelChange = wildcardRow._ChangePerLevelValue * 100f;
							break;

						case "burnout":
							modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * level - 1) * 100;
							modifierLevelChange = wildcardRow._ChangePerLevelValue * 100f;
							modifierType = "BOOST AMOUNT:";
							break;

						case "armor":
							modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * level) * 100;
							modifierLevelChange = wildcardRow._ChangePerLevelValue * 100f;

							modifierType = "DEFLECT CHANCE:";
							break;

						case "headStart":
							// Head start stays in seconds and is not scaled. Example: base 1, step
							// 0.25, level 3 gives 1.75, shown as "1.75s".
							modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * level);
							modifierLevelChange = wildcardRow._ChangePerLevelValue;

							modifierType = "HEAD START:";
							break;

						case "marksman":
							modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * level - 1) * 100;
							modifierLevelChange = wildcardRow._ChangePerLevelValue * 100f;
							modifierType = "SHOT MULTIPLIER:";
							break;

						case "bottleDoubler":

							modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * level - 1) * 100;
							modifierLevelChange = wildcardRow._ChangePerLevelValue * 100f;
							modifierType = "BOOST MULTIPLIER:";
							break;

					}

					break;

			}

			// Computed once here; later changes to modifierValue do not update this string.
			modifierValueString = FormatModifier (modifierValue);
		}

		/// <summary>
		/// Formats a value by the card's type and id. omitPlus removes the leading "+" only for the
		/// formats that carry one (booster, rewardMultiplier, burnout), which lets
		/// ShowCardUpgradeStats show a bare step. string.Format uses the current culture, so the
		/// decimal separator follows it.
		/// </summary>
		public string FormatModifier (float value, bool omitPlus = false) {

			switch (type) {

				case 0:

					// Weapon power has no unit and no sign.
					return string.Format ("{0:0.0}", value);

				case 1:
					return (omitPlus ? "" : "+") + string.Format ("{0:0.0}", value) + "%";

				case 2:

					switch (id) {

						case "rewardMultiplier":

							return (omitPlus ? "" : "+") + string.Format ("{0:0.0}", value) + "%";

						case "fuelSaver":
							return string.Format ("{0:0.0}", value) + "%";

						case "burnout":
							return (omitPlus ? "" : "+") + string.Format ("{0:0.00}", value) + "%";

						case "armor":
							return string.Format ("{0:0.0}", value) + "%";

						case "headStart":
							return string.Format ("{0:0.00}", value) + "s";

						case "marksman":
							return string.Format ("{0:0.0}", value) + "%";
						case "bottleDoubler":
							return string.Format ("{0:0.0}", value) + "%";
					}

					break;

			}

			// Reached for an unknown type code or an unlisted wildcard id.
			return null;
		}
	}

	public HorizontalLayoutGroup horizontalLayoutGroup; //Used for the spacing of cards
	public RectTransform scrollRectContainer;

	public GameObject cardPrefab;
	public GameObject bigCardPrefab;

	/// <summary>
	/// The three slot parents. Slots 0 and 1 accept only cards whose isActive is true and slot 2
	/// only those where it is false, as SelectSlot enforces and ShakeSlots hints.
	/// </summary>
	public RectTransform[] slotTransforms;
	/// <summary>
	/// One panel per slot, with two alternative children: child 0 is shown while the card still
	/// needs copies and child 1 once it can be upgraded. selectionActive records which panels were
	/// last faded in.
	/// </summary>
	public CanvasGroup[] selectionCanvasGroups;

	/// <summary>
	/// selectedCard holds the big card in each slot, or null if the slot is empty. sliderCards
	/// lists the slider cards in sorted order. activeCard is the slider card waiting to be placed.
	/// activeUpgradeCard is the target that the upgrade methods read.
	/// </summary>
	bool[] selectionActive;
	CardObject[] selectedCard;
	List<CardObject> sliderCards;
	CardObject activeCard;
	CardObject activeUpgradeCard;

	/// <summary>
	/// Given to every ES2 save and delete in this class; Start turns on encryption.
	/// </summary>
	ES2Settings es2settings;

	public CanvasGroup cardArrow;
	public CanvasGroup fieldArrow;
	/// <summary>
	/// Non-null while the card-assign tutorial runs; SelectCard and Deselect check it to limit
	/// input.
	/// </summary>
	CardObject ftueCard;

	public RectTransform containerTransform;
	public GameObject notificationGameObject;

	public GameObject centerParticlePrefab;
	public GameObject levelParticlePrefab;

	public RectTransform upgradeInfoBoxRT;
	public CanvasGroup upgradeInfoBoxCG;

	public Text upgradeTypeText;
	public Text upgradeTotalValueText;
	public Text upgradeValueText;

	/// <summary>
	/// Cached by Start and read by the sort comparer there.
	/// </summary>
	static Google2u.Cards cardsDB;

	// Use this for initialization
	void Start () {

		es2settings = new ES2Settings ();

		es2settings.encrypt = true;
		es2settings.encryptionPassword = "ENCRYPTION_PASSWORD";

		cardsDB = GameObject.Find ("Data").GetComponent<Google2u.Cards> ();

		// Without a saved value the player counts as tier 1; cards of a higher tier become locked
		// placeholders.
		int playerUnlocked = ES2.Exists ("defaultFile.txt?tag=playerUnlockedTier") ? ES2.Load<int> ("defaultFile.txt?tag=playerUnlockedTier") : 1;

		selectionActive = new bool[3]; 

		PlayMakerHashTableProxy images = null;

		PlayMakerHashTableProxy[] proxies = GameObject.Find ("Data").GetComponents<PlayMakerHashTableProxy>();

		// Picks the hash-table proxy whose referenceName is "cardImages"; the sprite lookups below
		// depend on it being present.
		foreach(PlayMakerHashTableProxy pmp in proxies) { if (pmp.referenceName == "cardImages") { images = pmp; break; }}

		sliderCards = new List<CardObject> ();

		List<string> names = new List<string> (cardsDB.rowNames.Length);

		names.AddRange (cardsDB.rowNames);

		// Sorts by tier ascending, with ties broken by rarity, so a tier 1 Epic comes before a
		// tier 2 Common. List.Sort is not stable, so cards equal in both keep no guaranteed order.
		names.Sort ((x, y) => {
            int xTier = cardsDB.GetRow(x)._Tier;
            int yTier = cardsDB.GetRow(y)._Tier;
            if (xTier != yTier){
                return (xTier).CompareTo(yTier);
            } else {
                return cardsDB.GetRow(x)._Rarity.CompareTo(cardsDB.GetRow(y)._Rarity);
            }
		});

		foreach (string id in names) {

			Google2u.CardsRow row = cardsDB.GetRow (id);

			// Rows not flagged as in-game get no slider card, so sliderCards can be shorter than
			// the row list.
			if (row._IsInGame) {

				//Here all the values of the card are retrieved from a database

				GameObject tempCard = Instantiate (cardPrefab) as GameObject; //Instantiates one of the cards

				CardObject tempCardObj = tempCard.GetComponent<CardObject> ();

				// There are three cases. A tier above the unlocked one gives a locked card at
				// level 0, count 0, requirement 1. An owned card uses its saved level (default 1)
				// and count (default 0) with the requirement from CardRequirement. Any other card
				// is unlocked but at level 0.
				if (playerUnlocked < row._Tier) {

					tempCardObj.SetValues (id, row._Name, (Sprite)images.hashTable [id], 0, 0, 1, row._Rarity, row._Active, row);

					tempCardObj.SetLocked (true);

					tempCardObj.ShowFront ();

				} else {
					if (ES2.Exists ("defaultFile.txt?tag=card" + id + "Owned")) {

						int cardLevel = ES2.Exists ("defaultFile.txt?tag=card" + id + "Level") ? ES2.Load<int> ("defaultFile.txt?tag=card" + id + "Level") : 1;
						int cardCardCount = ES2.Exists ("defaultFile.txt?tag=card" + id + "CardCount") ? ES2.Load<int> ("defaultFile.txt?tag=card" + id + "CardCount") : 0;

						tempCardObj.SetValues (id, row._Name, (Sprite)images.hashTable [id], cardLevel, cardCardCount, CardRequirement (cardLevel), row._Rarity, row._Active, row);

						tempCardObj.ShowFront ();

					} else {
						tempCardObj.SetValues (id, row._Name, (Sprite)images.hashTable [id], 0, 0, 1, row._Rarity, row._Active, row);

						tempCardObj.SetLocked (false);

						tempCardObj.ShowFront ();
					}
				}

				// Passing false keeps the prefab's local layout values, so the layout group places
				// the card.
				tempCard.transform.SetParent (scrollRectContainer, false); //Sets its parent as the scroller
				tempCard.SetActive (true); //and activates it

				sliderCards.Add (tempCardObj);

			}
			
		}

		// Converts the screen width into a 2048x1536 reference by the larger axis ratio. A
		// 1024x768 screen gives 2048. A 1280x1024 screen has ratios 0.625 and about 0.667, so it
		// gives 1280 / 0.667 = 1920.
		float refWidth = Screen.width / (Mathf.Max ((Screen.width / 2048f), (Screen.height / 1536f))); //Reference width for the canvas

		// For refWidth 2048: (2048 - 50) / 251 is about 7.96, which rounds to 8, minus 0.5 gives
		// 7.5 cards.
		float numberOfCards = Mathf.Round ((refWidth - 50f) / (200f + 51f)) - 0.5f; //The total number of cards per screen

		// Continuing that example: (2048 - 50 - 7.5 * 221) / 7.5 = 340.5 / 7.5, about 45.4 units
		// between cards.
		horizontalLayoutGroup.spacing = (refWidth - 50f - numberOfCards * (200 + 21)) / (numberOfCards); //Normalizes the spacing to fit the screen

		selectedCard = new CardObject[3];

		for (int i = 0; i < 3; i++) {

			// A missing tag leaves the slot empty and null.
			string id = ES2.Exists ("defaultFile.txt?tag=playerCardSlot" + i) ? ES2.Load<string> ("defaultFile.txt?tag=playerCardSlot" + i) : null;

			if (id != null) {

				GameObject tempCard = Instantiate (bigCardPrefab) as GameObject; //Instantiates one of the cards

				selectedCard [i] = tempCard.GetComponent<CardObject> ();

				// Tapping a slot card is routed to ShowCardSelection.
				selectedCard [i].frontClick = ShowCardSelection;

				// 294/447 (about 0.658) shrinks the big prefab to slot size; SelectSlot uses the
				// same factor.
				tempCard.transform.localScale = Vector3.one * 294f / 447f;

				Google2u.CardsRow row = cardsDB.GetRow (id);

				// Slot cards read their level and count from storage again instead of copying them
				// from the slider card.
				int cardLevel = ES2.Exists ("defaultFile.txt?tag=card" + id + "Level") ? ES2.Load<int> ("defaultFile.txt?tag=card" + id + "Level") : 1;
				int cardCardCount = ES2.Exists ("defaultFile.txt?tag=card" + id + "CardCount") ? ES2.Load<int> ("defaultFile.txt?tag=card" + id + "CardCount") : 0;

				selectedCard [i].SetValues (id, row._Name, (Sprite)images.hashTable [id], cardLevel, cardCardCount, CardRequirement (cardLevel), row._Rarity, row._Active, row);
				selectedCard [i].ShowFront ();

				tempCard.transform.SetParent (slotTransforms [i], false); //Sets its parent as the scroller
				// Sibling index 4 gives the card a fixed place among the slot's children;
				// SelectSlot uses the same index.
				tempCard.transform.SetSiblingIndex (4);
				tempCard.SetActive (true); //and activates it
            }

		}

		// Tutorial state 8 runs the assign step and 16 the upgrade step; any other state runs no
		// tutorial and clears ftueCard.
		if (FTUEHandler.Load<int> ("ftue_state", 1) == 8) {

			StartCoroutine (FTUECardAssign ());

		} else if (FTUEHandler.Load<int> ("ftue_state", 1) == 16) {

			StartCoroutine (FTUECardUpgrade ());

		} else {

			ftueCard = null;

		}

		// The notification shows when any key count reaches its threshold: 30 bronze, 10 silver or
		// 3 gold.
		notificationGameObject.SetActive ((FTUEHandler.Load<int>("bronzeKeys", 0) >= 30) || (FTUEHandler.Load<int>("silverKeys", 0) >= 10) || (FTUEHandler.Load<int>("goldKeys", 0) >= 3));

    }

	/// <summary>
	/// Tutorial upgrade step. It waits two frames, then looks for the first of slots 0 and 1 whose
	/// saved count meets the requirement for its saved level. With no such slot it moves the state
	/// to 12, removes the dim and ends. Otherwise it points the arrow at that slot and lifts the
	/// slot onto the tutorial overlay until the player opens its panel, then returns the slot and
	/// lifts the panel's upgrade child instead.
	/// </summary>
	IEnumerator FTUECardUpgrade () {
		
		yield return null;
		yield return null;

		int target = -1;

		for (int i = 0; i < 2; i++) {

			string id = FTUEHandler.Load<string> ("playerCardSlot" + i, null);

			// Example: a card at level 2 needs CardRequirement(2) = 4 copies, so a saved count of
			// 4 or more qualifies.
			if (id != null && FTUEHandler.Load<int>("card" + id + "CardCount", 0) >= CardRequirement(FTUEHandler.Load<int>("card" + id + "Level", 1))) {

				target = i;

				break;

			}

		}

		if (target == -1) {

			FTUEHandler.AnalyticsStateUpdate (FTUEHandler.Load<int>("ftue_state", 1), 12);

			FTUEHandler.Save<int> ("ftue_state", 12);

			FTUEHandler.singleton.dimBackground.gameObject.SetActive (false);

			ftueCard = null;

			yield break;

		}

		fieldArrow.gameObject.SetActive (true);
		fieldArrow.alpha = 0;

		fieldArrow.transform.SetParent (selectionCanvasGroups [target].transform.parent);
		fieldArrow.transform.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

		UIAnimation.AddAlphaAnimation (fieldArrow, Time.time, 0.25f, 1f, EaseType.LinearEasing);

		// With the container's layout group off, taking the slot out does not make the other slots
		// move.
		selectionCanvasGroups [target].transform.parent.parent.parent.GetComponent<HorizontalOrVerticalLayoutGroup> ().enabled = false;

		// Keeping the world position leaves the slot where it was on screen, now drawn above the
		// overlay.
		selectionCanvasGroups [target].transform.parent.parent.SetParent (FTUEHandler.singleton.transform, true);

		// Waits until ShowCardSelection fades this slot's panel in.
		while (selectionCanvasGroups [target].alpha < 0.9f) {

			yield return null;

		}

		// Returns the slot to the container that holds slot 2, so all three slots are taken to
		// share it.
		selectionCanvasGroups [target].transform.parent.parent.SetParent (selectionCanvasGroups [2].transform.parent.parent.parent, true);

		fieldArrow.transform.SetParent (selectionCanvasGroups [target].transform.GetChild (1), true);
		fieldArrow.transform.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

		// The overlay's last child is now this upgrade child; the tutorial branch of SaveUpgrade
		// takes the overlay's last child back to sibling 1 of the panel.
		selectionCanvasGroups [target].transform.GetChild (1).SetParent (FTUEHandler.singleton.transform, true);

	}

	/// <summary>
	/// Tutorial assign step. For each listed id it freezes the slider, lifts that slider card onto
	/// the overlay and points an arrow at it. It waits for SelectCard to hold the card, then lifts
	/// slot 2 and waits for SelectSlot to fill it. At the end it moves the state to 9 and starts
	/// the upgrade step directly.
	/// </summary>
	IEnumerator FTUECardAssign () {

		yield return null;
		yield return null;

		string[] cards = new string[] { "burnout" };

		for (int i = 0; i < cards.Length; i++) {

			// Disabling the layout group and the scroll rect keeps the slider from moving while a
			// card is lifted out of it.
			scrollRectContainer.GetComponent<HorizontalLayoutGroup> ().enabled = false;
			scrollRectContainer.GetComponentInParent<ScrollRect> ().enabled = false;

			cardArrow.gameObject.SetActive (true);
			cardArrow.alpha = 0;

			foreach (CardObject card in sliderCards) {

				if (card.identifier == cards [i]) {

					ftueCard = card;

					break;

				}

			}

			ftueCard.transform.SetParent (FTUEHandler.singleton.transform, true);

			cardArrow.transform.SetParent (ftueCard.transform);
			cardArrow.transform.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

			UIAnimation.AddAlphaAnimation (cardArrow, Time.time, 0.25f, 1f, EaseType.LinearEasing);

			// While ftueCard is set, SelectCard accepts only this card.
			while (activeCard == null) {

				yield return null;


			}

			UIAnimation.AddAlphaAnimation (cardArrow, Time.time, 0.25f, 0f, EaseType.LinearEasing);

			fieldArrow.gameObject.SetActive (true);
			fieldArrow.alpha = 0;

			fieldArrow.transform.SetParent (selectionCanvasGroups [2].transform.parent);
			fieldArrow.transform.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;

			UIAnimation.AddAlphaAnimation (fieldArrow, Time.time, 0.25f, 1f, EaseType.LinearEasing);

			selectionCanvasGroups [2].transform.parent.parent.parent.GetComponent<HorizontalOrVerticalLayoutGroup> ().enabled = false;

			selectionCanvasGroups [2].transform.parent.parent.SetParent (FTUEHandler.singleton.transform, true);

			yield return new WaitForSeconds (0.5f);

			// Moving it first among the overlay's children draws it below the lifted slot.
			ftueCard.transform.SetAsFirstSibling ();


			// Slot 2 is the one that takes cards whose isActive is false.
			while (selectedCard [2] == null) {

				yield return null;

			}

			UIAnimation.AddAlphaAnimation (fieldArrow, Time.time, 0.25f, 0f, EaseType.LinearEasing);

			yield return new WaitForSeconds (0.5f);

			// Returns slot 2 to the container shared with slot 0.
			selectionCanvasGroups [2].transform.parent.parent.SetParent (selectionCanvasGroups [0].transform.parent.parent.parent, true);

		}

		FTUEHandler.AnalyticsStateUpdate (FTUEHandler.Load<int>("ftue_state", 1), 9);

		FTUEHandler.Save<int> ("ftue_state", 9);

		StartCoroutine (FTUECardUpgrade ());

	}

	/// <summary>
	/// Shakes horizontally for 0.5 s, because the timer advances by twice the frame time up to 1.
	/// sin(6πt) gives three swings, and the sin(πt) envelope raises the amplitude to 15 units at
	/// the midpoint and back toward 0.
	/// </summary>
	IEnumerator ShakeTransform (RectTransform rT) {

		float timer = 0;

		while (timer < 1f) {

			rT.anchoredPosition = new Vector2 (Mathf.Sin (timer * Mathf.PI * 6) * 15f * Mathf.Sin( Mathf.PI * timer ), 0f);

			timer += Time.deltaTime * 2f;

			yield return null;

		}

	}

	/// <summary>
	/// Shakes the slots that fit the held card: 0 and 1 when isActive is true, otherwise 2.
	/// activeCard must not be null.
	/// </summary>
	void ShakeSlots () {

		if (activeCard.isActive) {

			StartCoroutine (ShakeTransform (slotTransforms [0]));
			StartCoroutine (ShakeTransform (slotTransforms [1]));

		} else {

			StartCoroutine (ShakeTransform (slotTransforms [2]));

		}

	}

	/**
	 * Function to SelectCard
	 */
	public void SelectCard(CardObject cardPrefab) {

		// During the tutorial, once the card is held, further taps are ignored, and any other card
		// is refused.
		if (ftueCard != null && activeCard != null)
			return;

		if (ftueCard != null && ftueCard != cardPrefab) {

			AudioSystem.Play ("buttonTapNegative");

			return;

		}

		if (!cardPrefab.isAvailableToUser) {

			SelectUnavailableCard (cardPrefab);

			return;

		}

		// Hides the previous card's panel before the selection changes.
		if (activeCard) {

			UIAnimation.AddAlphaAnimation (activeCard.transform.GetChild (1).GetComponent<CanvasGroup> (), Time.time, 0.2f, 0f, EaseType.LinearEasing);

		}

		// Tapping the held card again releases it.
		if (activeCard == cardPrefab) {

			activeCard = null;

			AudioSystem.Play ("buttonTapNegative");

		} else {

			AudioSystem.Play ("buttonTapPositive");

			activeCard = cardPrefab;

			// The card's child 1 has two variants: child 0 while progress is below max, and child
			// 1 once it can be upgraded.
			if (activeCard.progress < activeCard.maxProgress) {

				activeCard.transform.GetChild (1).GetChild (0).gameObject.SetActive (true);
				activeCard.transform.GetChild (1).GetChild (1).gameObject.SetActive (false);

			} else {

				activeCard.transform.GetChild (1).GetChild (0).gameObject.SetActive (false);
				activeCard.transform.GetChild (1).GetChild (1).gameObject.SetActive (true);

			}

			UIAnimation.AddAlphaAnimation (activeCard.transform.GetChild (1).GetComponent<CanvasGroup> (), Time.time, 0.2f, 1f, EaseType.LinearEasing);

			ShakeSlots ();

			// Holding a card closes every slot panel.
			for (int i = 0; i < 3; i++) {

				UIAnimation.AddAlphaAnimation (selectionCanvasGroups [i], Time.time, 0.2f, 0f, EaseType.LinearEasing);
				selectionActive [i] = false;

			}

		}

	}

	public void SelectUnavailableCard (CardObject cardObject) {

		AudioSystem.Play ("contentLocked");

		// Only tier-locked cards show the popup, and it is given the tier minus one, so tier 3
		// passes 2.
		if (cardObject.isLocked)
			PopupHandler.singleton.lockedPopup.Display (cardObject.cardRow._Tier - 1, true, gameObject);

	}

	/**
	 * Function to select the slots
	 */
	public void SelectSlot(int slot) {
		
		if (activeCard == null) {

			return; //If no card in hand, do nothing

		}

		string identifier = activeCard.identifier;

		// Placing a card into the slot that already holds the same id only cancels the hold.
		if (selectedCard [slot] != null && identifier == selectedCard [slot].identifier) {

			UIAnimation.AddAlphaAnimation (activeCard.transform.GetChild (1).GetComponent<CanvasGroup> (), Time.time, 0.2f, 0f, EaseType.LinearEasing);

			activeCard = null;

			return;

		} 

		if (((slot != 2) && !activeCard.isActive) || ((slot == 2) && (activeCard.isActive))) {

			ShakeSlots ();

			AudioSystem.Play ("buttonTapNegative");

			return;

		}

		AudioSystem.Play ("buttonTapPositive");

		// The delay of 0.2 s matches the fade-in of the replacement card.
		if (selectedCard [slot] != null) {

			Destroy (selectedCard [slot].gameObject, 0.2f);

		}

		// If the held card's id already sits in slot j, that copy is removed. When the target slot
		// was empty, this is a move and slot j is cleared. Otherwise the target's old card is
		// copied into slot j, which is a swap. Example: slot 0 holds A and slot 1 holds B; placing
		// A into slot 1 leaves A in slot 1 and a copy of B in slot 0.
		for (int j = 0; j < 3; j++) {

			if (selectedCard [j] != null && selectedCard [j].identifier == activeCard.identifier) {

				Destroy (selectedCard [j].gameObject, 0.2f);

				if (selectedCard [slot] == null) {

					selectedCard [j] = null;

					break;

				}

				GameObject tempCard = Instantiate (bigCardPrefab) as GameObject; //Instantiates one of the cards

				CardObject newSelected = tempCard.GetComponent<CardObject> ();

				newSelected.frontClick = ShowCardSelection;

				// The old target card is destroyed only after the delay, so its values can still
				// be read here.
				Google2u.CardsRow row = selectedCard [slot].cardRow;

				newSelected.SetValues (selectedCard [slot].identifier , row._Name, selectedCard [slot].cardObjectImage.sprite, selectedCard [slot].level, selectedCard [slot].progress, selectedCard[slot].maxProgress, row._Rarity, row._Active, row);

				newSelected.ShowFront ();

				tempCard.transform.SetParent (slotTransforms [j], false); //Sets its parent as the scroller

				tempCard.transform.SetSiblingIndex (4);

				tempCard.transform.localScale = Vector3.one * 294f / 447f;

				tempCard.SetActive (true); //and activates it

				newSelected.canvasGroup.alpha = 0;

				UIAnimation.AddAlphaAnimation (newSelected.canvasGroup, Time.time, 0.2f, 1f, EaseType.LinearEasing);

				selectedCard [j] = newSelected;

				break;

			}

		}

		UIAnimation.AddAlphaAnimation (activeCard.transform.GetChild (1).GetComponent<CanvasGroup> (), Time.time, 0.2f, 0f, EaseType.LinearEasing);

		GameObject tempCardObj = Instantiate (bigCardPrefab) as GameObject; //Instantiates one of the cards

		selectedCard [slot] = tempCardObj.GetComponent<CardObject> ();

		selectedCard [slot].frontClick = ShowCardSelection;

		Google2u.CardsRow selectedRow = activeCard.cardRow;

		selectedCard [slot].SetValues (activeCard.identifier, selectedRow._Name, activeCard.cardObjectImage.sprite, activeCard.level, activeCard.progress, activeCard.maxProgress, selectedRow._Rarity, selectedRow._Active, selectedRow);

		selectedCard [slot].ShowFront ();

		tempCardObj.transform.SetParent (slotTransforms [slot], false); //Sets its parent as the scroller

		tempCardObj.transform.SetSiblingIndex (4);

		tempCardObj.transform.localScale = Vector3.one * 294f / 447f;

		tempCardObj.SetActive (true); //and activates it

		selectedCard [slot].canvasGroup.alpha = 0;

		UIAnimation.AddAlphaAnimation (selectedCard [slot].canvasGroup, Time.time, 0.2f, 1f, EaseType.LinearEasing);

		// All three slots are written each time, and the tag of an empty slot is deleted if it
		// exists.
		for (int i = 0; i < 3; i++) {

			if (selectedCard [i] != null) {

				ES2.Save<string> (selectedCard [i].identifier, "defaultFile.txt?tag=playerCardSlot" + i, es2settings);

			} else {

				if (ES2.Exists ("defaultFile.txt?tag=playerCardSlot" + i))
					ES2.Delete ( "defaultFile.txt?tag=playerCardSlot" + i, es2settings);

			}

		}

		activeCard = null;

		PlayMakerFSM.BroadcastEvent ("RELOADTOPUI");

	}

	/**
	 * Function to show the selection arrow
	 */
	void ShowCardSelection (CardObject card) {

		// temp stays 0 if the tapped card is in no slot. The other slots' panels are closed.
		int temp = 0;

		for(int i = 0; i < 3; i++) {

			if (card == selectedCard [i]) {

				temp = i;

			} else {

				UIAnimation.AddAlphaAnimation (selectionCanvasGroups [i], Time.time, 0.2f, 0f, EaseType.LinearEasing);
				selectionActive [i] = false;

			}

		}

		// While a slider card is held, tapping a slot card places the held card into that slot.
		if (activeCard != null) {

			SelectSlot (temp);

		} else {

			if (!selectionActive [temp]) {

				UIAnimation.AddAlphaAnimation (selectionCanvasGroups [temp], Time.time, 0.2f, 1f, EaseType.LinearEasing);

			} else {

				UIAnimation.AddAlphaAnimation (selectionCanvasGroups [temp], Time.time, 0.2f, 0f, EaseType.LinearEasing);

			}

			selectionActive [temp] = !selectionActive [temp];

			if (card.progress < card.maxProgress) {

				selectionCanvasGroups [temp].transform.GetChild (0).gameObject.SetActive (true);
				selectionCanvasGroups [temp].transform.GetChild (1).gameObject.SetActive (false);

			} else {

				selectionCanvasGroups [temp].transform.GetChild (0).gameObject.SetActive (false);
				selectionCanvasGroups [temp].transform.GetChild (1).gameObject.SetActive (true);

			}

		}

	}

	/// <summary>
	/// The copies needed to upgrade: level times 2, capped at 8. Level 1 needs 2, level 3 needs 6,
	/// and level 4 or higher needs 8.
	/// </summary>
	public static int CardRequirement (int level) {

		return Mathf.Min (level * 2, 8);

	}

	/**
	 * Save upgrade function
	 */
	public void SaveUpgrade () {

			// Reads activeUpgradeCard, which the info and upgrade entry points set beforehand.
			int playerCash = ES2.Exists( "defaultFile.txt?tag=playerCashMoney") ? ES2.Load<int>( "defaultFile.txt?tag=playerCashMoney") : 0;
			// Free before tutorial state 10; otherwise the row price times the current
			// requirement. Example: price 50 at level 2 costs 50 * 4 = 200.
			int price = (FTUEHandler.Load<int> ("ftue_state", 1) < 10 ? 0 : activeUpgradeCard.cardRow._Price * CardRequirement(activeUpgradeCard.level));

			// When cash is short, the store popup opens and the method returns before anything is
			// charged or saved.
			if (playerCash < price) {

				GetComponent<PlayMakerFSM> ().SendEvent ("POPUPEVENT2");

				PopupHandler.singleton.shortOfFundsPopup.Display (gameObject);

				PopupHandler.singleton.shortOfFundsPopup.automaticallyGoToStoreScene = true;

				PlayMakerGlobals.Instance.Variables.GetFsmString("IAPShopPreviousLevel").Value = "Cards";

				AudioSystem.Play ("contentLocked");

				return;

			}

			GameAnalyticsSDK.GameAnalytics.NewResourceEvent (GameAnalyticsSDK.GAResourceFlowType.Sink, "Cash", price, "CardUpgrade", "CardUpgrade");

			playerCash -= price;

			ES2.Save<int> (playerCash, "defaultFile.txt?tag=playerCashMoney", es2settings);

			int level = activeUpgradeCard.level + 1;
			// Surplus copies carry over: progress 7 with max 4 leaves 3 at the new level.
			int progress = activeUpgradeCard.progress - activeUpgradeCard.maxProgress;

			UnityEngine.Analytics.Analytics.CustomEvent ("CardUpgrade", new Dictionary<string, object> { { "name", activeUpgradeCard.identifier }, { "level", level }, { "progress", progress } });

			// The card itself is updated last, after its copies, so every copy is computed from
			// the same level and progress read here.
			ES2.Save<int> (activeUpgradeCard.level + 1, "defaultFile.txt?tag=card" + activeUpgradeCard.identifier + "Level", es2settings);
			ES2.Save<int> (activeUpgradeCard.progress - activeUpgradeCard.maxProgress, "defaultFile.txt?tag=card" + activeUpgradeCard.identifier + "CardCount", es2settings);

			for (int j = 0; j < 3; j++) {

				if (selectedCard[j] != null && selectedCard[j] != activeUpgradeCard && selectedCard [j].identifier == activeUpgradeCard.identifier) {
					selectedCard [j].AnimateToStats (activeUpgradeCard.level + 1, activeUpgradeCard.progress - activeUpgradeCard.maxProgress, CardRequirement(activeUpgradeCard.level + 1));
				}

			}

			foreach (CardObject cardObject in sliderCards) {

				if(cardObject.identifier == activeUpgradeCard.identifier && cardObject != activeUpgradeCard)
				cardObject.AnimateToStats (activeUpgradeCard.level + 1, activeUpgradeCard.progress - activeUpgradeCard.maxProgress, CardRequirement(activeUpgradeCard.level + 1));
			}

			activeUpgradeCard.AnimateToStats (activeUpgradeCard.level + 1, activeUpgradeCard.progress - activeUpgradeCard.maxProgress, CardRequirement(activeUpgradeCard.level + 1));

			AudioSystem.PlayRandom ("cardUpgrade");

			// Both particle effects sit at local z 50 on the upgraded card and on its level
			// display.
			GameObject centerClone = Instantiate (centerParticlePrefab) as GameObject;
			centerClone.transform.SetParent (activeUpgradeCard.transform, false);
			centerClone.transform.localPosition = new Vector3 (0f, 0f, 50f);

			GameObject levelClone = Instantiate (levelParticlePrefab) as GameObject;
			levelClone.transform.SetParent (activeUpgradeCard.cardLevel.transform, false);
			levelClone.transform.localPosition = new Vector3 (0f, 0f, 50f);

			int index = 0;

			// index stays 0 when the upgraded card is not in a slot.
			for(int i = 0; i < 3; i++) {

				if (activeUpgradeCard == selectedCard [i]) {

					index = i;

				} else {

					UIAnimation.AddAlphaAnimation (selectionCanvasGroups [i], Time.time, 0.2f, 0f, EaseType.LinearEasing);
					selectionActive [i] = false;

				}

			}

			// Up to state 16 the upgrade button is taken back from the overlay, placed again under
			// the upgraded slot's panel, and the back button is shown to end the tutorial.
			if (FTUEHandler.Load<int> ("ftue_state", 1) <= 16) {

				fieldArrow.gameObject.SetActive (false);

				// Relies on the lifted upgrade child being the overlay's last child.
				Transform temp = FTUEHandler.singleton.transform.GetChild (FTUEHandler.singleton.transform.childCount - 1);

				temp.SetParent (selectionCanvasGroups [index].transform, true);

				temp.SetSiblingIndex (1);

				FTUEHandler.singleton.cardsBackButton.gameObject.SetActive (true);

				UIAnimation.AddAlphaAnimation (FTUEHandler.singleton.cardsBackButton, Time.time, 0.25f, 1f, EaseType.LinearEasing);

				selectionCanvasGroups [index].alpha = 0f;

				StartCoroutine (ShowCardUpgradeStats ());

			} else {

				// Picks the panel variant from progress against max, as SelectCard does.
				if (activeUpgradeCard.progress < activeUpgradeCard.maxProgress) {

					selectionCanvasGroups [index].transform.GetChild (0).gameObject.SetActive (true);
					selectionCanvasGroups [index].transform.GetChild (1).gameObject.SetActive (false);

				} else {

					selectionCanvasGroups [index].transform.GetChild (0).gameObject.SetActive (false);
					selectionCanvasGroups [index].transform.GetChild (1).gameObject.SetActive (true);

				}


				PlayMakerFSM.BroadcastEvent ("SHOWCASHFLARE");

				PlayMakerFSM.BroadcastEvent ("RELOADTOPUI");

				StartCoroutine (ShowCardUpgradeStats ());

			}




	}

	/// <summary>
	/// Shows the gain from an upgrade in a box that starts 50 units below the card and rises 50
	/// units while fading in over 0.5 s. Stats are built for the card's level minus one as read at
	/// the start, and the total then counts up by one level step. Example: a booster showing 30
	/// with a step of 5 counts up to 35.
	/// </summary>
	IEnumerator ShowCardUpgradeStats () {

		upgradeInfoBoxCG.alpha = 0f;

		upgradeInfoBoxRT.position = activeUpgradeCard.transform.position;
		upgradeInfoBoxRT.anchoredPosition += new Vector2 (0, -50);

		UIAnimation.AddPosition (upgradeInfoBoxRT, 0.5f, upgradeInfoBoxRT.anchoredPosition + new Vector2(0, 50), EaseType.AppleEasing);

		UIAnimation.AddAlphaAnimation (upgradeInfoBoxCG, Time.time, 0.5f, 1f, EaseType.LinearEasing);

		CardStatInformation prevStatInformation = new CardStatInformation (activeUpgradeCard.identifier, activeUpgradeCard.level - 1);

		upgradeTypeText.text = prevStatInformation.modifierType;

		upgradeValueText.text = prevStatInformation.FormatModifier (prevStatInformation.modifierLevelChange, true);

		upgradeTotalValueText.text = prevStatInformation.modifierValueString;

		yield return new WaitForSeconds (0.75f);

		float timer = 0;
		float duration = 0.5f;

		while (timer < duration) {

			upgradeTotalValueText.text = prevStatInformation.FormatModifier (prevStatInformation.modifierValue + prevStatInformation.modifierLevelChange * (timer / duration));

			timer += Time.deltaTime;

			yield return null;

		}

		// The loop stops before the timer reaches the duration, so the exact final total is set
		// here.
		upgradeTotalValueText.text = prevStatInformation.FormatModifier (prevStatInformation.modifierValue + prevStatInformation.modifierLevelChange);

		// The final value stays up for 1 s before the box fades out.
		yield return new WaitForSeconds (1f);

		UIAnimation.AddAlphaAnimation (upgradeInfoBoxCG, Time.time, 0.5f, 0f, EaseType.LinearEasing);

	}

	/**
	 * Function to upgrade the current card
	 */
	public void UpradeCurrentCard() {

		int playerCash = ES2.Exists( "defaultFile.txt?tag=playerCashMoney") ? ES2.Load<int>( "defaultFile.txt?tag=playerCashMoney") : 0;
		// Priced the same way as in SaveUpgrade, for display in the popup.
		int price = (FTUEHandler.Load<int> ("ftue_state", 1) < 10 ? 0 : activeUpgradeCard.cardRow._Price * CardRequirement(activeUpgradeCard.level));

		// A card without enough copies gets only the popup event and a negative sound.
		if (activeUpgradeCard.progress < activeUpgradeCard.maxProgress) {

			GetComponent<PlayMakerFSM> ().SendEvent ("POPUPEVENT2");
			
			AudioSystem.Play ("buttonTapNegative");
			
			return;

		}

		AudioSystem.Play ("buttonTapPositive");

		PopupHandler.singleton.cardUpgradePopup.Display (activeUpgradeCard.identifier, activeUpgradeCard.cardRow._Name, activeUpgradeCard.cardObjectImage.sprite, activeUpgradeCard.level, activeUpgradeCard.cardRow._Rarity, activeUpgradeCard.cardRow._Active, price, 0, activeUpgradeCard.cardRow, gameObject);

		GetComponent<PlayMakerFSM> ().SendEvent ("UPGRADEPOPUP");

	}

	/**
	 * Function to show the card information
	 */
	public void ShowCardInfo (int slot) {

		// Opens the info popup for a slot card, fills in its stats and makes it the upgrade
		// target.
		PopupHandler.singleton.cardInformationPopup.Display (selectedCard[slot].identifier, selectedCard [slot].cardRow._Name, selectedCard [slot].cardObjectImage.sprite, selectedCard [slot].level, selectedCard [slot].progress, selectedCard [slot].maxProgress, selectedCard [slot].cardRow._Rarity, selectedCard [slot].cardRow._Active, selectedCard [slot].cardRow._Description, selectedCard [slot].progress >= selectedCard [slot].maxProgress, selectedCard [slot].cardRow, gameObject);

		CardStatInformation statInformation = new CardStatInformation (selectedCard [slot].identifier, selectedCard [slot].level);

		PopupHandler.singleton.cardInformationPopup.SetCardStats (statInformation.cardType, statInformation.duration, statInformation.modifierType, statInformation.modifierValueString);

		GetComponent<PlayMakerFSM> ().SendEvent ("INFOPOPUP");

		activeUpgradeCard = selectedCard [slot];

		// For head start, every "X" in the description is replaced by the value rounded up to a
		// quarter second: 1.6 gives ceil(6.4) = 7, and 7 / 4 shows as "1.75". The stats line uses
		// the value before rounding.
		if (selectedCard [slot].identifier == "headStart") {

			Google2u.WildcardCardStatsRow wildcardRow = GameObject.Find ("Data").GetComponent<Google2u.WildcardCardStats> ().GetRow (selectedCard[slot].identifier);

			float modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * selectedCard [slot].level);

			modifierValue = Mathf.Ceil (modifierValue * 4) / 4;

			PopupHandler.singleton.cardInformationPopup.contentText.text = PopupHandler.singleton.cardInformationPopup.contentText.text.Replace ("X", modifierValue.ToString ("0.00"));

		}

	}

	/// <summary>
	/// Does the same as ShowCardInfo for any card object, such as a slider card.
	/// </summary>
	public void ShowThisCardInfo (CardObject card) {

		PopupHandler.singleton.cardInformationPopup.Display (card.identifier, card.cardRow._Name, card.cardObjectImage.sprite, card.level, card.progress, card.maxProgress, card.cardRow._Rarity, card.cardRow._Active, card.cardRow._Description, card.progress >= card.maxProgress, card.cardRow, gameObject);

		CardStatInformation statInformation = new CardStatInformation (card.identifier, card.level);

		PopupHandler.singleton.cardInformationPopup.SetCardStats (statInformation.cardType, statInformation.duration, statInformation.modifierType, statInformation.modifierValueString);

		GetComponent<PlayMakerFSM> ().SendEvent ("INFOPOPUP");

		activeUpgradeCard = card;

		if (card.identifier == "headStart") {

			Google2u.WildcardCardStatsRow wildcardRow = GameObject.Find ("Data").GetComponent<Google2u.WildcardCardStats> ().GetRow (card.identifier);

			float modifierValue = (wildcardRow._BaseValue + wildcardRow._ChangePerLevelValue * card.level);

			modifierValue = Mathf.Ceil (modifierValue * 4) / 4;

			PopupHandler.singleton.cardInformationPopup.contentText.text = PopupHandler.singleton.cardInformationPopup.contentText.text.Replace ("X", modifierValue.ToString ("0.00"));

		}

	}

	/**
	 * Function to upgrade a slotted card from the selection arrow
	 */
	public void UpgradeCard (int slot) {

		// Upgrades the card in the given slot through the shared popup path.
		activeUpgradeCard = selectedCard [slot];

		UpradeCurrentCard ();

	}

	public void UpgradeSmallCard () {

		// Upgrades the held slider card through the same path.
		activeUpgradeCard = activeCard;

		UpradeCurrentCard ();

	}

	/**
	 * Function to deselect cards and unequipped cards
	 */
	public void Deselect() {

		// Does nothing during the tutorial card step. Otherwise it closes every slot panel and
		// releases any held card.
		if (ftueCard != null)
			return;

		for(int i = 0; i < 3; i++) {

			UIAnimation.AddAlphaAnimation (selectionCanvasGroups [i], Time.time, 0.2f, 0f, EaseType.LinearEasing);
			selectionActive [i] = false;

		}

		if (activeCard == null)
			return;

		UIAnimation.AddAlphaAnimation (activeCard.transform.GetChild (1).GetComponent<CanvasGroup> (), Time.time, 0.2f, 0f, EaseType.LinearEasing);

		activeCard = null;

		AudioSystem.Play ("buttonTapNegative");

	}

}
