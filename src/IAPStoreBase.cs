/*
 * Drives a special-offer popup that sells one of two bundles, chosen by showCashBundle: the
 * cash-only "moneyTalks" bundle, or the "kickoffBundle" of cash, gold and bronze, silver and gold
 * keys. OnEnable fills the offer texts from the InAppPurchases rows and the price from IAPInit.
 * PurchaseClick fades in an overlay, asks IAPInit to buy and looks up the top-bar counters. On
 * success, PurchaseCallback adds the bundle amounts to the saved balances and starts AnimateMoney,
 * which counts those counters up to the new totals. The overlay fades back out after every result.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Google2u;
using System.Text;
using System.Collections;

public class IAPStoreBase : MonoBehaviour {
    public Text cashTopBarNumberText, goldTopBarNumberText, cashOfferText, goldOfferText, keysOfferText, priceText, nameText;
    public Text[] keyTopBarNumberTexts; //Used for the visuals.

    public Button buyButton;
    public CanvasGroup fadeCanvasGroup;

    /// <summary>
    /// Chosen per instance; it decides which bundle every method below reads, saves and displays.
    /// </summary>
    public bool showCashBundle = false;

    void OnEnable() {
        InAppPurchases inAppPurchasesDB = GameObject.Find("Data").GetComponent<InAppPurchases>();

        Product p = null;

        if (showCashBundle) {
            InAppPurchasesRow moneysTalking = inAppPurchasesDB.GetRow("moneyTalks");
            // The product stays null when IAPInit is absent or not yet initialized, which leads to
            // the unavailable state below.
            p = IAPInit.singleton == null ? null : IAPInit.singleton.GetProduct("moneyTalks");

            // The n0 format adds group separators, so 25000 shows as 25,000 in an English culture.
            cashOfferText.text = string.Format("{0:n0}", moneysTalking._AmountTotal);
            nameText.text = Localization.GetString(moneysTalking._NameReference);
        } else {
            InAppPurchasesRow kickoffGold = inAppPurchasesDB.GetRow("kickoffBundleGold");
            InAppPurchasesRow kickoffCash = inAppPurchasesDB.GetRow("kickoffBundleCash");
            InAppPurchasesRow kickoffBKeys = inAppPurchasesDB.GetRow("kickoffBundleBronzeKeys");
            InAppPurchasesRow kickoffSKeys = inAppPurchasesDB.GetRow("kickoffBundleSilverKeys");
            InAppPurchasesRow kickoffGKeys = inAppPurchasesDB.GetRow("kickoffBundleGoldKeys");

            p = IAPInit.singleton == null ? null : IAPInit.singleton.GetProduct("kickoffBundle");

            cashOfferText.text = string.Format("{0:n0}", kickoffCash._AmountTotal);
            goldOfferText.text = kickoffGold._AmountTotal.ToString();
            // Shows the three key amounts in bronze, silver, gold order, separated by slashes.
            keysOfferText.text = kickoffBKeys._AmountTotal.ToString() + " / " + kickoffSKeys._AmountTotal.ToString() + " / " + kickoffGKeys._AmountTotal.ToString();
            nameText.text = Localization.GetString(kickoffGold._NameReference);
        }

        if (p != null) {
            priceText.text = p.metadata.localizedPriceString;
            // Disabling the Button component stops clicks while the button stays visible.
            buyButton.enabled = true;
        } else {
            priceText.text = "UNAVAILABLE";
            buyButton.enabled = false;
        }
    }

    public void PurchaseClick() {
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.25f, 1, EaseType.LinearEasing);

        // Only the success path of PurchaseCallback reads the top-bar texts found below; a failure
        // reported at once by Purchase does not need them.
        IAPInit.singleton.Purchase(showCashBundle ? "moneyTalks" : "kickoffBundle", PurchaseCallback);

        //Find top bar references.
        Transform topBar = PopupHandler.singleton.transform.parent.Find("TopBar");
        cashTopBarNumberText = topBar.Find("Money/CashText").GetComponent<Text>();

        if (!showCashBundle) {
            goldTopBarNumberText = topBar.Find("Money/GoldText").GetComponent<Text>();

            for (int i = 0; i < 3; i++) {
                // keyTopBarNumberTexts must already hold at least three slots; they are filled
                // from "Keys (1)" through "Keys (3)".
                keyTopBarNumberTexts[i] = topBar.Find("Key Center/Keys/Keys (" + (i + 1) + ")/Text").GetComponent<Text>();
            }
        }
    }

    /// <summary>
    /// After the delay, each frame shows start + (end − start) · t / duration, rounded: going from
    /// 1,000 to 6,000 cash, halfway through shows 3,500. The last frame ends with t below duration,
    /// so the exact end values are written after the loop.
    /// </summary>
    IEnumerator AnimateMoney(int startCashValue, int endCashValue, int startGoldValue, int endGoldValue, int[] startKeyValues, int[] endKeyValues, float delay, float duration) {
        yield return new WaitForSeconds(delay);

        float t = 0;
        AudioSystem.Play("moneyGain");

        while (t < duration) {
            cashTopBarNumberText.text = string.Format("{0:n0}", Mathf.RoundToInt(startCashValue + (endCashValue - startCashValue) * (t / duration)));

            if (!showCashBundle) {
                // Gold uses plain {0}, so unlike cash and keys it shows without group separators.
                goldTopBarNumberText.text = string.Format("{0}", Mathf.RoundToInt(startGoldValue + (endGoldValue - startGoldValue) * (t / duration)));

                for (int i = 0; i < 3; i++) {
                    keyTopBarNumberTexts[i].text = string.Format("{0:n0}", Mathf.RoundToInt(startKeyValues[i] + (endKeyValues[i] - startKeyValues[i]) * (t / duration)));
                }
            }

            t += Time.deltaTime;
            yield return null;
        }

        cashTopBarNumberText.text = string.Format("{0:n0}", endCashValue);

        // Gold and keys are written only for the kickoff bundle; the cash bundle instead closes
        // the offer popup once the count-up ends.
        if (!showCashBundle) {
            goldTopBarNumberText.text = string.Format("{0}", endGoldValue);

            for (int i = 0; i < 3; i++) {
                keyTopBarNumberTexts[i].text = string.Format("{0:n0}", endKeyValues[i]);
            }
        } else {
            //Cash bundle, automatically close shop.
            PopupHandler.singleton.specialOfferPopup.Exit();
        }
    }

    public void PurchaseCallback(string id, bool success) {
        if (success) {
            // Every load and save below uses these same encrypted settings for the player
            // balances.
            ES2Settings testSettings = new ES2Settings();
            testSettings.encrypt = true;
            testSettings.encryptionPassword = "ES2_ENCRYPTION_PASSWORD";

            //Success!
            InAppPurchases inAppPurchasesDB = GameObject.Find("Data").GetComponent<InAppPurchases>();

            if (showCashBundle) { //Cash offer
                // Only the cash-bundle branch records a purchase flag through FTUEHandler; the
                // kickoff branch sets none.
                FTUEHandler.Save("IAPPurchasedBundle" + 2, true);

                InAppPurchasesRow moneysTalking = inAppPurchasesDB.GetRow("moneyTalks");

                // Cash and gold are loaded without an Exists check, so they are expected to be
                // saved already, while each key count falls back to 0.
                int cash = ES2.Load<int>("defaultFile.txt?tag=playerCashMoney", testSettings);
                ES2.Save(cash + moneysTalking._AmountTotal, "defaultFile.txt?tag=playerCashMoney", testSettings);

                int gold = ES2.Load<int>("defaultFile.txt?tag=playerGoldMoney", testSettings);

                int[] keys = new int[3];
                keys[0] = ES2.Exists("defaultFile.txt?tag=bronzeKeys", testSettings) ? ES2.Load<int>("defaultFile.txt?tag=bronzeKeys", testSettings) : 0;
                keys[1] = ES2.Exists("defaultFile.txt?tag=silverKeys", testSettings) ? ES2.Load<int>("defaultFile.txt?tag=silverKeys", testSettings) : 0;
                keys[2] = ES2.Exists("defaultFile.txt?tag=goldKeys", testSettings) ? ES2.Load<int>("defaultFile.txt?tag=goldKeys", testSettings) : 0;

                // Gold and keys are passed as both start and end, so only cash counts up.
                StartCoroutine(AnimateMoney(cash, cash + moneysTalking._AmountTotal, gold, gold, keys, keys, 0.5f, 0.5f));
            } else { //Kickoff bundle
                InAppPurchasesRow kickoffGold = inAppPurchasesDB.GetRow("kickoffBundleGold");
                InAppPurchasesRow kickoffCash = inAppPurchasesDB.GetRow("kickoffBundleCash");
                InAppPurchasesRow kickoffBKeys = inAppPurchasesDB.GetRow("kickoffBundleBronzeKeys");
                InAppPurchasesRow kickoffSKeys = inAppPurchasesDB.GetRow("kickoffBundleSilverKeys");
                InAppPurchasesRow kickoffGKeys = inAppPurchasesDB.GetRow("kickoffBundleGoldKeys");

                int cash = ES2.Load<int>("defaultFile.txt?tag=playerCashMoney", testSettings);
                // New balances are saved before the animation starts, so the stored totals are
                // final even if the count-up never finishes.
                ES2.Save(cash + kickoffCash._AmountTotal, "defaultFile.txt?tag=playerCashMoney", testSettings);

                int gold = ES2.Load<int>("defaultFile.txt?tag=playerGoldMoney", testSettings);
                ES2.Save(gold + kickoffGold._AmountTotal, "defaultFile.txt?tag=playerGoldMoney", testSettings);

                int[] keys = new int[3];
                keys[0] = ES2.Exists("defaultFile.txt?tag=bronzeKeys", testSettings) ? ES2.Load<int>("defaultFile.txt?tag=bronzeKeys", testSettings) : 0;
                keys[1] = ES2.Exists("defaultFile.txt?tag=silverKeys", testSettings) ? ES2.Load<int>("defaultFile.txt?tag=silverKeys", testSettings) : 0;
                keys[2] = ES2.Exists("defaultFile.txt?tag=goldKeys", testSettings) ? ES2.Load<int>("defaultFile.txt?tag=goldKeys", testSettings) : 0;

                int[] newKeyValues = new int[3];

                newKeyValues[0] = keys[0] + kickoffBKeys._AmountTotal;
                newKeyValues[1] = keys[1] + kickoffSKeys._AmountTotal;
                newKeyValues[2] = keys[2] + kickoffGKeys._AmountTotal;

                ES2.Save(newKeyValues[0], "defaultFile.txt?tag=bronzeKeys", testSettings);
                ES2.Save(newKeyValues[1], "defaultFile.txt?tag=silverKeys", testSettings);
                ES2.Save(newKeyValues[2], "defaultFile.txt?tag=goldKeys", testSettings);

                // Keys count from the loaded values to newKeyValues; for example, 2 bronze plus a
                // bundle of 5 counts from 2 up to 7.
                StartCoroutine(AnimateMoney(cash, cash + kickoffCash._AmountTotal, gold, gold + kickoffGold._AmountTotal, keys, newKeyValues, 0.5f, 0.5f));
            }
        }

        // Removes the fade-in still attached so it cannot override the fade back to 0, which also
        // runs when the purchase fails.
        foreach (UIAnimation u in fadeCanvasGroup.GetComponents<UIAnimation>())
            Destroy(u);
        UIAnimation.AddAlphaAnimation(fadeCanvasGroup, Time.time, 0.25f, 0, EaseType.LinearEasing);
    }
}
