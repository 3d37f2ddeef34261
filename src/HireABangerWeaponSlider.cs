/*
 * Builds an endlessly scrolling row of weapon buttons, one per weapon database row. Awake finds
 * the icon lookup table before Start uses it. Start reads the player's saved tier and creates
 * buttons until the row is wider than the slider. It then passes the content width to the base
 * slider. The overrides supply names, sprites and the selection event to the base class.
 */
using UnityEngine;
using Google2u;
using UnityEngine.UI;

public class HireABangerWeaponSlider : EndlessButtonSlider {
    public Weapons weaponDatabase;
    private PlayMakerHashTableProxy spriteHashTableProxy;

    public void Awake() {
        //Find the weapon icons among our PlayMakerHashTableProxys.
        var p = GameObject.Find("Data").GetComponents<PlayMakerHashTableProxy>();
        foreach (PlayMakerHashTableProxy c in p) {
            if (c.referenceName == "bangerWeaponIcons") {
                spriteHashTableProxy = c;
                break;
            }
        }
    }

    protected override float GetSpacing() {
        // Shares the canvas width left after a fixed 572 and five button widths across five gaps;
        // for example, a canvas 1920 wide with 200-wide buttons gives (1920 − 572 − 1000) / 5 =
        // 69.6.
        return (((RectTransform)GetComponentInParent<Canvas>().transform).sizeDelta.x - 572 - (5 * GetPureObjectWidth())) / 5;
    }

    public void Start() {
        //Iterate through all the weapons, generating buttons for them.
        int currentPlayerTier = 1;

        //Get player's progression.
        if (ES2.Exists("defaultFile.txt?tag=playerUnlockedTier"))
            currentPlayerTier = ES2.Load<int>("defaultFile.txt?tag=playerUnlockedTier");

        // Each step includes one spacing, so the finished row's width is the total minus one
        // spacing.
        _objectSize = prefabGameObject.GetComponent<LayoutElement>().preferredWidth + layoutGroup.spacing;

        float totalWidth = 0;

        // Forces a layout pass so the slider's rect width is current before the loop compares
        // against it.
        Canvas.ForceUpdateCanvases();

        // Repeats the whole row list until the slider is covered. The length check stops an
        // endless loop on an empty database.
        while (totalWidth - layoutGroup.spacing < sliderRectTransform.rect.width && GetDatabaseStrings().Length > 0) {
            foreach (string rowName in GetDatabaseStrings()) {
                GameObject newObject = Instantiate(prefabGameObject);
                newObject.name = rowName;
                newObject.SetActive(true);

                newObject.transform.SetParent(slideContainerRectTransform, false);

                // A player with no saved tier counts as tier 1, so only weapons above tier 1 get
                // the lock overlay.
                newObject.GetComponent<EndlessButtonElement>().image.sprite = GetSpriteForID(rowName);
                newObject.GetComponent<EndlessButtonElement>().text.text = GetStringForID(rowName);

                //Show the overlay if the player hasn't unlocked this weapon's tier.
                newObject.GetComponent<EndlessButtonElement>().image.transform.GetChild(0).gameObject.SetActive(weaponDatabase.GetRow(rowName)._Tier > currentPlayerTier);

                totalWidth += _objectSize;
            }
        }

        //Init our initial position and values.
        SetInitialPosition(totalWidth - layoutGroup.spacing);
    }

    protected override string[] GetDatabaseStrings() {
        return weaponDatabase.rowNames;
    }

    protected override Sprite GetSpriteForID(string id) {
        // Relies on Awake having found the table; the row name is the key.
        return (Sprite)spriteHashTableProxy._hashTable[id];
    }

    protected override string GetStringForID(string id) {
        return weaponDatabase.GetRow(id)._Name;
    }

    protected override string GetEventID() {
        return "WEAPONSELECTED";
    }
}
