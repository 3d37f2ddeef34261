/*
 * Drives the daily gift button and applies the rewards earned in the card deal. Start first runs
 * AnimateRewardValues, which moves the pending dailyGiftAward amounts written by DailyGiftDealer
 * into the player's balances and counts the top-bar texts up. It then hides the object before the
 * required FTUE step, waits for the base FTUE to finish, may show an availability popup, and
 * refreshes the button every second. The button state comes from the nextFreeGift and
 * dailyGiftDelay timestamps, and both a free claim and a confirmed purchase fade to black and load
 * the DailyGiftDealer scene.
 */
using GameAnalyticsSDK;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DailyGiftObject : MonoBehaviour
{
    public GameObject goldPurchaseButton;
    public GameObject freeClaimButton;
    public GameObject disabledButton;
    public Animator glowAnimator;
    public GameObject arrowObject;
    public Text remainingTimeText;

    public CanvasGroup overlayCG;

    /// <summary>
    /// Set by GetForFree to end Start's once-a-second refresh, so the buttons are not switched back
    /// while the scene fades out.
    /// </summary>
    private bool abort = false;

    private int Timestamp()
    {
        return (int)(System.DateTime.Now.ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// All five resources are handled alike, one per frame: read the balance and the pending award,
    /// save their sum, zero the pending key and broadcast a flare event if the award is positive.
    /// Nothing is committed before the half-second wait, so if the object is deactivated or
    /// destroyed first the pending values stay stored.
    /// </summary>
    IEnumerator AnimateRewardValues()
    {
        yield return new WaitForSeconds(0.5f);
        bool rewards = false;

        // it's a horrible way to find the money indicators
        Transform topBar = PopupHandler.singleton.transform.parent.Find("TopBar");
        // Index 0 is gold, 1 cash, 2 bronze keys, 3 silver keys and 4 gold keys.
        int[] startValues = new int[5];
        int[] changeValues = new int[5];
        Text[] texts = new Text[5];

        startValues[0] = FTUEHandler.Load("playerGoldMoney", 0);
        changeValues[0] = FTUEHandler.Load("dailyGiftAwardGold", 0);
        texts[0] = topBar.Find("Money/GoldText").GetComponent<Text>();
        FTUEHandler.Save("playerGoldMoney", startValues[0] + changeValues[0]);
        FTUEHandler.Save("dailyGiftAwardGold", 0);
        if (changeValues[0] > 0)
        {
            PlayMakerFSM.BroadcastEvent("SHOWGOLDFLARE");
            rewards = true;
        }

        yield return null;
        startValues[1] = FTUEHandler.Load("playerCashMoney", 0);
        changeValues[1] = FTUEHandler.Load("dailyGiftAwardCash", 0);
        texts[1] = topBar.Find("Money/CashText").GetComponent<Text>();
        FTUEHandler.Save("playerCashMoney", startValues[1] + changeValues[1]);
        FTUEHandler.Save("dailyGiftAwardCash", 0);
        if (changeValues[1] > 0)
        {
            PlayMakerFSM.BroadcastEvent("SHOWCASHFLARE");
            rewards = true;
        }

        yield return null;
        startValues[2] = FTUEHandler.Load("bronzeKeys", 0);
        changeValues[2] = FTUEHandler.Load("dailyGiftAwardBronzeKeys", 0);
        texts[2] = topBar.Find("Key Center/Keys/Keys (1)/Text").GetComponent<Text>();
        FTUEHandler.Save("bronzeKeys", startValues[2] + changeValues[2]);
        FTUEHandler.Save("dailyGiftAwardBronzeKeys", 0);
        if (changeValues[2] > 0)
        {
            PlayMakerFSM.BroadcastEvent("SHOWBRONZEFLARE");
            rewards = true;
        }

        yield return null;
        startValues[3] = FTUEHandler.Load("silverKeys", 0);
        changeValues[3] = FTUEHandler.Load("dailyGiftAwardSilverKeys", 0);
        texts[3] = topBar.Find("Key Center/Keys/Keys (2)/Text").GetComponent<Text>();
        FTUEHandler.Save("silverKeys", startValues[3] + changeValues[3]);
        FTUEHandler.Save("dailyGiftAwardSilverKeys", 0);
        if (changeValues[3] > 0)
        {
            PlayMakerFSM.BroadcastEvent("SHOWSILVERFLARE");
            rewards = true;
        }

        yield return null;
        startValues[4] = FTUEHandler.Load("goldKeys", 0);
        changeValues[4] = FTUEHandler.Load("dailyGiftAwardGoldKeys", 0);
        texts[4] = topBar.Find("Key Center/Keys/Keys (3)/Text").GetComponent<Text>();
        FTUEHandler.Save("goldKeys", startValues[4] + changeValues[4]);
        FTUEHandler.Save("dailyGiftAwardGoldKeys", 0);
        if (changeValues[4] > 0)
        {
            PlayMakerFSM.BroadcastEvent("SHOWGOLDKEYFLARE");
            rewards = true;
        }

        yield return null;

        if (rewards)
        {
            AudioSystem.Play("moneyGain");
        }

        float t = 0f;
        float duration = 0.5f;
        while (t < duration)
        {
            for (int i = 0; i < 5; i++)
            {
                // Linear count-up over 0.5 seconds: a start of 100 with a change of 10 shows 105
                // at t = 0.25. Cash, index 1, is formatted with group separators.
                texts[i].text = string.Format(i != 1 ? "{0}" : "{0:n0}", Mathf.RoundToInt(startValues[i] + changeValues[i] * (t / duration)));
            }
            t += Time.deltaTime;
            yield return null;
        }

        // The loop stops before t reaches the duration, so the exact totals are written once at
        // the end.
        for (int i = 0; i < 5; i++)
        {
            texts[i].text = string.Format(i != 1 ? "{0}" : "{0:n0}", startValues[i] + changeValues[i]);
        }
    }

    /// <summary>
    /// Picks one of three button states: disabled while the finished deck is locked, gold purchase
    /// while the free gift is on cooldown, and free claim otherwise; the lock check comes first and
    /// returns early.
    /// </summary>
    private void HandleObject(bool showArrow)
    {
        // Unable
        if (Timestamp() < FTUEHandler.Load("dailyGiftDelay", 0))
        {
            disabledButton.SetActive(true);
            goldPurchaseButton.SetActive(false);
            freeClaimButton.SetActive(false);
            glowAnimator.enabled = false;
            // The countdown uses the later of the two deadlines. Under an hour it shows minutes
            // rounded up, so 59.5 minutes reads 60 MIN; otherwise hours rounded up, so 90 minutes
            // reads 2 H.
            System.TimeSpan timeDiff = System.TimeSpan.FromSeconds(Mathf.Max(FTUEHandler.Load("nextFreeGift", 0) - Timestamp(), FTUEHandler.Load("dailyGiftDelay", 0) - Timestamp()));
            if (timeDiff.TotalMinutes == 60)
            {
                timeDiff = timeDiff.Add(new System.TimeSpan(0, 1, 0));
            }
            if (timeDiff.Hours > 0)
            {
                remainingTimeText.text = Mathf.CeilToInt((float)timeDiff.TotalHours).ToString() + " H";
            }
            else
            {
                remainingTimeText.text = Mathf.CeilToInt((float)timeDiff.TotalMinutes).ToString() + " MIN";
            }
            remainingTimeText.transform.parent.gameObject.SetActive(true);
            return;
        }
        
        // Gold
        if (FTUEHandler.Load("nextFreeGift", 0) > Timestamp())
        {
            goldPurchaseButton.SetActive(true);
            freeClaimButton.SetActive(false);
            disabledButton.SetActive(false);
            glowAnimator.enabled = false;
            System.TimeSpan timeDiff = System.TimeSpan.FromSeconds(FTUEHandler.Load("nextFreeGift", 0) - Timestamp());
            if (timeDiff.TotalMinutes == 60)
            {
                timeDiff = timeDiff.Add(new System.TimeSpan(0, 1, 0));
            }
            if (timeDiff.Hours > 0)
            {
                remainingTimeText.text = Mathf.CeilToInt((float)timeDiff.TotalHours).ToString() + " H";
            }
            else
            {
                remainingTimeText.text = Mathf.CeilToInt((float)timeDiff.TotalMinutes).ToString() + " MIN";
            }
            remainingTimeText.transform.parent.gameObject.SetActive(true);
        }
        // Free
        else
        {
            goldPurchaseButton.SetActive(false);
            freeClaimButton.SetActive(true);
            disabledButton.SetActive(false);
            glowAnimator.enabled = true;
            remainingTimeText.transform.parent.gameObject.SetActive(false);
            // The arrow shows only when the caller asks for it and firstGuidanceShown is not yet
            // set; GetForFree sets that flag.
            arrowObject.SetActive(showArrow && !FTUEHandler.Load("firstGuidanceShown", false));
        }
    }

    /// <summary>
    /// Rewards are applied before the FTUE check. The first HandleObject call passes false, so no
    /// arrow appears while the base FTUE is still running.
    /// </summary>
    IEnumerator Start()
    {
        StartCoroutine(AnimateRewardValues());
        int ftueProgress = FTUEHandler.Load<int>("ftue_state", (int)FTUEHandler.FTUEState.FTUE_STATE_INTRODUCTION);
        if (ftueProgress < (int)FTUEHandler.FTUEState.FTUE_STATE_GARAGE_REWARDED_CAR)
        {
            gameObject.SetActive(false);
            GameObject.Destroy(this);
            yield break;
        }

        HandleObject(false);

        while (!FTUEHandler.Load("finishedBaseFTUE", false))
        {
            yield return null;
        }

        // The popup appears once per cooldown: nextFreeGift must have passed and be greater than
        // the last announced value, which is then stored. On a new save the defaults give 0 > -1,
        // so it shows once.
        if (FTUEHandler.Load("nextFreeGift", 0) < Timestamp() && FTUEHandler.Load("nextFreeGift", 0) > FTUEHandler.Load("nextFreeGiftTipShown", -1))
        {
            PopupHandler.singleton.dailyCardAvailablePopup.Display(gameObject);
            FTUEHandler.Save("nextFreeGiftTipShown", FTUEHandler.Load("nextFreeGift", 0));
        }

        while (!abort)
        {
            HandleObject(true);

            yield return new WaitForSeconds(1f);
        }

    }

    /// <summary>
    /// Fades the overlay to opaque black over 0.3 seconds after the given delay, then loads the
    /// dealer scene.
    /// </summary>
    private IEnumerator LoadDailyGiftDealer(float delay)
    {
        yield return new WaitForSeconds(delay);
        overlayCG.GetComponent<Image>().color = Color.black;
        UIAnimation.AddAlphaAnimation(overlayCG, Time.time, 0.3f, 1f, EaseType.LinearEasing);

        yield return new WaitForSeconds(0.3f);
        SceneManager.LoadScene("DailyGiftDealer");
    }

    /// <summary>
    /// Callback set on the purchase popup; only result 1 loads the dealer.
    /// </summary>
    void PopupEvent(int num)
    {
        if (num == 1)
        {
            StartCoroutine(LoadDailyGiftDealer(0.5f));
        }
    }

    /// <summary>
    /// With enough gold the purchase popup is shown and its result goes to PopupEvent; otherwise
    /// the short-of-funds popup sends the player to the store and records the return point,
    /// FinishStats from a level scene or else the current scene name.
    /// </summary>
    public void Purchase(int goldUsage)
    {
        if (FTUEHandler.Load("playerGoldMoney", 0) >= goldUsage)
        {
            GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Gold", goldUsage, "DailyGift", "DailyGift");
            AudioSystem.Play("buttonTapPositive");
            PopupHandler.singleton.dailyPurchasePopup.Display(gameObject);
            PopupHandler.singleton.dailyPurchasePopup.delegateEvent = PopupEvent;
        }
        else
        {
            PopupHandler.singleton.shortOfFundsPopup.Display(gameObject);
            PopupHandler.singleton.shortOfFundsPopup.automaticallyGoToStoreScene = true;
            PlayMakerGlobals.Instance.Variables.GetFsmString("IAPShopPreviousLevel").Value = Utility.IsLevelScene() ? "FinishStats" : SceneManager.GetActiveScene().name;
            AudioSystem.Play("contentLocked");
        }
    }

    public void GetForFree()
    {
        AudioSystem.Play("buttonTapPositive");
        abort = true;
        // The next free gift opens one day after this claim; HandleObject and the popup check
        // compare against this value.
        FTUEHandler.Save("nextFreeGift", Timestamp() + 86400);
        StartCoroutine(LoadDailyGiftDealer(0f));
        FTUEHandler.Save("firstGuidanceShown", true);
    }

}
