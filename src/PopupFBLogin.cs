/*
 * Facebook login popup. Display stores a three-flag callback and animates the panel in. Login
 * disables the button and calls FacebookConnect. On success it hides the panel and forwards
 * success, whether a cloud save exists and whether the user ID is new. On failure only the button
 * is re-enabled for another try, and the callback is not called.
 */
using UnityEngine;


public class PopupFBLogin : MonoBehaviour
{
	public CanvasGroup mainCanvasGroup;
	public RectTransform popupContainerTransform;
	public CanvasGroup popupContainerCanvasGroup;

	public UnityEngine.UI.Button loginButton;

    private System.Action<bool, bool, bool> callback;

    public void Display(System.Action<bool, bool, bool> callback)
	{
		gameObject.SetActive(true);

		mainCanvasGroup.alpha = 0f;
		popupContainerCanvasGroup.alpha = 0f;
		popupContainerTransform.anchoredPosition = new Vector2(0f, -200f);

		UIAnimation.AddAlphaAnimation(mainCanvasGroup, Time.time, 0.3f, 1f, EaseType.LinearEasing).MakeRealtime();
		UIAnimation.AddAlphaAnimation(popupContainerCanvasGroup, Time.time, 0.5f, 1f, EaseType.LinearEasing).MakeRealtime();
		UIAnimation.AddPosition(popupContainerTransform, 0.5f, Vector2.zero, EaseType.CubicOutEasing).MakeRealtime();

		loginButton.enabled = true;

        this.callback = callback;
    }

	public void Login()
	{
		loginButton.enabled = false;

        GameSparksManager.FacebookConnect
        (
            delegate(bool success, bool hasCloudSave, long lastSaveTicks, bool newUserID) 
            {
                if (success)
                {
                    StartCoroutine(this.Hide());
                    // Hide's fade runs over the next 0.3 seconds, so the callback runs while the
                    // panel is still visible.
                    callback.Invoke(success, hasCloudSave, newUserID);
                }
                else
                {
                    loginButton.enabled = true;
                }
            }
        );
	}

	protected System.Collections.IEnumerator Hide()
    {
        UIAnimation.AddAlphaAnimation(mainCanvasGroup, Time.time, 0.3f, 0f, EaseType.LinearEasing).MakeRealtime();
        yield return new WaitForSeconds(0.3f);
		gameObject.SetActive(false);
	}

	public void Exit()
    {
        // The null check lets Exit work even if no callback was stored.
        if (callback != null)
        {
            callback.Invoke(false, false, false);
        }
		AudioSystem.Play("buttonTapNegative");

		StartCoroutine(Hide());
    }
}
