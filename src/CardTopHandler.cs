/*
 * Fills three card slots from saved data. For each slot it loads the saved card identifier, looks
 * up that card's row in the cards database on the "Data" object, and looks up its sprite in that
 * object's "cardImages" table. It then shows the card face up, or shows the empty child and the
 * card back if the slot has nothing saved. This runs on Start and whenever UpdateCards is called.
 */
using UnityEngine;
using ES2Types;

public class CardTopHandler : MonoBehaviour {

    /// <summary>
    /// Needs at least three entries, each with at least two children: child 0 is shown for an empty
    /// slot and child 1 for a filled one.
    /// </summary>
    public CardObject[] cards;

    private Google2u.Cards cardsDB;
    private PlayMakerHashTableProxy cardImages;

	// Use this for initialization
	void Start () {
        _UpdateCards();
	}

    public void UpdateCards()
    {
        _UpdateCards();
    }

    void _UpdateCards()
    {
        // The database component is looked up once and cached; the image table is searched again
        // on every update.
        if (cardsDB == null)
        {
            cardsDB = GameObject.Find("Data").GetComponent<Google2u.Cards>();
        }

        PlayMakerHashTableProxy[] allTables = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
        foreach (PlayMakerHashTableProxy table in allTables)
        {
            // The first table with a matching name wins; if none matches, cardImages keeps its
            // earlier value.
            if (table.referenceName == "cardImages")
            {
                cardImages = table;
                break;
            }
        }

        for (int i = 0; i < 3; ++i)
        {
            string activeCard = ES2.Exists("defaultFile.txt?tag=playerCardSlot" + i) ? ES2.Load<string>("defaultFile.txt?tag=playerCardSlot" + i) : null;
            if (activeCard != null)
            {
                cards[i].transform.GetChild(0).gameObject.SetActive(false);
                cards[i].transform.GetChild(1).gameObject.SetActive(true);

                Google2u.CardsRow row = cardsDB.GetRow(activeCard);

                // A missing level reads as 1 and a missing count as 0; maxProgress is
                // CardHandler.CardRequirement for that level.
                int level = ES2.Exists("defaultFile.txt?tag=card" + activeCard + "Level") ? ES2.Load<int>("defaultFile.txt?tag=card" + activeCard + "Level") : 1;
                int progress = ES2.Exists("defaultFile.txt?tag=card" + activeCard + "CardCount") ? ES2.Load<int>("defaultFile.txt?tag=card" + activeCard + "CardCount") : 0;

                // The saved identifier must exist both in the database and in the image table.
                cards[i].SetValues(activeCard, row._Name, (Sprite)cardImages.hashTable[activeCard], level, progress, CardHandler.CardRequirement(level), row._Rarity, row._Active, row);
                cards[i].ShowFront();
            }
            else
            {
                cards[i].transform.GetChild(0).gameObject.SetActive(true);
                cards[i].transform.GetChild(1).gameObject.SetActive(false);

                cards[i].ShowBack();
            }
        }
    }
}
