/*
 * Shows a modal popup. Display fills the optional character, name, role, title, content and button
 * texts from localization keys, activates the object, and fades and slides it in. Button presses
 * go through Close, which starts the Hide fade-out, sends an event to each PlayMakerFSM on the
 * object given to Display, and then calls delegateEvent. Subclass Display overloads call this one
 * first and then overwrite its texts. Spend, ShowShortOfFunds and LoadAvatar serve their purchases
 * and avatars.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Popup : MonoBehaviour
{
	public delegate void PopupEvent(int num);

	public CanvasGroup mainCanvasGroup;
	public RectTransform popupContainerTransform;
	public CanvasGroup popupContainerCanvasGroup;
	public Image characterImage;
	public Text nameText;
	public Text roleText;
	public Text titleText;
	public Text contentText;
	public Text button1Text;
	public GameObject button1GameObject;

	/// <summary>
	/// Cleared by every Display, so callers set it afterwards; Close calls it with the button
	/// number, 1 or 2 from the base buttons.
	/// </summary>
	public PopupEvent delegateEvent;

	/// <summary>
	/// Its PlayMakerFSM components receive the button event on Close, and ShowShortOfFunds hands it
	/// on.
	/// </summary>
	protected GameObject eventObject;

	public void Display(Sprite characterSprite, string nameKey, string roleKey, string titleKey, string contentKey, string buttonKey, GameObject eventFSMObject)
	{
		// Stops a running Hide, so a popup reopened during its fade-out is not deactivated when
		// that coroutine ends.
		StopAllCoroutines();
		eventObject = eventFSMObject;
		delegateEvent = null;

		if (characterImage != null) {
			characterImage.sprite = characterSprite;
			characterImage.gameObject.SetActive(characterSprite != null);
		}
		SetText(nameText, nameKey);
		SetText(roleText, roleKey);
		SetText(titleText, titleKey);
		SetText(contentText, contentKey);
		// Unlike the other texts, the button label keeps its previous text when buttonKey is
		// empty.
		if (!string.IsNullOrEmpty(buttonKey) && button1Text != null) {
			button1Text.text = Localization.GetString(buttonKey);
		}
		if (button1GameObject != null) {
			button1GameObject.GetComponent<Button>().enabled = true;
		}

		gameObject.SetActive(true);

		// Removes leftover animations such as Hide's fade-out, so none keeps driving alpha against
		// the new fade-in.
		foreach (UIAnimation u in mainCanvasGroup.GetComponents<UIAnimation>())
			Destroy(u);
		mainCanvasGroup.alpha = 0f;
		popupContainerCanvasGroup.alpha = 0f;
		// Starts 200 units below its anchored place; the slide below brings it to zero over 0.5 s.
		popupContainerTransform.anchoredPosition = new Vector2(0f, -200f);

		UIAnimation.AddAlphaAnimation(mainCanvasGroup, Time.time, 0.3f, 1f, EaseType.LinearEasing).MakeRealtime();
		UIAnimation.AddAlphaAnimation(popupContainerCanvasGroup, Time.time, 0.5f, 1f, EaseType.LinearEasing).MakeRealtime();
		UIAnimation.AddPosition(popupContainerTransform, 0.5f, Vector2.zero, EaseType.CubicOutEasing).MakeRealtime();
	}

	/// <summary>
	/// A null or empty key clears the text, so nothing from the previous popup remains; a missing
	/// Text field is skipped.
	/// </summary>
	void SetText(Text text, string key)
	{
		if (text != null) {
			text.text = string.IsNullOrEmpty(key) ? string.Empty : Localization.GetString(key);
		}
	}

	// Realtime, so popups shown while Time.timeScale is 0 still close.
	protected IEnumerator Hide()
	{
		UIAnimation.AddAlphaAnimation(mainCanvasGroup, Time.time, 0.3f, 0f, EaseType.LinearEasing).MakeRealtime();
		// Counts unscaled time, since WaitForSeconds would follow Time.timeScale.
		float s = Time.realtimeSinceStartup;
		while (s + 0.3f > Time.realtimeSinceStartup) {
			yield return null;
		}
		gameObject.SetActive(false);
	}

	// The delegate runs last, so it may show this popup again straight away.
	protected void Close(int num, string fsmEvent)
	{
		// Copied first because an FSM event below may call Display again, which resets both
		// fields; the callbacks of this showing still run.
		PopupEvent ev = delegateEvent;
		GameObject fsmObject = eventObject;

		// Hide starts before the events, so a Display triggered by them stops it through
		// StopAllCoroutines.
		StartCoroutine(Hide());

		if (fsmObject != null) {
			foreach (PlayMakerFSM fsm in fsmObject.GetComponents<PlayMakerFSM>()) {
				fsm.SendEvent(fsmEvent);
			}
		}
		if (ev != null) {
			ev(num);
		}
	}

	public virtual void Button1Press()
	{
		Close(1, "POPUPEVENT1");
	}

	public virtual void Button2Press()
	{
		Close(2, "POPUPEVENT2");
	}

	/// <summary>
	/// Checks both balances before saving either, so a purchase is all or nothing: with cash 1000
	/// and gold 3, prices of 0 cash and 5 gold return false and change nothing. Each price above
	/// zero is deducted, logged as a sink and flared; the top-UI reload and buy sound follow every
	/// success, even with both prices 0.
	/// </summary>
	protected bool Spend(int cashPrice, int goldPrice, string itemType)
	{
		int cash = FTUEHandler.Load<int>("playerCashMoney", 0);
		int gold = FTUEHandler.Load<int>("playerGoldMoney", 0);
		if (cash < cashPrice || gold < goldPrice) {
			return false;
		}
		if (cashPrice > 0) {
			FTUEHandler.Save<int>("playerCashMoney", cash - cashPrice);
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Cash", cashPrice, itemType, itemType);
			PlayMakerFSM.BroadcastEvent("SHOWCASHFLARE");
		}
		if (goldPrice > 0) {
			FTUEHandler.Save<int>("playerGoldMoney", gold - goldPrice);
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gold", goldPrice, itemType, itemType);
			PlayMakerFSM.BroadcastEvent("SHOWGOLDFLARE");
		}
		PlayMakerFSM.BroadcastEvent("RELOADTOPUI");
		AudioSystem.Play("buyClick");
		return true;
	}

	protected void ShowShortOfFunds()
	{
		PopupHandler.singleton.shortOfFundsPopup.Display(eventObject);
		// Set after Display, which resets this flag to false.
		PopupHandler.singleton.shortOfFundsPopup.automaticallyGoToStoreScene = true;
		// Scene the shop returns to; from a level scene it is FinishStats.
		PlayMakerGlobals.Instance.Variables.GetFsmString("IAPShopPreviousLevel").Value = Utility.IsLevelScene() ? "FinishStats" : SceneManager.GetActiveScene().name;
		AudioSystem.Play("contentLocked");
	}

	/// <summary>
	/// Shows a dark grey placeholder at once; only a non-empty ID requests the image, whose
	/// callback restores the white tint with the texture.
	/// </summary>
	protected void LoadAvatar(RawImage avatarImage, string avatarUploadID)
	{
		avatarImage.texture = null;
		avatarImage.color = new Color(0.3f, 0.3f, 0.3f, 1.0f);
		if (!string.IsNullOrEmpty(avatarUploadID)) {
			GameSparksManager.GetImageFromID(avatarUploadID, (tex) => {
				avatarImage.color = Color.white;
				avatarImage.texture = tex;
			});
		}
	}
}
