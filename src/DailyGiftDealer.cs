/*
 * Builds and stores a ten-card daily gift deck, deals it onto a two-row grid, and reveals one
 * stored entry when a face-down card is tapped. Start either creates the deck from the card
 * database, grouped by rarity with repeated classes thinned out, or repairs a stored deck whose
 * car card is already owned. It then creates ten card objects, moves them to one point, shuffles
 * their order and deals them back into the grid. A tap runs TurnAround, which shows the next deck
 * entry, advances the saved progress, writes the award as pending values and starts
 * NewCardAnimation, which ends by loading the Garage scene. All persistent state lives in
 * FTUEHandler keys, so progress carries over between visits.
 */
using GameAnalyticsSDK;
using Google2u;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DailyGiftDealer : MonoBehaviour
{
    public GameObject cardPrefab;
    public Text remainingCards;
    public CanvasGroup darkenCanvasGroup;
    public CanvasGroup newCardCanvasGroup;
   
    private List<CardObject> dealtCards;
    private List<string> randomizedCards;
    private int currentlyHiddenCards;
    /// <summary>
    /// The ten card objects. Start shuffles this list before the deal, so an index here is a grid
    /// slot, not a deck position; TurnAround expects all ten to exist.
    /// </summary>
    private List<GameObject> activeCards;
    /// <summary>
    /// Set by the first flip; Start checks it while dealing so cards dealt after that flip get no
    /// tap handler.
    /// </summary>
    private bool cardTurned;
    public CanvasGroup overlayCG;

    /// <summary>
    /// Taken from the Data object in Start; every deck entry name is looked up here for its name,
    /// class, rarity, info and once-per-day flag.
    /// </summary>
    private CardsDailyGift cardsDB;
    /// <summary>
    /// The table on the Data object whose referenceName is cardImages; card sprites are read from
    /// it with the key daily plus the row's class.
    /// </summary>
    private PlayMakerHashTableProxy cardImages;

    /// <summary>
    /// Unix time in whole seconds, truncated to int; every deadline saved or compared in this class
    /// uses this scale, so adding 86400 means one day later.
    /// </summary>
    private int Timestamp()
    {
        return (int)(System.DateTime.Now.ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// Spotlights the revealed card and then leaves the scene. The darken layer, the highlight and
    /// the card are moved to the end of the sibling list in that order, so the card draws over the
    /// highlight, which draws over the darkened screen.
    /// </summary>
    IEnumerator NewCardAnimation(DailyGiftCard card)
    {
        darkenCanvasGroup.transform.SetAsLastSibling();
        newCardCanvasGroup.transform.SetAsLastSibling();
        card.transform.SetAsLastSibling();
        AudioSystem.Play("cardNewFound");

        // The highlight takes the card's anchored position so it sits behind that card.
        newCardCanvasGroup.GetComponent<RectTransform>().anchoredPosition = card.GetComponent<RectTransform>().anchoredPosition;

        UIAnimation.AddAlphaAnimation(darkenCanvasGroup, Time.time, 0.25f, 1f, EaseType.LinearEasing);
        UIAnimation.AddAlphaAnimation(newCardCanvasGroup, Time.time, 0.3f, 1f, EaseType.LinearEasing);
        // The reveal stays on screen for 2.75 seconds before the exit fade starts.
        yield return new WaitForSeconds(2.75f);
        // Alpha is zeroed before the overlay is activated so it fades in from transparent; Start
        // left it inactive after its own fade-out.
        overlayCG.alpha = 0f;
        overlayCG.gameObject.SetActive(true);
        UIAnimation.AddAlphaAnimation(overlayCG, Time.time, 0.3f, 1f, EaseType.LinearEasing);
        yield return new WaitForSeconds(0.3f);
        // The pending award keys written by TurnAround are read, added to the balances and cleared
        // by DailyGiftObject.AnimateRewardValues.
        SceneManager.LoadScene("Garage");
    }

    /// <summary>
    /// Flip handler for a face-down card. The card is given the deck entry at the saved progress
    /// index rather than the face it got during the deal, so the stored draw order decides the
    /// prize no matter which card is tapped.
    /// </summary>
    private void TurnAround(DailyGiftCard card)
    {
        UIAnimation.AddRotation((RectTransform)card.transform, 0.3f, new Vector3(0f, 180f, card.transform.localEulerAngles.z), EaseType.QuadInOutEasing);
        // Example: with progress 3 the card shows dailyGiftDeckCard3 and progress is saved as 4,
        // which Start shows on the next visit as 5/10.
        int currentCard = FTUEHandler.Load("dailyGiftProgress", 0);
        var cardString = FTUEHandler.Load<string>("dailyGiftDeckCard" + currentCard, null);
        CardsDailyGiftRow cardRow = cardsDB.GetRow(cardString);
        card.SetValues(cardString, cardRow._Name, (Sprite)cardImages.hashTable["daily" + cardRow._Class]);
        currentCard++;
        FTUEHandler.Save("dailyGiftProgress", currentCard);
        // Start reads this flag to deal the card face up and claimed on later visits.
        FTUEHandler.Save("dailyGift" + card.identifier + "Opened", true);


        // The tenth flip finishes the deck. Clearing the created flag makes the next Start build a
        // new deck, and the lock time is the deck's creation time plus one day: a deck created at
        // T stays locked until T + 86400 however late it is finished, or one day from now if no
        // creation time was stored.
        if (currentCard == 10)
        {
            ES2.Delete("defaultFile.txt?tag=dailyGiftListCreated", FTUEHandler.es2settings);
            FTUEHandler.Save("dailyGiftDelay", FTUEHandler.Load("dailyGiftTimestamp", Timestamp()) + 86400);
            // delete the "cardOpened" values for the next time the Dailygift Deck is created
            for (int i = 0; i < 10; i++)
            {
                // Each opened flag is deleted by rebuilding its key from the stored entry name, so
                // the next deck starts with no card shown as claimed.
                ES2.Delete("defaultFile.txt?tag=dailyGift" + FTUEHandler.Load<string>("dailyGiftDeckCard" + i, null) + "Opened", FTUEHandler.es2settings);
            }
        }

        AudioSystem.PlayRandom("cardFlipped");
        StartCoroutine(NewCardAnimation(card));

        // Detaches every card's tap handler so only one card can be flipped per visit; the deal
        // attaches none after this.
        cardTurned = true;
        for (int i = 0; i < 10; i++)
        {
            DailyGiftCard cardObj = activeCards[i].GetComponent<DailyGiftCard>();
            cardObj.backClick = null;
        }

        // AWARD
        switch (cardString)
        {
            // Awards are only written here, as pending dailyGiftAward amounts or end timestamps;
            // balances change later, when DailyGiftObject adds the pending amounts in. Saving a
            // pending amount replaces any value already stored under that key.
            case "keysBronze1":
                FTUEHandler.Save("dailyGiftAwardBronzeKeys", 45);

                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "BronzeKeys", 45, "DailyGift", cardString);
                break;

            case "keysBronze2":
                FTUEHandler.Save("dailyGiftAwardBronzeKeys", 30);

                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "BronzeKeys", 30, "DailyGift", cardString);
                break;

            case "keysSilver1":
                FTUEHandler.Save("dailyGiftAwardSilverKeys", 10);

                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "SilverKeys", 10, "DailyGift", cardString);
                break;

            case "keysSilver2":
                FTUEHandler.Save("dailyGiftAwardSilverKeys", 5);

                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "SilverKeys", 5, "DailyGift", cardString);
                break;

            case "keysGold1":
                FTUEHandler.Save("dailyGiftAwardGoldKeys", 2);
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "GoldKeys", 2, "DailyGift", cardString);
                break;

            case "keysGold2":
                FTUEHandler.Save("dailyGiftAwardGoldKeys", 1);
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "GoldKeys", 1, "DailyGift", cardString);
                break;

            case "gold1":
                FTUEHandler.Save("dailyGiftAwardGold", 10);
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gold", 10, "DailyGift", cardString);
                break;

            case "gold2":
                FTUEHandler.Save("dailyGiftAwardGold", 15);
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gold", 15, "DailyGift", cardString);
                break;

            case "cash1":
                FTUEHandler.Save("dailyGiftAwardCash", 5000);
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Cash", 5000, "DailyGift", cardString);
                break;

            case "cash2":
                FTUEHandler.Save("dailyGiftAwardCash", 7500);
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Cash", 7500, "DailyGift", cardString);
                break;

            case "cashGold":
                FTUEHandler.Save("dailyGiftAwardGold", 10);
                FTUEHandler.Save("dailyGiftAwardCash", 3750);

                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gold", 10, "DailyGift", cardString);

                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Cash", 3750, "DailyGift", cardString);
                break;

            case "fuel":

                // Unlimited fuel lasts 28800 seconds, eight hours, from the flip; condition is
                // also set to 100 and pending fuel notifications are removed.
                FTUEHandler.Save("unlimitedFuelEndTimestamp", Timestamp() + 28800);
                FTUEHandler.Save("playerCondition", 100);
                FuelRegeneration.RemoveActiveFuelNotifications();
                break;

            case "raceReward":
                // Race reward and super nitrous each last one day from the flip.
                FTUEHandler.Save("raceRewardEndTimestamp", Timestamp() + 86400);
                break;

            case "superNitrous":
                FTUEHandler.Save("superNitrousEndTimestamp", Timestamp() + 86400);
                break;

            default:
                // Any name not listed above is handled as a car card: the row's _Info is saved as
                // the car to unlock.
                FTUEHandler.Save("dailyUnlockCarID", cardRow._Info);
                FTUEHandler.Save("dailyUnlockCar", true);
                break;
        }
    }

    /// <summary>
    /// Runs in two phases. It first creates or repairs the stored deck and builds the ten card
    /// objects in deck order with their faces set; then, as a coroutine, it fades out the overlay,
    /// waits while the cards move together, shuffles them and deals each into a grid slot.
    /// </summary>
    IEnumerator Start()
    {
        cardsDB = GameObject.Find("Data").GetComponent<CardsDailyGift>();

        // Create Deal, if none is available
        if (!FTUEHandler.Load("dailyGiftListCreated", false))
        {
            List<string> commonCards = new List<string>();
            List<string> rareCards = new List<string>();
            List<string> epicCards = new List<string>();
            List<string> carCards = new List<string>();

            // Each row lands in at most one bucket, tested in this order: rarity 0 is common and
            // rarity 1 is rare whatever their class; other rows of class car whose car is not
            // owned are car cards; the remaining rarity 2 rows are epic. Rows matching none are
            // left out.
            for (int i = 0; i < cardsDB.rowNames.Length; i++)
            {
                var cardRow = cardsDB.GetRow(cardsDB.rowNames[i]);
                if (cardRow._Rarity == 0)
                {
                    commonCards.Add(cardsDB.rowNames[i]);
                }
                else if (cardRow._Rarity == 1)
                {
                    rareCards.Add(cardsDB.rowNames[i]);
                }
                else if (cardRow._Class == "car" && !FTUEHandler.Load(cardRow._Info + "Owned", false))
                {
                    carCards.Add(cardsDB.rowNames[i]);
                }
                else if (cardRow._Rarity == 2)
                {
                    epicCards.Add(cardsDB.rowNames[i]);
                }
            }

            // Common: Up to 3
            KGFUtility.Shuffle(commonCards);
            // Until the first deck is built, keysBronze2 is moved to the front so it is the first
            // common card; Insert adds it even if it was not in the list.
            if (!FTUEHandler.Load("ftueDailyFuelCardAwarded", false))
            {
                commonCards.Remove("keysBronze2");
                commonCards.Insert(0, "keysBronze2");
                FTUEHandler.Save("ftueDailyFuelCardAwarded", true);
            }
            // Keeps the first three entries in distinct classes by removing later entries that
            // share a class with one of them; the bound is re-read each pass as the list shrinks.
            // Example: classes keys, gold, keys, cash become keys, gold, cash. Entries after the
            // third may still share a class with each other.
            for (int i = 0; i < Mathf.Min(3, commonCards.Count); i++)
            {
                string classToRemove = cardsDB.GetRow(commonCards[i])._Class;
                for (int j = i + 1; j < commonCards.Count; j++)
                {
                    if (cardsDB.GetRow(commonCards[j])._Class == classToRemove)
                    {
                        commonCards.RemoveAt(j);
                        j--;
                    }
                }
            }

            // Rare: Up to 4
            KGFUtility.Shuffle(rareCards);
            // The same thinning for rare cards, keeping four distinct classes at the front.
            for (int i = 0; i < Mathf.Min(4, rareCards.Count); i++)
            {
                string classToRemove = cardsDB.GetRow(rareCards[i])._Class;
                for (int j = i + 1; j < rareCards.Count; j++)
                {
                    if (cardsDB.GetRow(rareCards[j])._Class == classToRemove)
                    {
                        rareCards.RemoveAt(j);
                        j--;
                    }
                }
            }

            // Epic: up to 3
            KGFUtility.Shuffle(epicCards);
            // The same for epic cards, keeping three.
            for (int i = 0; i < Mathf.Min(3, epicCards.Count); i++)
            {
                string classToRemove = cardsDB.GetRow(epicCards[i])._Class;
                for (int j = i + 1; j < epicCards.Count; j++)
                {
                    if (cardsDB.GetRow(epicCards[j])._Class == classToRemove)
                    {
                        epicCards.RemoveAt(j);
                        j--;
                    }
                }
            }

            var tempCardsList = new List<string>();
            string debugString = "Daily Gift cards: \n";
            // Slots 0-2 come from common, 3-6 from rare and 7-9 from epic, each list read from
            // index 0 upward. With an unowned car available only nine slots are filled here and
            // the car becomes the tenth, so one epic slot is dropped: 3 + 4 + 2 + 1 = 10.
            for (int i = 0; i < (carCards.Count > 0 ? 9 : 10); i++)
            {
                int index = i < 3 ? i : i < 7 ? i - 3 : i - 7;
                List<string> currentCardList = i < 3 ? commonCards : i < 7 ? rareCards : epicCards;
                string cardToAdd = currentCardList[index];
                CardsDailyGiftRow cardRow = cardsDB.GetRow(cardToAdd);
                // A once-per-day card whose stored end time is still ahead is removed and the same
                // slot is tried again, so the next entry of that list slides into the same index.
                if (cardRow._OncePerDay && FTUEHandler.Load<int>("dailyGift" + cardToAdd + "EndTime", 0) - Timestamp() > 0)
                {
                    currentCardList.RemoveAt(index);
                    i--;
                    continue;
                }
                tempCardsList.Add(cardToAdd);
                debugString += cardToAdd + "\n";
            }
            if (carCards.Count > 0)
            {
                tempCardsList.Add(carCards[0]);
                debugString += carCards[0] + "\n";
            }
            Debug.Log(debugString);

            // The deck is stored as ten named entries and progress restarts at 0; the creation
            // time saved here later sets the lock time in TurnAround.
            for (int i = 0; i < 10; i++)
            {
                FTUEHandler.Save("dailyGiftDeckCard" + i, tempCardsList[i]);
            }
            FTUEHandler.Save("dailyGiftProgress", 0);
            FTUEHandler.Save("dailyGiftListCreated", true);
            FTUEHandler.Save("dailyGiftTimestamp", Timestamp());
        }
        else
        {
            // For an existing deck, the entries from the current progress onward are checked for a
            // car card whose car has since become owned; only the first such entry is replaced,
            // then the search stops.
            for (int progress = FTUEHandler.Load("dailyGiftProgress", 0); progress < 10; progress++)
            {
                var currentCard = FTUEHandler.Load<string>("dailyGiftDeckCard" + progress, null);
                if (currentCard.StartsWith("car"))
                {
                    CardsDailyGiftRow cardRow = cardsDB.GetRow(currentCard);
                    if (FTUEHandler.Load(cardRow._Info + "Owned", false))
                    {
                        // Candidates are rarity 2 rows not in any of the ten deck slots, split
                        // into unowned cars and all others.
                        List<string> epicCars = new List<string>();
                        List<string> epicCards = new List<string>();
                        for (int i = 0; i < cardsDB.rowNames.Length; i++)
                        {
                            var checkCardRow = cardsDB.GetRow(cardsDB.rowNames[i]);
                            bool isInDeck = false;
                            if (checkCardRow._Rarity == 2)
                            {
                                for (int x = 0; x < 10; x++)
                                {
                                    if (FTUEHandler.Load<string>("dailyGiftDeckCard" + x, null) == cardsDB.rowNames[i])
                                    {
                                        isInDeck = true;
                                        break;
                                    }
                                }
                                if (!isInDeck)
                                {
                                    if (checkCardRow._Class == "car" && !FTUEHandler.Load(checkCardRow._Info + "Owned", false))
                                    {
                                        epicCars.Add(cardsDB.rowNames[i]);
                                    }
                                    else if (checkCardRow._Rarity == 2)
                                    {
                                        epicCards.Add(cardsDB.rowNames[i]);
                                    }
                                }
                            }
                        }
                        // Replacement order is the first unowned epic car, then the first other
                        // epic card, then keysGold2 if both lists are empty; the lists are not
                        // shuffled, so the pick follows database row order.
                        if (epicCars.Count > 0)
                        {
                            FTUEHandler.Save("dailyGiftDeckCard" + progress, epicCars[0]);
                        }
                        else if (epicCards.Count > 0)
                        {
                            FTUEHandler.Save("dailyGiftDeckCard" + progress, epicCards[0]);
                        }
                        else
                        {
                            FTUEHandler.Save("dailyGiftDeckCard" + progress, "keysGold2");
                        }
                        break;
                    }
                }
            }
        }
        // Shows the number of the next flip: progress 0 reads 1/10.
        remainingCards.text = (FTUEHandler.Load("dailyGiftProgress", 0) + 1) + "/10";
        activeCards = new List<GameObject>();

        var allTables = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
        foreach (var table in allTables)
        {
            if (table.referenceName == "cardImages")
            {
                cardImages = table;
                break;
            }
        }

        // Card objects are created in deck order with their faces already set, so claimed cards
        // can be marked from their opened flags before the shuffle moves them.
        for (int i = 0; i < 10; i++)
        {
            var cardString = FTUEHandler.Load<string>("dailyGiftDeckCard" + i, null);
            GameObject card = Instantiate(cardPrefab);
            DailyGiftCard cardObj = card.GetComponent<DailyGiftCard>();
            CardsDailyGiftRow cardRow = cardsDB.GetRow(cardString);

            activeCards.Add(card);

            cardObj.SetValues(cardString, cardRow._Name, (Sprite)cardImages.hashTable["daily" + cardRow._Class]);
            cardObj.ShowFront();

            if (FTUEHandler.Load("dailyGift" + cardObj.identifier + "Opened", false))
            {
                cardObj.SetClaimed();
            }

            card.transform.SetParent(transform, false);
            card.transform.SetSiblingIndex(2);
            card.SetActive(true);
            RectTransform cardRect = (RectTransform)card.transform;
            cardRect.anchorMin = new Vector2(0.5f, 0.5f);
            cardRect.anchorMax = new Vector2(0.5f, 0.5f);
            // Card scale 294/447 and image scale 447/294 multiply to 1.
            cardRect.localScale = Vector3.one * 294f / 447f;
            cardObj.cardObjectImage.transform.localScale = Vector3.one * 447f / 294f;
            // Random.Range with ints excludes the maximum, so the tilt is a whole number from -5
            // to 4 degrees; a y of 180 turns the card around.
            cardRect.localEulerAngles = new Vector3(0f, 180f, Random.Range(-5, 5));

            // i % 5 gives x offsets -660, -330, 0, 330 and 660; the first five cards start at y
            // -240 and the rest at 240.
            cardRect.anchoredPosition = new Vector2(((i % 5) - 2f) * 330f, (i / 5) >= 1 ? 240f : -240f);
            // After a 2.75 second pause the cards slide to (0, -1250) one after another, 0.1
            // seconds apart in deck order.
            UIAnimation.AddPosition(cardRect, Time.time + 2.75f + i * 0.1f, 0.35f, new Vector2(0f, -1250f), EaseType.QuintInEasing);
        }

        UIAnimation.AddAlphaAnimation(overlayCG, Time.time, 0.3f, 0f, EaseType.LinearEasing);

        // The 2.5 second wait, ten 0.1 second sound steps and the final 0.25 seconds put the
        // shuffle about 3.75 seconds after the cards were created.
        yield return new WaitForSeconds(2.5f);

        overlayCG.gameObject.SetActive(false);

        for (int i = 0; i < 10; i++)
        {
            AudioSystem.PlayRandom("dealCards");
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.25f);

        // Shuffling the objects makes each deal slot a random card, so grid position says nothing
        // about deck order.
        KGFUtility.Shuffle(activeCards);

        for (int i = 0; i < 10; i++)
        {
            RectTransform rT = (RectTransform)activeCards[i].transform;
            // The rows are swapped compared with the starting layout: cards 0-4 now go to y 240
            // and 5-9 to y -240.
            UIAnimation.AddPosition(rT, 0.35f, new Vector2(((i % 5) - 2f) * 330f, (i / 5) < 1 ? 240f : -240f), EaseType.QuintOutEasing);

            DailyGiftCard cardObj = activeCards[i].GetComponent<DailyGiftCard>();
            // Claimed cards are dealt face up with y at 180, as at creation; unclaimed ones show
            // their back at y 0 and can be tapped.
            if (FTUEHandler.Load("dailyGift" + cardObj.identifier + "Opened", false))
            {
                cardObj.ShowFront();
                cardObj.SetClaimed();
                rT.localEulerAngles = new Vector3(0f, 180f, Random.Range(-5, 5));
            }
            else
            {
                cardObj.ShowBack();
                rT.localEulerAngles = new Vector3(0f, 0f, Random.Range(-5, 5));
            }
            AudioSystem.PlayRandom("dealCards");
            // Each card's tap handler is attached once it is dealt face down, and none once a card
            // has been flipped.
            if (!cardTurned)
                cardObj.backClick = TurnAround;

            yield return new WaitForSeconds(0.25f);
        }
    }
}
