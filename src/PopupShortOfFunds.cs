/*
 * Not-enough-money notice. Button 1 closes it and, when automaticallyGoToStoreScene was set after
 * Display, loads storeSceneName. Exit closes it as button 2.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PopupShortOfFunds : Popup
{
	public string titleKey = "shortOfFundsPopupHeader";
	public string contentKey = "shortOfFundsPopupContent";
	public string buttonKey = "shortOfFundsPopupButton";
	public string storeSceneName = "IAPShop";
	public bool automaticallyGoToStoreScene;

	public void Display(GameObject eventFSMObject)
	{
		// Reset on every showing, so a caller wanting the store jump sets it afterwards, as
		// Popup.ShowShortOfFunds does.
		automaticallyGoToStoreScene = false;
		Display(null, null, null, titleKey, contentKey, buttonKey, eventFSMObject);
	}

	public override void Button1Press()
	{
		AudioSystem.Play("buttonTapPositive");
		base.Button1Press();
		if (automaticallyGoToStoreScene) {
			SceneManager.LoadScene(storeSceneName);
		}
	}

	public void Exit()
	{
		AudioSystem.Play("buttonTapNegative");
		Button2Press();
	}
}
