/*
 * Runs a card-reveal sequence on a UI canvas. DealCards loads the card table, the card image table
 * and encrypted save settings, shuffles ten card names and deals them face up in two rows.
 * AnimateCardsOnOff then slides that hand in and out, refills the name list and deals a face-down
 * hand that the player turns. Each turn goes through TurnAround, which writes ownership, level and
 * copy count to save data and picks either a short stats update or the larger new-card animation.
 * When no hidden cards or allowed turns remain, WaitForAdvance clears the table and calls
 * finishAction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CutsceneCardFlipper : MonoBehaviour
{
	public GameObject cardPrefab, blockerObject;
	public CanvasGroup darkenCanvasGroup, newCardCanvasGroup, cardOverlayGroup;

	List<CardObject> dealtCards;
	List<string> randomizedCards;
	/// <summary>
	/// Goes up once for each card DealRow deals and down once for each turn. At zero or below,
	/// together with remainingCardsToOpen, it decides when the sequence ends.
	/// </summary>
	int currentlyHiddenCards;
	List<GameObject> activeCards;

	/// <summary>
	/// Real-time timestamp before which TurnAround ignores clicks. The starting value of -1 lets
	/// the first turn through.
	/// </summary>
	float minimumTimeUntilTurn = -1f;

	ES2Settings es2settings;
	Google2u.Cards cardsDB;
	PlayMakerHashTableProxy cardImages;

	/// <summary>
	/// remainingCardsToOpen is the number of turns DealCards allows. remainingFTUECards counts down
	/// through ftueCards, so it also works as an index into that array.
	/// </summary>
	int remainingCardsToOpen, remainingFTUECards;

	string[] ftueCards;

	/// <summary>
	/// The previous turned card. It is sent off screen as soon as any card is touched again.
	/// </summary>
	CardObject lastTurnedCard;

	/// <summary>
	/// This is invoked with no null check, so it must be assigned before the last card is turned.
	/// </summary>
	public System.Action finishAction;

	IEnumerator WaitForAdvance(float delay)
	{
		yield return new WaitForSeconds(delay);
		// Every card still on the table is slid off, and its object is destroyed 0.4s later, after
		// the 0.3s slide. The finish callback waits 0.5s so it runs after that cleanup.
		foreach(var card in activeCards)
		{
			StartCoroutine(RemoveCard(card.GetComponent<CardObject>(), 0.1f));
			Destroy(card, 0.4f);
		}
		StartCoroutine(CallFinishedEvent(0.5f));
	}

	IEnumerator CallFinishedEvent(float delay)
	{
		yield return new WaitForSeconds(delay);
		finishAction();
	}

	IEnumerator RemoveCard(CardObject card, float delay)
	{
		yield return new WaitForSeconds(delay);
		// If the card has been destroyed in the last split second, don't animate it.
		if(card == null)
			yield break;

		// The card slides straight up or down toward the side it already sits on. Dividing the
		// screen height by the lossy scale turns pixels into local units. For example, y = 240, a
		// screen height of 1080 and a scale of 0.5 give a target y of 1620.
		RectTransform rT = (RectTransform)card.transform;
		UIAnimation.AddPosition(rT, 0.3f,
			new Vector2(rT.anchoredPosition.x,
				Mathf.Sign(rT.anchoredPosition.y) * (float)Screen.height*0.75f/transform.lossyScale.x),
				EaseType.QuintInEasing);

		Destroy(card);
	}

	IEnumerator UpdateCardStats(CardObject card, float delay, int newProgress)
	{
		yield return new WaitForSeconds(delay);
		// A level-up sound plays when the new copy count fills the progress bar exactly.
		if(newProgress > 0 && card != null)
		{
			if(newProgress == card.maxProgress)
			{
				AudioSystem.PlayRandom("cardRevealed");
			}
			card.AnimateToStats(card.level, newProgress, card.maxProgress);
		}
	}

	IEnumerator NewCardAnimation(CardObject card)
	{
		// Reordering in this sequence puts the darkening layer above everything else, the
		// highlight above it and the card on top.
		darkenCanvasGroup.transform.SetAsLastSibling();
		newCardCanvasGroup.transform.SetAsLastSibling();
		card.transform.SetAsLastSibling();

		AudioSystem.Play("cardNewFound");
		newCardCanvasGroup.GetComponent<RectTransform>().anchoredPosition = card.GetComponent<RectTransform>().anchoredPosition;

		UIAnimation.AddAlphaAnimation(darkenCanvasGroup, Time.time, 0.25f, 1f, EaseType.LinearEasing);
		UIAnimation.AddAlphaAnimation(newCardCanvasGroup, Time.time, 0.3f, 1f, EaseType.LinearEasing);

		yield return new WaitForSeconds(0.5f);

		// Animate the progress bar
		card.AnimateToStats(card.level, 1, card.maxProgress);

		yield return new WaitForSeconds(1.25f);

		UIAnimation.AddAlphaAnimation(darkenCanvasGroup, Time.time, 0.25f, 0f, EaseType.LinearEasing);
		UIAnimation.AddAlphaAnimation(newCardCanvasGroup, Time.time, 0.3f, 0f, EaseType.LinearEasing);
		// After the effect fades, the sequence ends if this was the last turn.
		if(currentlyHiddenCards <= 0 || remainingCardsToOpen <= 0)
			StartCoroutine(WaitForAdvance(0f));
	}

	void TurnAround(CardObject card)
	{
		// The previous card is removed even when this click is then ignored by the timing check.
		if(lastTurnedCard != null)
			StartCoroutine(RemoveCard(lastTurnedCard, 0.1f));

		if(Time.realtimeSinceStartup < minimumTimeUntilTurn)
			return;
		if(remainingCardsToOpen <= 0)
			return;
		remainingCardsToOpen--;

		// During the scripted first-time sequence, the clicked card's identity is replaced. The
		// array is read from the end, so the first turn shows the last entry and the next turn
		// shows the one before it.
		if(ftueCards != null && remainingFTUECards > 0)
		{
			remainingFTUECards--;

			Google2u.CardsRow ftueCardRow = cardsDB.GetRow(ftueCards[remainingFTUECards]);
			card.SetValues(ftueCards[remainingFTUECards], ftueCardRow._Name, (Sprite)cardImages.hashTable[ftueCards[remainingFTUECards]], 0, 0, ftueCardRow._MaxLevel, ftueCardRow._Rarity, ftueCardRow._Active, ftueCardRow);
			FTUEHandler.Save("playerCardSlot"+remainingFTUECards, ftueCards[remainingFTUECards]);
		}

		// Get card tags
		ES2.Save(true, "defaultFile.txt?tag=card" + card.identifier + "Owned", es2settings);
		// Level defaults to 1 and the copy count to 1 for a first draw. Otherwise the copy count
		// is the stored value plus this copy, so a stored 2 becomes 3.
		int level = ES2.Exists("defaultFile.txt?tag=card" + card.identifier + "Level") ?
			// Card was previously discovered, retrieve level
			ES2.Load<int>("defaultFile.txt?tag=card" + card.identifier + "Level", es2settings) :
			// First time drawing, default value
			1;
		int cardCount = ES2.Exists("defaultFile.txt?tag=card" + card.identifier + "CardCount") ?
			// Card was previously discovered, add this copy to its card count
			ES2.Load<int>("defaultFile.txt?tag=card" + card.identifier + "CardCount", es2settings) + 1 :
			// First time drawing, default value
			1;

		// Check for complete collection
		int cardsOwned = 0;
		int cardsInGame = 0;
		// The achievement fires when the number of owned-flagged rows equals the number of rows
		// marked in game. Ownership is counted across all rows.
		foreach(var cardName in cardsDB.rowNames)
		{
			// Card owned?
			if(ES2.Exists("defaultFile.txt?tag=card" + cardName + "Owned"))
				cardsOwned++;

			if(cardsDB.GetRow(cardName)._IsInGame)
				cardsInGame++;
		}
		if(cardsOwned == cardsInGame)
			SocialHandler.UnlockAchievement("CardCollector");

		// Save data
		ES2.Save(level, "defaultFile.txt?tag=card" + card.identifier + "Level", es2settings);
		ES2.Save(cardCount, "defaultFile.txt?tag=card" + card.identifier + "CardCount", es2settings);

		// Animate to new values
		card.SetValues(card.identifier, card.cardRow._Name, card.cardObjectImage.sprite, level, Mathf.Max(0, cardCount-1), CardHandler.CardRequirement(level), card.cardRow._Rarity, card.cardRow._Active, card.cardRow);

		// Turn card
		UIAnimation.AddRotation((RectTransform)card.transform, 0.3f,
				new Vector3(0f, 180f, card.transform.localEulerAngles.z),
				EaseType.QuadInOutEasing);

		currentlyHiddenCards--;

		// Update new card
		AudioSystem.PlayRandom("cardFlipped");
		// A repeat card gets only the delayed progress animation and clears the turn delay. A
		// first-ever card gets the full new-card effect and blocks turns for one real-time second.
		if(cardCount > 1 || level > 1)
		{
			StartCoroutine(UpdateCardStats(card, 0.5f, cardCount));

			minimumTimeUntilTurn = 0f;

			// The last turn of a repeat card leaves two seconds for its stats animation before the
			// table clears.
			if(currentlyHiddenCards <= 0 || remainingCardsToOpen <= 0)
				StartCoroutine(WaitForAdvance(2f));
		}
		else
		{
			StartCoroutine(NewCardAnimation(card));

			minimumTimeUntilTurn = Time.realtimeSinceStartup + 1f;
		}

		lastTurnedCard = card;
	}

	IEnumerator DealRow(int amount, float yOffset, float delay, bool visibleCards)
	{
		yield return new WaitForSeconds(delay);
		// Each iteration takes the front of the name list and removes it afterwards. Two DealRow
		// coroutines started in the same frame therefore share the list without dealing the same
		// name twice.
		for(int i = 0; i < amount; i++)
		{
			GameObject currentCard = Instantiate(cardPrefab);
			CardObject objCard = currentCard.GetComponent<CardObject>();

			// Retrieve card data
			Google2u.CardsRow cardData = cardsDB.GetRow(randomizedCards[0]);

			activeCards.Add(currentCard);

			// Duplicate card value set
			objCard.SetValues(randomizedCards[0], cardData._Name, (Sprite)cardImages.hashTable[randomizedCards[0]], 0, 0, cardData._MaxLevel, cardData._Rarity, cardData._Active, cardData);

			if(visibleCards)
				objCard.ShowFront();
			else
				objCard.ShowBack();

			// Clicking the back of a card routes it to TurnAround.
			objCard.backClick = TurnAround;

			currentCard.transform.SetParent(transform, false);
			currentCard.transform.SetSiblingIndex(2);
			currentCard.SetActive(true);

			RectTransform rT = (RectTransform)currentCard.transform;
			rT.anchorMin = new Vector2(0.5f, 0.5f);
			rT.anchorMax = new Vector2(0.5f, 0.5f);
			rT.localScale = Vector3.one*294f/447f;
			// Visible cards start rotated 180 degrees to show the front. The integer Random.Range
			// gives a tilt from -5 to 4 degrees.
			rT.localEulerAngles = new Vector3(0, visibleCards ? 180 : 0, Random.Range(-5, 5));
			// Cards spawn at y = -1250, the same point they are slid back to, so the on animation
			// moves them upward into place.
			rT.anchoredPosition = new Vector2(0f, -1250f);

			randomizedCards.RemoveAt(0);
			currentlyHiddenCards++;
		}
	}

	IEnumerator AnimateCardsOnOff()
	{
		// On
		yield return new WaitForSeconds(0.1f);
		// The 0.1s wait above lets both DealRow coroutines fill activeCards first. Card i lands at
		// x = (i%5-2)*330, so i = 0 goes to -660 and i = 7 goes to 0. The first five cards sit at
		// y = 240 and the rest at -240.
		for(int i = 0; i < activeCards.Count; i++)
		{
			float yOffset = i < 5 ? 240 : -240;
			UIAnimation.AddPosition((RectTransform)activeCards[i].transform, 0.35f,
				new Vector2((i%5-2) * 330, yOffset),
				EaseType.QuintOutEasing);
			AudioSystem.PlayRandom("dealCards");
			yield return new WaitForSeconds(0.1f);
		}
		yield return new WaitForSeconds(2.5f);

		// Off
		for(int i = activeCards.Count-1; i >= 0; i--)
		{
			float yOffset = i < 5 ? 240 : -240;
			UIAnimation.AddPosition((RectTransform)activeCards[i].transform, 0.35f,
				new Vector2(0, -1250),
				EaseType.QuintInEasing);
			yield return new WaitForSeconds(0.1f);
		}

		// Waits one frame before the list is cleared and a fresh hand is dealt; the shown hand is
		// destroyed once its last card has slid off.
		yield return null;
		// The face-up hand is destroyed after its slide-off. The list is then refilled in a fixed,
		// unshuffled order, and the scripted first-time cards are set up before the face-down hand
		// is dealt.
		foreach(var card in activeCards)
			Destroy(card, 0.4f);
		activeCards.Clear();

		randomizedCards.Add("rewardMultiplier");
		randomizedCards.Add("burnout");
		randomizedCards.Add("fuelSaver");
		randomizedCards.Add("shotgunBNLM4");
		randomizedCards.Add("afterburner");
		randomizedCards.Add("handGrenade");
		randomizedCards.Add("pistolJ22");
		randomizedCards.Add("armor");
		randomizedCards.Add("smgMAC12");
		randomizedCards.Add("headStart");

		ftueCards = new string[] { "pistolJ22", "nitrousSmall" };
		remainingFTUECards = ftueCards.Length;

		StartCoroutine(DealRow(5, 240, 0, false));
		StartCoroutine(DealRow(Mathf.Min(randomizedCards.Count - 5, 5), -240, 0, false));


		// On
		yield return new WaitForSeconds(0.1f);
		for(int i = 0; i < activeCards.Count; i++)
		{
			float yOffset = i < 5 ? 240 : -240;
			UIAnimation.AddPosition((RectTransform)activeCards[i].transform, 0.35f,
				new Vector2((i%5-2) * 330, yOffset),
				EaseType.QuintOutEasing);
			AudioSystem.PlayRandom("dealCards");
			yield return new WaitForSeconds(0.1f);
		}
		// Input opens only after the face-down hand has finished sliding in.
		blockerObject.SetActive(false);
	}

	void _DealCards(float delay, bool visibleCards)
	{
		activeCards = new List<GameObject>();

		// Five or fewer names are dealt as one row with no preview pass. Larger lists get two rows
		// and the face-up preview sequence.
		if(randomizedCards.Count <= 5)
			StartCoroutine(DealRow(randomizedCards.Count, 0, delay, visibleCards));
		else
		{
			StartCoroutine(DealRow(5, 240, delay, visibleCards));
			StartCoroutine(DealRow(Mathf.Min(randomizedCards.Count - 5, 5), -240, delay, visibleCards));
			StartCoroutine(AnimateCardsOnOff());
		}
	}

	public void DealCards(int amount, int forcedRares, int forcedEpics)
	{
		remainingCardsToOpen = amount;
		// The amount is rounded up to a multiple of ten, so 3 becomes 10 and 11 becomes 20.
		amount = Mathf.CeilToInt(amount/10f)*10;

		es2settings = new ES2Settings();
		es2settings.encrypt = true;
		es2settings.encryptionPassword = "ES2_ENCRYPTION_PASSWORD";

		cardsDB = GameObject.Find("Data").GetComponent<Google2u.Cards>();
		PlayMakerHashTableProxy[] hashTableProxies = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
		foreach(PlayMakerHashTableProxy phTableProxy in hashTableProxies)
		{
			// The image table is the hash table proxy on the Data object whose reference name
			// matches.
			if(phTableProxy.referenceName == "cardImages")
			{
				cardImages = phTableProxy;
				break;
			}
		}

		// Cards storage for card names
		randomizedCards = new List<string>();
		randomizedCards.Add("rewardMultiplier");
		randomizedCards.Add("burnout");
		randomizedCards.Add("fuelSaver");
		randomizedCards.Add("shotgunBNLM4");
		randomizedCards.Add("afterburner");
		randomizedCards.Add("handGrenade");
		randomizedCards.Add("pistolJ22");
		randomizedCards.Add("armor");
		randomizedCards.Add("smgMAC12");
		randomizedCards.Add("headStart");

		KGFUtility.Shuffle(randomizedCards);

		blockerObject.SetActive(true);
		lastTurnedCard = null;
		_DealCards(0, true);
	}

	public void RemoveNewCardEffect()
	{
		UIAnimation.AddAlphaAnimation(darkenCanvasGroup, Time.time, 0.3f, 0f, EaseType.LinearEasing);
		UIAnimation.AddAlphaAnimation(newCardCanvasGroup, Time.time, 0.3f, 0f, EaseType.LinearEasing);
		// Closing the new-card effect by hand also ends the sequence after 0.5s if no turns
		// remain.
		if(currentlyHiddenCards <= 0 || remainingCardsToOpen <= 0)
			StartCoroutine(WaitForAdvance(0.5f));
	}

	public void RemoveActiveCard()
	{
	}
}
