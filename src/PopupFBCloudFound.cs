/*
 * Asks the player what to do with cloud progress: disconnect Facebook, load the cloud save, or
 * overwrite it. Display stores the flag and callback and animates the panel in. Each choice
 * disables the buttons and calls GameSparksManager. A successful load fades a black overlay over
 * the UI and loads the Garage scene. A failed load re-enables the buttons and reports false.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameSparks.Api.Requests;


public class PopupFBCloudFound : MonoBehaviour
{
	public CanvasGroup mainCanvasGroup;
	public RectTransform popupContainerTransform;
	public CanvasGroup popupContainerCanvasGroup;
	public Button[] buttons;

	/// <summary>
	/// Receives false from Exit or a failed load and true from Overwrite; a successful load never
	/// invokes it.
	/// </summary>
	private System.Action<bool> callback;
	private bool deleteOldAccount;

	/// <summary>
	/// When deleteOldAccount is true, either choice hides the old player record before acting.
	/// Buttons are enabled again on every show because Exit, LoadProgress and Overwrite leave them
	/// disabled.
	/// </summary>
	public void Display(bool deleteOldAccount, System.Action<bool> callback)
	{
		this.deleteOldAccount = deleteOldAccount;
		this.callback = callback;

		gameObject.SetActive(true);

		mainCanvasGroup.alpha = 0f;
		popupContainerCanvasGroup.alpha = 0f;
		// Starts 200 units below rest; AddPosition slides it up to zero.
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
		UIAnimation.AddAlphaAnimation(mainCanvasGroup, Time.time, 0.3f, 0f, EaseType.LinearEasing).MakeRealtime();
		yield return new WaitForSeconds(0.3f);
		gameObject.SetActive(false);
	}

	public void Exit()
    {

        foreach (Button button in this.buttons)
        {
            button.enabled = false;
        }

        this.StartCoroutine
        (
            this.Hide()
        );

        GameSparksManager.FacebookDisconnect();
		callback.Invoke(false);
		AudioSystem.Play("buttonTapNegative");
	}

	private IEnumerator LoadGarage()
    {
        // Parented beside the popup root and moved last, so it draws above sibling UI; the anchors
        // and zero offsets below stretch it to full size.
        GameObject overlayObj = new GameObject();
        overlayObj.transform.SetParent(PopupHandler.singleton.transform.parent);
        overlayObj.transform.SetAsLastSibling();
        overlayObj.AddComponent<Image>().color = Color.black;
        RectTransform rt = overlayObj.GetComponent<RectTransform>();

        rt.anchorMin    = Vector2.zero;
        rt.anchorMax    = Vector2.one;
        rt.anchoredPosition = Vector2.zero;
        rt.offsetMin    = Vector2.zero;
        rt.offsetMax    = Vector2.zero;

        CanvasGroup overlayCG = overlayObj.AddComponent<CanvasGroup>();

        overlayCG.alpha = 0;
        overlayCG.gameObject.SetActive(true);

        UIAnimation.AddAlphaAnimation(overlayCG, Time.time, 0.3f, 1f, EaseType.LinearEasing);

        yield return new WaitForSeconds(0.3f);

        // Runs only after the 0.3 second fade reaches full black.
        SceneManager.LoadScene("Garage");
    }

	public void LoadProgress()
    {
        AudioSystem.Play("buttonTapPositive");

        // The old player is hidden before the load, whether or not the load succeeds.
        if (this.deleteOldAccount)
        {
            GameSparksManager.HideOldPlayer();
        }

        foreach (Button button in this.buttons)
        {
            button.enabled = false;
        }

        GameSparksManager.LoadCloudSave
        (
            (bool success) =>
            {
                if (success)
                {
                    StartCoroutine(this.LoadGarage());
                }
                else
                {
                    // On failure the popup stays open with active buttons so the player can choose
                    // again.
                    foreach (Button button in buttons)
                    {
                        button.enabled = true;
                    }

                    callback.Invoke(false);
                }
            }
        );
	}

	public void Overwrite()
	{
		AudioSystem.Play("buttonTapPositive");

        if (this.deleteOldAccount)
        {
            GameSparksManager.HideOldPlayer();
        }

        GameSparksManager.UpdateName();

        foreach(Button button in buttons)
        {
            button.enabled = false;
        }

		GameSparksManager.OverwriteCloudSave();

        // Fires as soon as OverwriteCloudSave returns, without waiting for any result.
        callback.Invoke(true);

		StartCoroutine(Hide());
	}
}
