/*
 * Confirmation popup for Facebook logout. Display stores a bool callback, re-enables the buttons
 * and animates the panel in. Logout disconnects and reports true; Exit reports false. Both disable
 * every button first so a second tap cannot fire the callback again, then fade out through Hide.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupFBLogout : MonoBehaviour
{
	public CanvasGroup mainCanvasGroup;
	public RectTransform popupContainerTransform;
	public CanvasGroup popupContainerCanvasGroup;

	public Button[] buttons;

	private System.Action<bool> callback;

	public void Display(System.Action<bool> callback)
	{
        this.callback = callback;

		gameObject.SetActive(true);

		mainCanvasGroup.alpha = 0f;
		popupContainerCanvasGroup.alpha = 0f;
		popupContainerTransform.anchoredPosition = new Vector2(0f, -200f);

		UIAnimation.AddAlphaAnimation(mainCanvasGroup, Time.time, 0.3f, 1f, EaseType.LinearEasing).MakeRealtime();
		UIAnimation.AddAlphaAnimation(popupContainerCanvasGroup, Time.time, 0.5f, 1f, EaseType.LinearEasing).MakeRealtime();
		UIAnimation.AddPosition(popupContainerTransform, 0.5f, Vector2.zero, EaseType.CubicOutEasing).MakeRealtime();

        foreach (Button button in this.buttons)
        {
            button.enabled = true;
        }
    }

	protected IEnumerator Hide()
    {
        // Played here, so Logout also gets the negative tap sound.
        AudioSystem.Play("buttonTapNegative");

        UIAnimation.AddAlphaAnimation(mainCanvasGroup, Time.time, 0.3f, 0f, EaseType.LinearEasing).MakeRealtime();
        yield return new WaitForSeconds(0.3f);
		gameObject.SetActive(false);
	}

	public void Exit()
	{
		foreach(Button button in this.buttons)
        {
            button.enabled = false;
        }

        this.StartCoroutine
        (
			this.Hide()
        );

        callback.Invoke(false);
	}

	public void Logout()
	{
        foreach (Button button in this.buttons)
        {
            button.enabled = false;
        }

		GameSparksManager.FacebookDisconnect();

        // Unlike Exit, the callback runs before the fade starts, though both happen in the same
        // frame.
        callback.Invoke(true);

        this.StartCoroutine
        (
            this.Hide()
        );
	}
}
