using UnityEngine;
using UnityEngine.SceneManagement;

public class PopupNoInternet : Popup
{
	public string titleKey = "noInternetPopupHeader";
	public string contentKey = "noInternetPopupContent";
	public string buttonKey = "noInternetPopupButton";

	public void Display()
	{
		Display(null, null, null, titleKey, contentKey, buttonKey, null);
	}

	// The race is lost to the connection, so the entry fee is paid back before returning to the
	// garage, as GameSparksManager does when no popup is set.
	public override void Button1Press()
	{
		AudioSystem.Play("buttonTapPositive");
		Time.timeScale = 1;
		FTUEHandler.Save("playerCashMoney", FTUEHandler.Load("playerCashMoney", 0) + FTUEHandler.Load("activeMultiplayerRaceSettingsEntryFee", 0));
		base.Button1Press();
		SceneManager.LoadScene("Garage");
	}
}
