/*
 * Drives one card view. SetValues fills the name, art, level, progress bar and text, arrow sprite,
 * rarity pip and type icon from a cards row, and SetLocked greys the card out instead.
 * AnimateToStats tweens from the stored level and progress to new values. The y rotation picks the
 * face: LateUpdate shows the front between 90 and 270 degrees and the back otherwise, and
 * ClickFront and ClickBack fire their delegates only when the card sits within a degree of 180 or
 * 0. LateUpdate also counter-scales the level, max-level and progress text objects so they keep
 * their size while the card is scaled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CardObject : MonoBehaviour
{

    /// <summary>
    /// Callback type for frontClick and backClick; it receives the card that was clicked.
    /// </summary>
    public delegate void CardClick(CardObject card);

    [HideInInspector]
    public string identifier;
    public GameObject lockObject;
    public GameObject cardFrontObject;
    public GameObject cardBackObject;
    public Image cardObjectImage;
    public Text nameText;
    public Text cardLevel;
    public GameObject levelObject;
    public CanvasGroup levelUpgradeCanvasGroup;
    public GameObject rarityContainerObject;
    public CanvasGroup canvasGroup;
    public AdvancedProgressBar progressBar;
    public Text progressText;
    public GameObject progressArrowObject;
    public Sprite progressArrowSprite;
    public Sprite progressArrowAltSprite;
    public GameObject maxLevelObject;
    public Image typeImage;
    public Sprite[] typeSprites;

    /// <summary>
    /// Starts true, and only SetLocked changes it, to false; nothing in this class sets it back.
    /// </summary>
    public bool isAvailableToUser = true;

    /// <summary>
    /// Reads the lock object's own active flag, so it is true whenever that object is active, as
    /// SetLocked(true) makes it; SetLocked(false) leaves the flag as it was.
    /// </summary>
    public bool isLocked
    {
        get { return lockObject.activeSelf; }
    }

    public bool isActive;
    public Google2u.CardsRow cardRow;

    /// <summary>
    /// These hold the last values written by SetValues or AnimateToStats. AnimateToStats compares
    /// new values against them before it overwrites them.
    /// </summary>
    public int level;
    public int progress;
    public int maxProgress;

    public Material blackWhiteMat;

    public CardClick frontClick;
    public CardClick backClick;

    /// <summary>
    /// A modulo that lands in [0, m) for positive m, unlike C#'s %, which keeps the sign of x:
    /// fmod(-90, 360) is ((-90 % 360) + 360) % 360 = 270.
    /// </summary>
    float fmod(float x, float m)
    {
        return ((x % m) + m) % m;
    }

    private void LateUpdate()
    {
        if (levelObject != null)
        {
            // Scales by the inverse of the card's x scale so the child keeps its size; a card at
            // scale 0.5 gives this object scale 2.
            levelObject.transform.localScale = Vector3.one * (1 / transform.localScale.x);
        }

        if (maxLevelObject != null)
        {
            maxLevelObject.transform.localScale = Vector3.one * (1 / transform.localScale.x);
        }

        if (progressText)
        {
            progressText.horizontalOverflow = HorizontalWrapMode.Overflow;

            progressText.transform.localScale = Vector3.one * (1 / transform.localScale.x);

            RectTransform rTransform = (RectTransform)progressText.transform;
            // With the text scaled by 1/s, a width of 115*s keeps the box 115 units wide in the
            // card's own space while the glyphs stay unscaled; overflow lets longer text run past
            // the box.
            rTransform.sizeDelta = new Vector3(115 * transform.localScale.x, rTransform.sizeDelta.y);
        }

        // Only cards with both a level text and a back object switch faces; other cards keep
        // whichever face is active.
        if (cardLevel == null || cardBackObject == null)
        {
            return;
        }
        else
        {
            float y = fmod(transform.localEulerAngles.y, 360);

            // The front shows when the card faces away from the 0° rest angle: at y = 180 the
            // front is visible, and at 0 or 350 the back is.
            if (y > 90 && y < 270)
            {
                cardFrontObject.SetActive(true);
                cardBackObject.SetActive(false);
            }
            else
            {
                cardFrontObject.SetActive(false);
                cardBackObject.SetActive(true);
            }
        }
    }

    public void ShowBack()
    {
        // Rotating to y = 0 makes LateUpdate show the back on its next pass.
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0, transform.localEulerAngles.z);
    }

    public void ShowFront()
    {
        // Rotates only if the card is more than 0.1° off 180, so a card already showing its front
        // keeps its angles; when it does rotate, the z angle is negated.
        if (Mathf.Abs(fmod(transform.localEulerAngles.y, 360) - 180) > 0.1f)
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 180, -transform.localEulerAngles.z);
        }
    }

    public void SetLocked()
    {
        SetLocked(true);
    }

    /// <summary>
    /// Marks the card unavailable, hides the rarity pips, level, progress widgets and upgrade
    /// group, swaps in the black-and-white material and sets the title. With tierLock the lock
    /// object is shown and the title is the tier-lock string with "%" replaced by the row's tier,
    /// so cardRow must be set. Without tierLock the title is the not-found string and the lock
    /// object is left as is. The rarity container needs at least three children.
    /// </summary>
    public void SetLocked(bool tierLock)
    {
        isAvailableToUser = false;

        if (tierLock)
        {
            lockObject.gameObject.SetActive(true);
        }

        for (int i = 0; i < 3; ++i)
        {
            rarityContainerObject.transform.GetChild(i).gameObject.SetActive(false);
        }

        cardObjectImage.material = blackWhiteMat;

        if (progressText)
        {
            progressText.gameObject.SetActive(false);
        }

        if (cardLevel)
        {
            cardLevel.gameObject.SetActive(false);
        }

        if (progressBar)
        {
            progressBar.gameObject.SetActive(false);
        }

        if (progressArrowObject)
        {
            progressArrowObject.gameObject.SetActive(false);
        }

        if (levelUpgradeCanvasGroup)
        {
            levelUpgradeCanvasGroup.gameObject.SetActive(false);
        }

        if (levelObject)
        {
            levelObject.gameObject.SetActive(false);
        }

        nameText.text = tierLock ? Localization.GetString("cardTierLockTitle").Replace("%", cardRow._Tier.ToString()) : Localization.GetString("cardNotFoundTitle");
    }

    /// <summary>
    /// Writes all display state at once and stores level and progress for later AnimateToStats
    /// calls. rarity indexes the rarity container's children and cardRow._CardType indexes
    /// typeSprites, so both must be in range. A null cardRow skips the type icon and falls into the
    /// below-max branch.
    /// </summary>
    public void SetValues(string identifier, string name, Sprite sprite, int level, int progress, int maxProgress, int rarity, bool isActive, Google2u.CardsRow cardRow)
    {
        this.identifier = identifier;
        this.isActive = isActive;
        this.cardRow = cardRow;

        this.level = level;
        this.maxProgress = maxProgress;
        this.progress = progress;

        nameText.text = name;
        cardObjectImage.sprite = sprite;

        if (cardLevel)
        {
            cardLevel.text = level.ToString();
        }

        if (progressBar)
        {
            // Below the requirement the bar gets (progress, 0, maxProgress). At or past it, for
            // example progress 12 with maxProgress 10, the bar gets (0, maxProgress, maxProgress),
            // so the progress value itself is not passed once the card can upgrade.
            if (progress < maxProgress)
            {
                progressBar.SetValues(progress, 0, maxProgress);
            }
            else
            {
                progressBar.SetValues(0, maxProgress, maxProgress);
            }
        }

        if (progressText)
        {
            // Shows the raw counts, so the text can read "12/10" once past the requirement.
            progressText.text = progress + "/" + maxProgress;
        }

        // The alt arrow sprite is used once the card can upgrade. Otherwise the normal sprite is
        // set, but only if one is assigned.
        if (progress >= maxProgress && progressArrowObject != null)
        {
            progressArrowObject.GetComponent<Image>().sprite = progressArrowAltSprite;
        }
        else if (progressArrowObject != null && progressArrowSprite)
        {
            progressArrowObject.GetComponent<Image>().sprite = progressArrowSprite;
        }

        if (levelUpgradeCanvasGroup != null)
        {
            // The upgrade group is fully visible only when progress >= maxProgress; it is set
            // instantly here and faded in AnimateToStats.
            levelUpgradeCanvasGroup.alpha = (progress >= maxProgress) ? 1 : 0;
        }

        // All three pips are cleared first because the same card may be reused with a different
        // rarity.
        for(int i = 0; i < 3; i++)
        {
            rarityContainerObject.transform.GetChild(i).gameObject.SetActive(false);
        }

        rarityContainerObject.transform.GetChild(rarity).gameObject.SetActive(true);

        // At max level the progress widgets are hidden and the max-level badge shown; below it
        // they are shown again, so a card reused at a lower level shows its own state.
        if (cardRow != null && level >= cardRow._MaxLevel)
        {
            if (progressText)
            {
                progressText.gameObject.SetActive(false);
            }

            if (progressBar)
            {
                progressBar.gameObject.SetActive(false);
            }

            if (progressArrowObject)
            {
                progressArrowObject.gameObject.SetActive(false);
            }

            if (maxLevelObject)
            {
                maxLevelObject.SetActive(true);
            }
        }
        else
        {
            if (progressText)
            {
                progressText.gameObject.SetActive(true);
            }

            if (progressBar)
            {
                progressBar.gameObject.SetActive(true);
            }

            if (progressArrowObject)
            {
                progressArrowObject.gameObject.SetActive(true);
            }

            if (maxLevelObject)
            {
                maxLevelObject.SetActive(false);
            }
        }

        if (cardRow != null && typeImage != null)
        {
            typeImage.sprite = typeSprites[cardRow._CardType];
        }
    }

    /// <summary>
    /// After the delay, reapplies SetValues' bar, text and alt-arrow logic and fades the upgrade
    /// group. It reads the fields when it resumes, so it sees the values AnimateToStats stored.
    /// AnimateToStats starts it with the same 0.25 s as its bar tween, so the at-max bar form
    /// replaces the tween when the tween ends.
    /// </summary>
    IEnumerator UpdateStats(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (progressBar)
        {
            if (progress < maxProgress)
            {
                progressBar.SetValues(progress, 0, maxProgress);
            }
            else
            {
                progressBar.SetValues(0, maxProgress, maxProgress);
            }
        }

        if (progressText)
        {
            progressText.text = progress + "/" + maxProgress;
        }

        if (progress >= maxProgress && progressArrowObject != null)
        {
            progressArrowObject.GetComponent<Image>().sprite = progressArrowAltSprite;
        }

        if (levelUpgradeCanvasGroup != null)
        {
            UIAnimation.AddAlphaAnimation(levelUpgradeCanvasGroup, Time.time, 0.2f, (progress >= maxProgress) ? 1 : 0, EaseType.LinearEasing);
        }
    }

    /// <summary>
    /// Tweens the bar for 0.25 s and pops the progress and level texts from 1.25 scale back to 1
    /// over 0.15 s. The arrow changes only when the can-upgrade state flips, and the upgrade group
    /// fades. The comparisons need the old stored values, which is why the fields are written last.
    /// </summary>
    public void AnimateToStats(int level, int progress, int maxProgress)
    {
        // PROGRESS
        if (this.progress != progress)
        {
            if (progressBar)
            {
                // For example, old 8 of 10 and new 10: the bar tweens toward 10, then UpdateStats
                // switches it to the at-max form after 0.25 s.
                if (this.progress < this.maxProgress && progress >= this.maxProgress) // card is about to upgrade
                {
                    progressBar.SetValues(progress, 0, maxProgress, true, 0.25f);
                    StartCoroutine(UpdateStats(0.25f));
                }
                else if (this.progress < this.maxProgress && progress < this.maxProgress) // normal update
                {
                    progressBar.SetValues(progress, 0, maxProgress, true, 0.25f); // normal way
                }
                else if (progress == 0 && this.progress >= this.maxProgress) // card is about to upgrade
                {
                    // Progress dropped to 0 from an at-max state: the bar tweens down to empty.
                    progressBar.SetValues(0, 0, maxProgress, true, 0.25f);
                }
                else if (progress < maxProgress && this.progress >= this.maxProgress) // card is about to downgrade
                {
                    // The bar first snaps to the old value with no tween, then tweens down; for
                    // example, from 10 to 4 out of 10.
                    progressBar.SetValues(this.progress, 0, maxProgress); // set to max first
                    progressBar.SetValues(progress, 0, maxProgress, true, 0.25f);
                }
            }

            if (progressText)
            {
                progressText.text = progress + "/" + maxProgress;
                progressText.transform.localScale = Vector3.one * 1.25f;
                UIAnimation.AddScale(progressText.rectTransform, 0.15f, Vector3.one, EaseType.CubicOutEasing);
            }
        }

        // LEVEL
        if (this.level != level)
        {
            // The level text pops the same way as the progress text, and only when the level
            // changed.
            cardLevel.text = level.ToString();
            cardLevel.transform.localScale = Vector3.one * 1.25f;
            UIAnimation.AddScale(cardLevel.rectTransform, 0.15f, Vector3.one, EaseType.CubicOutEasing);
        }

        if ((progress >= maxProgress) != (this.progress >= this.maxProgress)) // animate arrow only if changed
        {
            if (progressArrowObject != null)
            {
                // New state decides the sprite: alt when the card can now upgrade, normal when it
                // no longer can.
                progressArrowObject.GetComponent<Image>().sprite = (progress >= maxProgress) ? progressArrowAltSprite : progressArrowSprite;
            }
        }

        if (levelUpgradeCanvasGroup != null)
        {
            UIAnimation.AddAlphaAnimation(levelUpgradeCanvasGroup, Time.time, 0.2f, (progress >= maxProgress) ? 1 : 0, EaseType.LinearEasing);
        }

        this.level = level;
        this.maxProgress = maxProgress;
        this.progress = progress;
    }

    public void ClickFront()
    {
        // Front clicks count only within 1° of 180, so taps during a flip are ignored.
        if (Mathf.Abs(fmod(transform.localEulerAngles.y, 360) - 180) < 1)
        {
            if (frontClick != null)
            {
                frontClick(this);
            }
        }
    }

    public void ClickBack()
    {
        float y = fmod(transform.localEulerAngles.y, 360);
        // The back window wraps around 0: y = 0.5 and y = 359.5 both pass.
        if (y < 1 || y > 359)
        {
            if (backClick != null)
            {
                backClick(this);
            }
        }
    }
}
