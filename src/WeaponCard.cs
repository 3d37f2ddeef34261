/*
 * Fills one weapon card and scales it by its horizontal position on screen. SetValues sets every
 * part of the card, including sprite, name and lock, and returns the card so callers can store it
 * in one expression. UpdateValues refreshes only the stats, totals, progress bar and select
 * buttons. Shown stats are base plus upgrade, totals list base and upgrade sums separately, and
 * each upgrade marker appears only when its upgrade is positive.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponCard : MonoBehaviour {

	/// <summary>
	/// ForPurchase shows neither select button nor the lock.
	/// </summary>
	public enum State { Locked, ForPurchase, Selectable, Selected };

	public Image weaponImage;
	public Text damageText;
	public Text precisionText;
	public Text fireRateText;
	public GameObject upgradeDamageObject;
	public GameObject upgradePrecisionObject;
	public GameObject upgradeFireRateObject;
	public Text nameText;
	public Text totalPointsText;
	public Text totalUpgradePoints;
	public GameObject totalUpgradeObject;
	public AdvancedProgressBar weaponProgressBar;
	public GameObject selectButton;
	public GameObject selectedButton;
	public GameObject lockObject;
	public CanvasGroup cardCanvasGroup;

	private bool animateScale = true;

	public WeaponCard SetValues (Sprite weaponSprite, int damage, int precision, int fireRate, int upgradeDamage, int upgradePrecision, int upgradeFireRate, string weaponName, State state) {
		weaponImage.sprite = weaponSprite;

		damageText.text = (damage + upgradeDamage).ToString ();
		upgradeDamageObject.SetActive (upgradeDamage > 0);

		precisionText.text = (precision + upgradePrecision).ToString ();
		upgradePrecisionObject.SetActive (upgradePrecision > 0);

		fireRateText.text = (fireRate + upgradeFireRate).ToString ();
		upgradeFireRateObject.SetActive (upgradeFireRate > 0);

		int basePoints = damage + precision + fireRate;
		totalPointsText.text = basePoints.ToString ();
		int upgradePoints = upgradeDamage + upgradePrecision + upgradeFireRate;
		totalUpgradePoints.text = upgradePoints.ToString ();
		totalUpgradeObject.SetActive (upgradePoints > 0);

		weaponProgressBar.SetValues (basePoints, upgradePoints, 50.0f);

		selectButton.SetActive (state == State.Selectable);
		selectedButton.SetActive (state == State.Selected);
		lockObject.SetActive (state == State.Locked);

		// Only Locked writes alpha; other states leave the current alpha as it is.
		if (state == State.Locked) {
			cardCanvasGroup.alpha = 0.6f;
		}

		nameText.text = weaponName;
		return this;
	}

	/// <summary>
	/// Unlike SetValues, this leaves the sprite, name, lock object and alpha untouched.
	/// </summary>
	public void UpdateValues(int damage, int precision, int fireRate, int upgradeDamage, int upgradePrecision, int upgradeFireRate, State state) {
		damageText.text = (damage + upgradeDamage).ToString ();
		upgradeDamageObject.SetActive (upgradeDamage > 0);
		
		precisionText.text = (precision + upgradePrecision).ToString ();
		upgradePrecisionObject.SetActive (upgradePrecision > 0);
		
		fireRateText.text = (fireRate + upgradeFireRate).ToString ();
		upgradeFireRateObject.SetActive (upgradeFireRate > 0);
		
		int basePoints = damage + precision + fireRate;
		totalPointsText.text = basePoints.ToString ();
		int upgradePoints = upgradeDamage + upgradePrecision + upgradeFireRate;
		totalUpgradePoints.text = upgradePoints.ToString ();
		totalUpgradeObject.SetActive (upgradePoints > 0);
		
		weaponProgressBar.SetValues (basePoints, upgradePoints, 50.0f);

		selectButton.SetActive (state == State.Selectable);
		selectedButton.SetActive (state == State.Selected);
	}

	public void SetScaleAnimation(bool animate) {
		animateScale = animate;
	}

	private void Update() {
		if (!animateScale) {
			return;
		}

		// The cast requires the card's transform to be a RectTransform.
		RectTransform t = (RectTransform)transform;
		float factor = 1.0f - Mathf.Clamp(Mathf.Abs(t.TransformPoint(t.rect.center).x / Screen.width - 0.5f), 0.0f, 0.2f);

		// Used for lerping change
		float factor2 = 0.9f + Mathf.Cos (Mathf.Clamp (Mathf.Abs (t.TransformPoint (t.rect.center).x / Screen.width - 0.5f), 0.0f, 0.333f) * 3.0f * Mathf.PI) * 0.1f;
		t.localScale = Vector3.one * factor2;
	}
}
