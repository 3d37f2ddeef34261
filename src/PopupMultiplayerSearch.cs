using UnityEngine;
using System.Collections;

public class PopupMultiplayerSearch : Popup
{
	public float aiSearchTime = 2.5f;

	private PlayMakerFSM controllerFSM;
	private bool searching;

	public void Display(PlayMakerFSM controllerFSM, int tier, bool useAI)
	{
		this.controllerFSM = controllerFSM;
		Display(null, null, null, "multiplayerSearchPopupHeader", "multiplayerSearchPopupContent", "multiplayerSearchPopupButton", null);
		searching = true;

		// The tutorial's first online race is against a scripted AI opponent that SelectionHandler
		// has already set up, so there is nothing to look for.
		if (useAI) {
			StartCoroutine(StartRace(aiSearchTime));
			return;
		}

		GameSparksManager.FindMatch(tier, (success, info) => {
			if (!success && searching) {
				contentText.text = Localization.GetString("multiplayerSearchPopupFailed");
			}
		}, () => {
			if (searching) {
				StartCoroutine(StartRace(0f));
			}
		}, false, null, null);
	}

	// The entry fee is taken once the race is certain; GameSparksManager pays it back if the
	// connection drops.
	IEnumerator StartRace(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (!searching) {
			yield break;
		}
		searching = false;
		button1GameObject.SetActive(false);

		FTUEHandler.Save<int>("playerCashMoney", FTUEHandler.Load<int>("playerCashMoney", 0) - FTUEHandler.Load<int>("activeMultiplayerRaceSettingsEntryFee", 0));
		contentText.text = Localization.GetString("multiplayerSearchPopupFound").Replace("%", PlayMakerGlobals.Instance.Variables.GetFsmString("RaceOpponentDisplayName").Value);
		AudioSystem.Play("buttonTapPositive");

		yield return new WaitForSeconds(1f);

		button1GameObject.SetActive(true);
		StartCoroutine(Hide());
		controllerFSM.SendEvent("SHOWRACE");
	}

	public override void Button1Press()
	{
		searching = false;
		AudioSystem.Play("buttonTapNegative");
		GameSparksManager.CancelMatchSearch();
		controllerFSM.SendEvent("SHOWPREVIOUS");
		base.Button1Press();
	}
}
