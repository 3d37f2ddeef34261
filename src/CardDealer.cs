/*
 * Deals a randomized pack of cards face down onto the UI, lets the player flip them one at a time,
 * and saves each flip's ownership, level and copy count under per-card tags in an encrypted save
 * file. DealCards builds and shuffles the whole pack, then _DealCards and DealRow lay out rounds
 * of up to ten cards, taking names off the front of the pack. Each dealt card's back click calls
 * TurnAround, which updates the saved stats and starts one of three reveal paths (new card,
 * duplicate, already at max level). WaitForAdvance clears a round and either deals the next one or
 * fades out and sends DEALINGFINISHED to the object passed to DealCards. minimumTimeUntilTurn is
 * shared by these coroutines to block flips while an animation plays.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using GameSparks.Api.Requests;

public class CardDealer : MonoBehaviour
{
    public GameObject cardPrefab;

    public Text remainingCards;

    public CanvasGroup textCanvasGroup;
    public CanvasGroup darkenCanvasGroup;
    public CanvasGroup newCardCanvasGroup;
    public CanvasGroup cardOverlayGroup;

    public Text rewardText;

    public Text playerMoney;

    /// <summary>
    /// Pack of card row names still to be dealt; DealRow reads index 0 and then removes it.
    /// </summary>
    private List<CardObject> dealtCards;

    private List<string> randomizedCards;
    /// <summary>
    /// Cards laid down this round and not yet flipped, raised by DealRow and lowered by TurnAround.
    /// </summary>
    private int currentlyHiddenCards;
    private List<GameObject> activeCards;

    private ES2Settings es2settings;
    private Google2u.Cards cardsDB;
    private PlayMakerHashTableProxy cardImages;
    private GameObject finishEventObject;
    /// <summary>
    /// Flips the player may still make in total. This can be lower than the pack size, because
    /// DealCards rounds the pack up to a multiple of ten.
    /// </summary>
    private int remainingCardsToOpen;
    /// <summary>
    /// Counts down through ftueCards; it is also the index of the next fixed card, so the array is
    /// used from its last entry to its first.
    /// </summary>
    private int remainingFTUECards;

    private CardObject lastTurnedCard;

    private string[] ftueCards = null;
    /// <summary>
    /// realtimeSinceStartup value before which TurnAround ignores clicks; starting at -1 lets the
    /// first click through.
    /// </summary>
    private float minimumTimeUntilTurn = -1f; 

    /// <summary>
    /// Sends every card of the round off screen after 0.1s and destroys each GameObject 0.4s later,
    /// then deals the next round or ends the session.
    /// </summary>
    IEnumerator WaitForAdvance(float delay)
    {
		yield return new WaitForSeconds(delay);
		foreach (GameObject c in activeCards)
		{
			StartCoroutine(RemoveCard(c.GetComponent<CardObject>(), 0.1f));
			Object.Destroy(c, 0.4f);
		}

        if (remainingCardsToOpen>0){
            _DealCards(0.5f);
        }else{
            StartCoroutine(CallFinishedEvent(0.5f));
        }
    }

    IEnumerator CallFinishedEvent(float delay)
    {
        UIAnimation.AddAlphaAnimation(textCanvasGroup, Time.time, 0.5f, 0, EaseType.LinearEasing);
        yield return new WaitForSeconds(delay);
        finishEventObject.GetComponent<PlayMakerFSM>().SendEvent("DEALINGFINISHED");
    }

    /// <summary>
    /// Slides the card vertically off the screen edge on its own side of the centre (the sign of
    /// its y), then destroys only the CardObject component; the GameObject is destroyed in
    /// WaitForAdvance. A card already removed compares equal to null here, so a second call on it
    /// does nothing.
    /// </summary>
    IEnumerator RemoveCard(CardObject card, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (card == null) yield break;

        RectTransform rT = (RectTransform)card.transform;
        UIAnimation.AddPosition(rT, 0.3f, new Vector2(rT.anchoredPosition.x, Mathf.Sign(rT.anchoredPosition.y) * Screen.height * 0.75f / transform.lossyScale.x), EaseType.QuintInEasing);

        Object.Destroy(card);
    }

    IEnumerator UpdateCardStats(CardObject card, float delay, int newProgress)
    {
        yield return new WaitForSeconds(delay);

        // A progress of 0 skips the animation. Reaching exactly maxProgress plays the reveal sound
        // as well.
        if (newProgress>0 && card!=null){
            if (newProgress==card.maxProgress){
                AudioSystem.PlayRandom("cardRevealed");
            }
            card.AnimateToStats(card.level, newProgress, card.maxProgress);
        }
    }

    /// <summary>
    /// Reveal for a card seen for the first time. Darken layer, highlight and card are moved to the
    /// end of the sibling list in that order, so the card draws on top.
    /// </summary>
    IEnumerator NewCardAnimation(CardObject card)
    {
        darkenCanvasGroup.transform.SetAsLastSibling();
        newCardCanvasGroup.transform.SetAsLastSibling();
        card.transform.SetAsLastSibling();
        AudioSystem.Play("cardNewFound");
        newCardCanvasGroup.GetComponent<RectTransform>().anchoredPosition = card.GetComponent<RectTransform>().anchoredPosition;
        UIAnimation.AddAlphaAnimation(darkenCanvasGroup, Time.time, 0.25f, 1, EaseType.LinearEasing);
        UIAnimation.AddAlphaAnimation(newCardCanvasGroup, Time.time, 0.3f, 1, EaseType.LinearEasing);

        yield return new WaitForSeconds(0.5f);
        
        // Shows the first copy as progress 1 after the highlight has faded in.
        card.AnimateToStats(card.level, 1, card.maxProgress);

        yield return new WaitForSeconds(1.25f);

        // This object is passed to the information popup along with the card's details.
        PopupHandler.singleton.cardInformationPopup.Display(card.identifier, card.cardRow._Name, card.cardObjectImage.sprite, card.level, card.progress, card.maxProgress, card.cardRow._Rarity, card.cardRow._Active, card.cardRow._Description, false, card.cardRow, gameObject);

        CardHandler.CardStatInformation cardInfo = new CardHandler.CardStatInformation(card.identifier, card.level);
        PopupHandler.singleton.cardInformationPopup.SetCardStats(cardInfo.cardType, cardInfo.duration, cardInfo.modifierType, cardInfo.modifierValueString);
    }

    /// <summary>
    /// Reveal for a card whose copies were already complete. After 2.25s it adds the card's price
    /// to the saved cash, then fades the overlay and calls RemoveNewCardEffect.
    /// </summary>
    IEnumerator MaxLevelAnimation(CardObject card)
    {
        darkenCanvasGroup.transform.SetAsLastSibling();
        newCardCanvasGroup.transform.SetAsLastSibling();
        card.transform.SetAsLastSibling();

        // The overlay becomes a child of the flipped card, and the 180° Y turn makes it face the
        // viewer like the card's front.
        cardOverlayGroup.transform.SetParent(card.transform);
        cardOverlayGroup.transform.localScale = Vector3.one;
        cardOverlayGroup.transform.localEulerAngles = new Vector3(0, 180, 0);
        cardOverlayGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        cardOverlayGroup.transform.SetAsLastSibling();

        rewardText.text = string.Format("{0:n0}", card.cardRow._Price);

        AudioSystem.PlayRandom("cardRevealed");

        newCardCanvasGroup.GetComponent<RectTransform>().anchoredPosition = card.GetComponent<RectTransform>().anchoredPosition;
        UIAnimation.AddAlphaAnimation(darkenCanvasGroup, Time.time, 0.25f, 1, EaseType.LinearEasing);
        UIAnimation.AddAlphaAnimation(newCardCanvasGroup, Time.time, 0.3f, 1, EaseType.LinearEasing);

        yield return new WaitForSeconds(1.75f);

        UIAnimation.AddAlphaAnimation(cardOverlayGroup, Time.time, 0.3f, 1, EaseType.LinearEasing);

        yield return new WaitForSeconds(0.5f);

        //Apply the money
        ES2Settings setting = new ES2Settings();
        setting.encrypt = true;
        setting.encryptionPassword = "ENCRYPTION_PASSWORD";

        // Read-modify-write of the cash value under its own settings object; RELOADTOPUI then lets
        // the UI show the new total.
        int startvalue = ES2.Load<int>("defaultFile.txt?tag=playerCashMoney", setting);
        ES2.Save<int>(startvalue + card.cardRow._Price, "defaultFile.txt?tag=playerCashMoney", setting);
        PlayMakerFSM.BroadcastEvent("RELOADTOPUI");


        yield return new WaitForSeconds(1);
        // Keeps clicks blocked for another 0.35s while the overlay fades out.
        minimumTimeUntilTurn = Time.realtimeSinceStartup + 0.35f;
        UIAnimation.AddAlphaAnimation(cardOverlayGroup, Time.time, 0.3f, 0, EaseType.LinearEasing);
        RemoveNewCardEffect();

        yield return new WaitForSeconds(0.3f);
        // The overlay goes back under the dealer after its fade, so it is not destroyed along with
        // the card.
        cardOverlayGroup.transform.SetParent(transform);

        yield break;
    }

    /// <summary>
    /// Click handler for a card's back. Any click first sends away the previously flipped card,
    /// even one that is then rejected by the time gate or because no flips remain.
    /// </summary>
    void TurnAround(CardObject card)
    {
        if (lastTurnedCard != null)
        {
            StartCoroutine(RemoveCard(lastTurnedCard, 0.1f));
        }

        if (Time.realtimeSinceStartup < minimumTimeUntilTurn) return;
        if (remainingCardsToOpen <= 0) return;

        remainingCardsToOpen -= 1;

        // During the first-time flow the clicked card's dealt values are replaced by the next
        // fixed card, starting at level 0 with progress 0.
        if (ftueCards != null && remainingFTUECards > 0) {
            remainingFTUECards--;
            Google2u.CardsRow row = cardsDB.GetRow(ftueCards[remainingFTUECards]);
            card.SetValues(ftueCards[remainingFTUECards], row._Name, (Sprite)cardImages.hashTable[ftueCards[remainingFTUECards]], 0, 0, row._MaxLevel, row._Rarity, row._Active, row);
        }

        // Ownership is saved before the collection count below, so the card just found is counted.
        ES2.Save(true, "defaultFile.txt?tag=card" + card.identifier + "Owned", es2settings);
        bool wasAlreadyMaxLevel = false;

        // Missing keys give level 1 and one copy, which is the state of a first find.
        int cardLevel = ES2.Exists("defaultFile.txt?tag=card" + card.identifier + "Level") ? ES2.Load<int>("defaultFile.txt?tag=card" + card.identifier + "Level", es2settings) : 1;
        int cardCopys = ES2.Exists("defaultFile.txt?tag=card" + card.identifier + "CardCount") ? ES2.Load<int>("defaultFile.txt?tag=card" + card.identifier + "CardCount", es2settings) : 1;

        if (ES2.Exists("defaultFile.txt?tag=card" + card.identifier + "Level"))
        {    
            if (cardLevel == card.cardRow._MaxLevel){
                wasAlreadyMaxLevel = true;
            }
            else{
                // Adds the copies spent on levels below the current one to the held copies and
                // compares the total with the copies needed for all levels up to _MaxLevel. If
                // CardRequirement gave 2 for level 1 and 4 for level 2 with _MaxLevel 3, a level-2
                // card holding 4 copies counts 4+2=6 against 2+4=6 and is treated as complete, so
                // no copy is added.
                int tempCopys = cardCopys;
                for(int i=1; i<cardLevel; i++){
                    tempCopys += CardHandler.CardRequirement(i);
                }

                int max = 0;
                for(int i=1; i<card.cardRow._MaxLevel; i++){
                    max += CardHandler.CardRequirement(i);
                }
                if (tempCopys>=max){
                    wasAlreadyMaxLevel = true;
                }else{
                    cardCopys++;
                }
            }
        }else{
            //Achievement Logic
            Google2u.Cards cards = GameObject.Find("Data").GetComponent<Google2u.Cards>();
            // Counts owned rows and in-game rows separately and unlocks CardCollector when the two
            // counts are equal.
            int count = 0;
            int total = 0;
            foreach (string s in cards.rowNames)
            {
                if (ES2.Exists("defaultFile.txt?tag=card" + s + "Owned"))
                    count++;

                if (cards.GetRow(s)._IsInGame)
                    total++;
            }

            if (count == total)
                SocialHandler.UnlockAchievement("CardCollector");
            //Achievment End
            
        }

        ES2.Save<int>(cardLevel, "defaultFile.txt?tag=card" + card.identifier +"Level", es2settings);
        ES2.Save<int>(cardCopys, "defaultFile.txt?tag=card" + card.identifier +"CardCount", es2settings);
       
        // Progress is shown as copies minus one, so a first find shows 0 before its animation
        // raises it to 1.
        card.SetValues(card.identifier, card.cardRow._Name, card.cardObjectImage.sprite, cardLevel, Mathf.Max(0,(cardCopys-1)), CardHandler.CardRequirement(cardLevel), card.cardRow._Rarity, card.cardRow._Active, card.cardRow);
        UIAnimation.AddRotation((RectTransform)card.transform, 0.3f, new Vector3(0, 180, card.transform.localEulerAngles.z), EaseType.QuadInOutEasing);

        currentlyHiddenCards--;

        remainingCards.transform.parent.localScale = Vector3.one * 1.25f;
        UIAnimation.AddScale((RectTransform)remainingCards.transform.parent, 0.15f, Vector3.one, EaseType.CubicOutEasing);
        remainingCards.text = remainingCardsToOpen.ToString();

        AudioSystem.PlayRandom("cardFlipped");

        if (wasAlreadyMaxLevel)
        {
            // A complete card shows the full copy count instead of copies minus one.
            card.SetValues(card.identifier, card.cardRow._Name, card.cardObjectImage.sprite, cardLevel, Mathf.Max(0, cardCopys), CardHandler.CardRequirement(cardLevel), card.cardRow._Rarity, card.cardRow._Active, card.cardRow);
            StartCoroutine(MaxLevelAnimation(card));
            minimumTimeUntilTurn = Time.realtimeSinceStartup + 1;
        }
        else if (cardCopys > 1 || cardLevel>1)
        {
            StartCoroutine(UpdateCardStats(card, 0.5f, cardCopys));
            minimumTimeUntilTurn = 0;

            if (currentlyHiddenCards <= 0 || remainingCardsToOpen <= 0)
                StartCoroutine(WaitForAdvance(2));
        }
        else
        {
            StartCoroutine(NewCardAnimation(card));
            minimumTimeUntilTurn = Time.realtimeSinceStartup + 1;
        }

        lastTurnedCard = card;
    }

    /// <summary>
    /// Deals amount cards from the front of the pack, 0.25s apart, after delay. Each card starts
    /// below the screen, is shrunk by 294/447 and tilted by a whole number of degrees from -5 to 4,
    /// then slides to its slot.
    /// </summary>
    IEnumerator DealRow(int amount, float yOffset, float delay)
    {
        yield return new WaitForSeconds(delay);
        for (int i = 0; i < amount; i++)
        {
            GameObject newCard = Instantiate(cardPrefab);
            CardObject cardObj = newCard.GetComponent<CardObject>();

            Google2u.CardsRow row = cardsDB.GetRow(randomizedCards[0]);

            activeCards.Add(newCard);

            cardObj.SetValues(randomizedCards[0], row._Name, (Sprite)cardImages.hashTable[randomizedCards[0]], 0, 0, row._MaxLevel, row._Rarity, row._Active, row);
            cardObj.ShowBack();
            cardObj.backClick = TurnAround;
            
            newCard.transform.SetParent(transform, false);
            // Places the card at sibling index 2 under the dealer, so cards dealt later sit below
            // cards dealt earlier.
            newCard.transform.SetSiblingIndex(2);

            newCard.SetActive(true);

            RectTransform rT = (RectTransform)newCard.transform;
            rT.anchorMin = new Vector2(0.5f, 0.5f);
            rT.anchorMax = new Vector2(0.5f, 0.5f);
            rT.localScale = Vector3.one * 294.0f / 447.0f;
            rT.localEulerAngles = new Vector3(0, 0, Random.Range(-5, 5));
            rT.anchoredPosition = new Vector2(0, -Screen.height * 0.5f * transform.localScale.x - 250);

            // Centres the row with 330 units between slots: for 5 cards the offset is 2, so x runs
            // from -660 to 660; for 3 it is 1, giving -330, 0 and 330.
            UIAnimation.AddPosition(rT, 0.35f, new Vector2((i-(amount/2.0f - 0.5f))*330, yOffset), EaseType.QuintOutEasing);
            AudioSystem.PlayRandom("dealCards");

            randomizedCards.RemoveAt(0);
            currentlyHiddenCards++;

            yield return new WaitForSeconds(0.25f);
        }
    }

    void _DealCards(float delay)
    {
        // A new list is made here. WaitForAdvance destroys the earlier list's objects itself
        // before it calls this method, so none of them counts as hidden any more.
        activeCards = new List<GameObject>();
        currentlyHiddenCards = 0;

        // Five or fewer names left form one row at y 0. Otherwise a top row of five goes at 240
        // and a row of up to five more goes at -240, starting 1.25s later, after the fifth card of
        // the first row.
        if (randomizedCards.Count <= 5)
            StartCoroutine(DealRow(randomizedCards.Count, 0, delay));
        else
        {
            StartCoroutine(DealRow(5, 240, delay));
            StartCoroutine(DealRow(Mathf.Min(randomizedCards.Count-5, 5), -240, 1.25f+delay));
        }
    }

    public float epicCardChance = 0.1f;
    public float rareCardChance = 0.4f;

    /// <summary>
    /// Entry point for a card session. amount is the number of flips allowed, forcedRares and
    /// forcedEpics are the least numbers of rare and epic picks to aim for, and fsmEventObject
    /// receives DEALINGFINISHED at the end.
    /// </summary>
    public void DealCards(int amount, int forcedRares, int forcedEpics, GameObject fsmEventObject)
    {
        remainingCardsToOpen = amount;
        // Rounds the pack up to whole rounds of ten: 7 gives 10 and 12 gives 20, while
        // remainingCardsToOpen stays at the requested count.
        amount = Mathf.CeilToInt(amount/10.0f)*10;

        finishEventObject = fsmEventObject;

        es2settings = new ES2Settings();
        es2settings.encrypt = true;
        es2settings.encryptionPassword = "ENCRYPTION_PASSWORD";

        int unlockedTier = ES2.Exists("defaultFile.txt?tag=playerUnlockedTier") ? ES2.Load<int>("defaultFile.txt?tag=playerUnlockedTier", es2settings) : 1;
        // Values below 1 are raised to 1, so tier-1 cards are always eligible.
        unlockedTier = Mathf.Max(1, unlockedTier);

        List<string> normalCards = new List<string>();
        List<string> rareCards = new List<string>();
        List<string> epicCards = new List<string>();

        cardsDB = GameObject.Find("Data").GetComponent<Google2u.Cards>();
        PlayMakerHashTableProxy[] proxies = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();

        foreach (PlayMakerHashTableProxy proxy in proxies)
        {
            if (proxy.referenceName == "cardImages"){
                cardImages = proxy;
                break;
            }
        }

        foreach (string s in cardsDB.rowNames)
        {
            Google2u.CardsRow row = cardsDB.GetRow(s);
            // Only in-game rows at or below the unlocked tier form the pools; any rarity other
            // than Common or Rare is put in the epic pool.
            if (!row._IsInGame) continue; //check game version
            if (row._Tier > unlockedTier) continue; //check unlocked tier

            if (row._Rarity == (int)CardHandler.Rarity.Common)
                normalCards.Add(s);
            else if (row._Rarity == (int)CardHandler.Rarity.Rare)
                rareCards.Add(s);
            else
                epicCards.Add(s);
        }

        randomizedCards = new List<string>();

        int rareCount = 0;
        int epicCount = 0;
        for (int i = 0; i < amount; i++)
        {
            // One roll picks the rarity from cumulative thresholds. With the defaults, f above 0.9
            // gives epic (10%), above 0.6 gives rare (30%), and anything else gives common (60%).
            // An empty epic pool lets high rolls fall through to rare.
            float f = Random.value;
            if (f > 1-epicCardChance && epicCards.Count>0)
            {
                randomizedCards.Add(epicCards[Random.Range(0, epicCards.Count)]);
                epicCount++;
            }
            else if (f > 1 - rareCardChance && rareCards.Count > 0)
            {
                randomizedCards.Add(rareCards[Random.Range(0, rareCards.Count)]);
                rareCount++;
            }
            else
                randomizedCards.Add(normalCards[Random.Range(0, normalCards.Count)]);
        }

        // Turns commons into rares from the front of the pack until the rare count reaches
        // forcedRares or the pack ends.
        for (int i = 0; i < amount && rareCount<forcedRares; i++)
        {
            Google2u.CardsRow row = cardsDB.GetRow(randomizedCards[i]);
            if (row._Rarity == (int)CardHandler.Rarity.Common)
            {
                randomizedCards[i] = rareCards[Random.Range(0, rareCards.Count)];
                rareCount++;
            }
        }

        // The epic pass scans from the front again and only replaces commons, so it never takes
        // back a rare forced above.
        for (int i = 0; i < amount && epicCount < forcedEpics; i++)
        {
            Google2u.CardsRow row = cardsDB.GetRow(randomizedCards[i]);
            if (row._Rarity == (int)CardHandler.Rarity.Common)
            {
                randomizedCards[i] = epicCards[Random.Range(0, epicCards.Count)];
                epicCount++;
            }
        }

        /*
         * FTUE SET CARDS
         * @note: Quick method to give different cards for the first time. 
         * This method will work only if we know namings of the cards ahead of times.
         */
        ftueCards = null;
        remainingFTUECards = 0;
        // At first-time state 7 the first three flips are fixed, and the state is saved as 8
        // straight away so this happens once.
        if(FTUEHandler.Load<int>("ftue_state", 1) == 7) {
            ftueCards = new string[] { "burnout", "nitrousSmall", "nitrousSmall" };
            remainingFTUECards = ftueCards.Length;
            FTUEHandler.AnalyticsStateUpdate(FTUEHandler.Load<int>("ftue_state", 1), 8);

            FTUEHandler.Save<int>("ftue_state", 8);

            // FTUE ANALTYCIS
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ftue:StateBoughtUpgade:completed");
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ftue:StateCardsPurchased:started"); //start of state 8

        }

        // The shuffle runs after the forced replacements, so forced cards are not grouped at the
        // front of the pack.
        KGFUtility.Shuffle(randomizedCards);
        remainingCards.text = remainingCardsToOpen.ToString();
        textCanvasGroup.alpha = 0;
        UIAnimation.AddAlphaAnimation(textCanvasGroup, Time.time, 0.5f, 1, EaseType.LinearEasing);

        lastTurnedCard = null;
        _DealCards(0);
    }

    /// <summary>
    /// Fades out the darken layer and the highlight. If the round has no hidden cards left or no
    /// flips remain, the round is cleared after 0.5s.
    /// </summary>
    public void RemoveNewCardEffect()
    {
        UIAnimation.AddAlphaAnimation(darkenCanvasGroup, Time.time, 0.3f, 0, EaseType.LinearEasing);
        UIAnimation.AddAlphaAnimation(newCardCanvasGroup, Time.time, 0.3f, 0, EaseType.LinearEasing);

        if (currentlyHiddenCards <= 0 || remainingCardsToOpen <= 0)
            StartCoroutine(WaitForAdvance(0.5f));
    }

    public void RemoveActiveCard()
    {

    }
}
