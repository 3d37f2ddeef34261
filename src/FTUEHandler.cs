/*
 * Runs a first-time tutorial across several scenes from one saved integer, "ftue_state". Each
 * scene's Start reads it to choose a highlight, popup or splash sequence, and UI callbacks move it
 * on to later numbered steps. All persistence goes through the static Load, Save and Delete
 * helpers, which keep every value as a tag in one encrypted ES2 file using shared settings created
 * on first use. Character popups are delayed coroutines hosted on PopupHandler.singleton: they
 * block input for the delay, display, attach the answer delegate and finally run an optional
 * callback that can rewrite the shown text. Each state change is paired with AnalyticsStateUpdate,
 * and the popup helpers read the input blocker through the singleton that Awake sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Google2u;
using Utils.Android.UI;

[RequireComponent(typeof(AudioSource))]
public class FTUEHandler : MonoBehaviour {
	/// <summary>
	/// Shared by every Load, Save and Delete call; it stays null until the first of them runs
	/// InitES2, so the settings are built once per process.
	/// </summary>
	public static ES2Settings es2settings;

	/// <summary>
	/// Turns on encryption with a fixed password; values already saved under another password would
	/// no longer load with these settings.
	/// </summary>
	static void InitES2() {
		es2settings = new ES2Settings ();
		es2settings.encrypt = true;
		es2settings.encryptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";
	}

	/// <summary>
	/// Returns def when the tag does not exist yet, e.g. Load&lt;int&gt;("ftue_state", 1) gives 1
	/// on a fresh install; settings are created lazily first so callers need no setup.
	/// </summary>
	public static T Load<T>(string id, T def) {
		if (es2settings == null) {
			InitES2 ();
		}
		return ES2.Exists ("defaultFile.txt?tag=" + id) ? ES2.Load<T> ("defaultFile.txt?tag=" + id, es2settings) : def;
	}

	/// <summary>
	/// Writes val under tag id in the same file that Load reads, using the shared encrypted
	/// settings.
	/// </summary>
	public static void Save<T>(string id, T val) {
		if (es2settings == null) {
			InitES2 ();
		}
		ES2.Save<T> (val, "defaultFile.txt?tag=" + id, es2settings);
	}

	/// <summary>
	/// Removes tag id from the shared file, so later Load calls for it fall back to their default.
	/// </summary>
	public static void Delete(string id) {
		if (es2settings == null) {
			InitES2 ();
		}
		ES2.Delete ("defaultFile.txt?tag=" + id, es2settings);
	}

	/// <summary>
	/// Shared body of all character popups. For delay seconds of real time the blocker catches
	/// raycasts so taps cannot reach the UI beneath; then it releases, plays the popup sound, finds
	/// the character sprite by key in the "popupCharacterSprites" table on the Data object and
	/// shows the general popup.
	/// </summary>
	static IEnumerator _ShowManagerPopup(float delay, string spriteRef, string name, string role, string title, string content, string button, Popup.PopupEvent ev, PopupShownReplace rp) {
		singleton.ftueBlocker.blocksRaycasts = true;
		singleton.ftueBlocker.interactable = true;
		// Real time is used instead of WaitForSeconds, so the wait ignores Time.timeScale; with
		// delay 0 the loop ends without yielding a frame.
		float s = Time.realtimeSinceStartup;
		while (s + delay > Time.realtimeSinceStartup) {
			yield return null;
		}
		singleton.ftueBlocker.blocksRaycasts = false;
		singleton.ftueBlocker.interactable = false;
		AudioSystem.Play ("characterPopup");
		Sprite sprite = null;
		PlayMakerHashTableProxy[] tables = GameObject.Find ("Data").GetComponents<PlayMakerHashTableProxy> ();
		foreach (PlayMakerHashTableProxy table in tables) {
			if (table.referenceName == "popupCharacterSprites") {
				// The sprite list and key list are parallel, so the position of spriteRef among
				// the keys selects its sprite.
				sprite = table.preFillSpriteList [table.preFillKeyList.FindIndex (m => m == spriteRef)];
				break;
			}
		}
		PopupHandler.singleton.generalPopup.Display (sprite, name, role, title, content, button, GameObject.Find ("Data"));
		PopupHandler.singleton.generalPopup.delegateEvent = ev;
		// rp runs after Display, so text substitutions such as replacing "%" act on content the
		// popup has already filled in.
		if (rp != null) {
			rp ();
		}
	}

	/// <summary>
	/// Callback run once the popup is on screen; callers use it to patch the displayed content
	/// text.
	/// </summary>
	public delegate void PopupShownReplace();
	/// <summary>
	/// The coroutine is hosted by PopupHandler.singleton, so no FTUEHandler instance is needed to
	/// call this, but both that handler and this class's singleton must exist.
	/// </summary>
	public static void ShowManagerPopup(string title, string content, string button, float delay, Popup.PopupEvent ev) {
		PopupHandler.singleton.StartCoroutine (_ShowManagerPopup (delay, "manager", "characterNameManager", "characterRoleManager", title, content, button, ev, null));
	}
	public static void ShowManagerPopup(string title, string content, string button, float delay, Popup.PopupEvent ev, PopupShownReplace rp) {
		PopupHandler.singleton.StartCoroutine (_ShowManagerPopup (delay, "manager", "characterNameManager", "characterRoleManager", title, content, button, ev, rp));
	}

	/// <summary>
	/// Same flow with the car dealer's sprite key and its name and role text keys.
	/// </summary>
	public static void ShowCarDealerPopup(string title, string content, string button, float delay, Popup.PopupEvent ev) {
		PopupHandler.singleton.StartCoroutine (_ShowManagerPopup (delay, "cardealer", "characterNameDealer", "characterRoleDealer", title, content, button, ev, null));
	}
	public static void ShowCarDealerPopup(string title, string content, string button, float delay, Popup.PopupEvent ev, PopupShownReplace rp) {
		PopupHandler.singleton.StartCoroutine (_ShowManagerPopup (delay, "cardealer", "characterNameDealer", "characterRoleDealer", title, content, button, ev, rp));
	}

	/// <summary>
	/// Mechanic variant, used by UpgradesShowIntroPopup.
	/// </summary>
	public static void ShowMechanicPopup(string title, string content, string button, float delay, Popup.PopupEvent ev) {
		PopupHandler.singleton.StartCoroutine (_ShowManagerPopup (delay, "mechanic", "characterNameUpgrader", "characterRoleUpgrader", title, content, button, ev, null));
	}

	/// <summary>
	/// Blocks input for delay real-time seconds like the popup coroutine, then opens the name entry
	/// popup; the entered name goes to ShowCongrats, which continues the tutorial.
	/// </summary>
	IEnumerator DelayedNameInput(float delay) {
		singleton.ftueBlocker.blocksRaycasts = true;
		singleton.ftueBlocker.interactable = true;
		float s = Time.realtimeSinceStartup;
		while (s + delay > Time.realtimeSinceStartup) {
			yield return null;
		}
		singleton.ftueBlocker.blocksRaycasts = false;
		singleton.ftueBlocker.interactable = false;
		AudioSystem.Play ("characterPopup");
		PopupHandler.singleton.nameInputPopup.Display (new PopupNameInputHandler (ShowCongrats));
	}

	/// <summary>
	/// Set in Awake to the latest instance; the static popup helpers reach ftueBlocker through it.
	/// </summary>
	public static FTUEHandler singleton = null;
	public void Awake() {
		singleton = this;
	}

	private void onRatePopUpClose(IOSDialogResult result)
	{
		switch (result) {
		case IOSDialogResult.RateButtonPressed:
			Debug.Log ("Rate button pressed");
			Save<bool> ("dontShowRate", true);
			break;
		case IOSDialogResult.RemindButtonPressed:
			Debug.Log ("Remind button pressed");
			break;
		case IOSDialogResult.DeclineButtonPressed:
			Debug.Log ("Decline button pressed");
			Save<bool> ("dontShowRate", true);
			break;
		}
	}

	public CanvasGroup dimBackground;
	public CanvasGroup revMessage;
	public CanvasGroup engineSpeedMessage;
	public CanvasGroup shiftUpMessage;
	public CanvasGroup ShiftUpHighlight;
	public CanvasGroup newCardEffect;
	public CardObject ftueCard;
	public CanvasGroup cardIntroMessage;
	public CanvasGroup weaponTapMessage;
	public CanvasGroup boosterTapMessage;
	public Transform carDealerButton;
	public CanvasGroup carDealerMessage;
	public CanvasGroup carDealerPurchaseButtons;
	public GameObject carDealerFreeButton;
	public GameObject carDealerFreeArrow;
	public CanvasGroup carExitButton;
	public CanvasGroup garageNextButton;
	public CanvasGroup raceButton;
	public CanvasGroup upgradeButton;
	public CanvasGroup freeUpgradeButton;
	public CanvasGroup upgradeBackButton;
	public CanvasGroup powerUpsButton;
	public CanvasGroup getCardsButton;
	public CanvasGroup keyContainerOnePurchaseButton;
	public CanvasGroup getCardsBackButton;
	public Transform cardCanvasContainer;
	public CanvasGroup cardsBackButton;
	public CanvasGroup ftueBlocker;
	public Text cashText;
	public PlayMakerFSM carDealerFSM;
	public Text splashScreenTipText;
	public GameObject companyLogo;
	public GameObject gameLogo;
	public CanvasGroup introSplashCanvasGroup;
	/// <summary>
	/// After one frame, non-Android builds show the company logo for DisplaySpeed, animate
	/// introSplashCanvasGroup toward alpha 0 over 0.3 s, hold 2.3 s and animate it back toward 1.
	/// Every platform then waits 0.3 s, swaps to the game logo, shows a random loading tip, runs
	/// the same alpha animations around a 3.3 s hold and loads sceneLoad.
	/// </summary>
	IEnumerator SplashScreenIntro(string sceneLoad) {
		yield return null;
		if (Application.platform != RuntimePlatform.Android) {
			companyLogo.SetActive (true);
			gameLogo.SetActive (false);

			yield return new WaitForSeconds (DisplaySpeed);
			
			UIAnimation.AddAlphaAnimation (introSplashCanvasGroup, Time.time, 0.3f, 0.0f, EaseType.LinearEasing);
			yield return new WaitForSeconds (2.3f);
			UIAnimation.AddAlphaAnimation (introSplashCanvasGroup, Time.time, 0.3f, 1.0f, EaseType.LinearEasing);
		}
		yield return new WaitForSeconds (0.3f);
		companyLogo.SetActive (false);
		gameLogo.SetActive (true);
	
		List<string> tips = new List<string> ();
		Google2u.LoadingTips tipDB = GameObject.Find ("Data").GetComponent<Google2u.LoadingTips> ();
		// Every tip row contributes its English column whatever Application.systemLanguage is,
		// because the switch has only a default case.
		foreach (var name in tipDB.rowNames) {
			switch (Application.systemLanguage) {
				default:
					tips.Add (tipDB.GetRow (name)._English);
					break;
			}
		}

		// Random.Range with int bounds excludes the maximum, so the index stays within 0 to Count
		// − 1.
		splashScreenTipText.text = tips [Random.Range (0, tips.Count)];
		
		UIAnimation.AddAlphaAnimation (introSplashCanvasGroup, Time.time, 0.3f, 0.0f, EaseType.LinearEasing);
		yield return new WaitForSeconds (3.3f);
		UIAnimation.AddAlphaAnimation (introSplashCanvasGroup, Time.time, 0.3f, 1.0f, EaseType.LinearEasing);
		yield return new WaitForSeconds (0.3f);
		SceneManager.LoadScene (sceneLoad);
	}

	/// <summary>
	/// The scene checks compare these with &lt;, &lt;= and ranges, so their numeric order matters
	/// and renumbering one moves which branch applies. 1 is the default for a fresh save, 13 to 15
	/// have no name, and 999 sorts above every step.
	/// </summary>
	public const int StateFirstRace = 2;
	public const int StateBuyCar = 3;
	public const int StateBoughtCar = 4;
	public const int StateWonPaycheck = 5;
	public const int StateLostFirstRank = 6;
	public const int StateBoughtUpgade = 7;
	public const int StateCardsPurchased = 8;
	public const int StateCardsAssigned = 9;
	public const int StateFinishedRaces = 10;
	public const int StateIntroducedMP = 11;
	public const int State30KeysDesc = 12;
	public const int StateCardUpgrade = 16;
	public const int StateCardUpgraded = 17;
	public const int StateIntroducedGambling = 18;
	public const int StateIntroduceTourney = 19;
	public const int StateIntroducedTourney = 20;
	public const int StateIntroduceDaily = 21;
	public const int StateIntroducedDaily = 22;
	public const int StateFTUEFinished = 999;
	/// <summary>
	/// FTUE_STATE_GARAGE_REWARDED_CAR shares the value of StateBuyCar, 3.
	/// </summary>
	public enum FTUEState { FTUE_STATE_INTRODUCTION = 1, FTUE_STATE_GARAGE_REWARDED_CAR = StateBoughtCar }

	/// <summary>
	/// Duration in seconds for the highlight alpha animations and DelayedDisable timers, and the
	/// first logo's hold time in the splash.
	/// </summary>
	public const float DisplaySpeed = 0.25f;
	/// <summary>
	/// Chooses behaviour from the active scene name and the saved state; each scene case reads
	/// "ftue_state" and runs at most one branch of its if-chain.
	/// </summary>
	public void Start() {
		switch (SceneManager.GetActiveScene().name) {
		case "AudioPreperation":
			// Saving the loaded value back makes the tag exist, so the default 1 is stored on
			// first launch.
			int state = Load<int> ("ftue_state", 1);
			Save<int>("ftue_state", state);
			// State 1 means the tutorial has not started: wallets, keys, unlocked tier and the
			// save's data version are reset before the intro cutscene is loaded through the
			// splash.
			if (state < 2) {
				Save<bool> ("ftue_finished", false);
				Save<int> ("playerCashMoney", 0);
				Save<int> ("playerGoldMoney", 0);
				Save<int> ("bronzeKeys", 0);
				Save<int> ("silverKeys", 0);
				Save<int> ("goldKeys", 0);
				Save<int> ("currentDevVersion", 4);
				Save<int> ("playerUnlockedTier", 1);
				PlayMakerGlobals.Instance.Variables.FindFsmBool ("animateLastTier").Value = false;
				StartCoroutine (SplashScreenIntro ("cutscene_FTUE_Start"));
			} else {
				Pushwoosh.Instance.ClearNotificationCenter ();
				// One-time cleanup for saves older than data version 4: card slot tags 0 to 2 are
				// deleted and a flag keeps this from running again. Fresh saves get version 4
				// above and skip it.
				if (!Load<bool> ("_devFixedSelectedCards", false) && Load<int> ("currentDevVersion", 0) < 4) {
					Save<bool> ("_devFixedSelectedCards", true);
					for (int i = 0; i < 3; i++) {
						if (ES2.Exists ("defaultFile.txt?tag=playerCardSlot" + i)) {
							ES2.Delete ("defaultFile.txt?tag=playerCardSlot" + i);
						}
					}
				}
				StartCoroutine (SplashScreenIntro ("Garage"));
			}
			break;
		case "Garage":
			// The chain is ordered by state, so only the first match shows; e.g. state 5
			// highlights garageNextButton, while state 10 shows the ranking congratulation only
			// until its flag is saved and afterwards falls through to the later checks.
			int garageFTUE = Load<int> ("ftue_state", 1);
			// Brand-new player: asks for a name after half a second and moves the state straight
			// to StateBuyCar, skipping 2; analytics reports only the new step's start because 1 is
			// below StateFirstRace.
			if (garageFTUE < 2) {
				StartCoroutine(DelayedNameInput (0.5f));
				AnalyticsStateUpdate (Load<int>("ftue_state", 1), StateBuyCar);
				Save<int> ("ftue_state", StateBuyCar);
			} else if (garageFTUE < 4) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				carDealerMessage.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (carDealerMessage, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			} else if (garageFTUE < StateLostFirstRank) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				garageNextButton.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (garageNextButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			} else if (garageFTUE < StateBoughtUpgade) {
				ShowManagerPopup ("ftueGarageUpgradeReqTitle", "ftueGarageUpgradeReqContent", "ftueGarageUpgradeReqButton", 0.5f, delegate (int num) {
					if (num == 1) {
						AudioSystem.Play ("buttonTapPositive");
					}
					dimBackground.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
					upgradeButton.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (upgradeButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				});
			} else if (garageFTUE < StateCardsPurchased) {
				ShowManagerPopup ("ftueCardIntroTitle", "ftueCardIntroContent", "ftueCardIntroButton", 1.0f, delegate (int num) {
					if (num == 1) {
						AudioSystem.Play ("buttonTapPositive");
					}
					dimBackground.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
					powerUpsButton.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (powerUpsButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				});
			} else if (garageFTUE <= StateCardsAssigned) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				garageNextButton.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (garageNextButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			} else if (garageFTUE <= StateFinishedRaces && !Load<bool> ("ftueCongratulatedPlayerBeatingFirstRanking", false)) {
				ShowManagerPopup ("ftueBeatFirstRankingRaceTitle", "ftueBeatFirstRankingRaceContent", "ftueBeatFirstRankingRaceButton", 0.5f, delegate (int num) {
					if (num == 1) {
						AudioSystem.Play ("buttonTapPositive");
					}
					Save<bool> ("ftueCongratulatedPlayerBeatingFirstRanking", true);
				});
			} else if (garageFTUE >= StateIntroducedMP && !Load<bool> ("finishedBaseFTUE", false)) {
				ShowManagerPopup ("ftueFinishedTitle", "ftueFinishedContent", "ftueFinishedButton", 0.5f, delegate (int num) {
					AudioSystem.Play ("buttonTapPositive");
					Save<bool> ("finishedBaseFTUE", true);
					Save<int> ("ftue_state", StateFTUEFinished);
				});
			} else if (Load<int> ("consecutiveRacesLost", 0) >= 3 && !Load<bool> ("showedSpecialOffer", false)) {
				PopupHandler.singleton.specialOfferPopup.Display (this.gameObject);
				PopupHandler.singleton.specialOfferPopup.delegateEvent = delegate (int num) {
					PopupHandler.singleton.specialOfferPopup.GetComponent<IAPStoreBase> ().buyButton.enabled = false;
				};
				Save<bool> ("showedSpecialOffer", true);
			} else if (Load<bool> ("dailyUnlockCar", false)) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				carDealerMessage.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (carDealerMessage, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			} else if (!Load<bool> ("dontShowRate", false)) {
				// Player level is compared with StateFinishedRaces (10) as a plain number: levels
				// up to 10 qualify when level % 3 == 1 (1, 4, 7, 10), higher levels when divisible
				// by 5 (15, 20, ...). lastShownRatePopup limits it to once per level, and Rate or
				// Decline stops it for good while Remind leaves it on.
				int playerLevel = Load<int> ("playerLevel", 1);
				if (((playerLevel <= StateFinishedRaces) && (playerLevel % 3 == 1)) || ((playerLevel > StateFinishedRaces) && (playerLevel % 5 == 0))) {
					if (playerLevel != Load<int> ("lastShownRatePopup", 0)) {
						Save<int> ("lastShownRatePopup", playerLevel);
						string url = "market://details?id=com.lorrivel.racingroyale";
						var popup = AndroidRateUsPopUp.Create ("Rate Racing Royale", "If you enjoy playing Racing Royale, would you mind taking a moment to rate it? It won't take more than a minute. Thanks for your support!", url, "Rate Racing Royale", "Remind me later", "No, thanks");
						popup.ActionComplete += (AndroidDialogResult result) => {
							switch (result) {
							case AndroidDialogResult.RateButtonPressed:
								Debug.Log ("Rate button pressed");
								Save<bool> ("dontShowRate", true);
								break;
							case AndroidDialogResult.RemindButtonPressed:
								Debug.Log ("Remind button pressed");
								break;
							case AndroidDialogResult.DeclineButtonPressed:
								Debug.Log ("Decline button pressed");
								Save<bool> ("dontShowRate", true);
								break;
							default:
								break;
							}
						};
					}
				}
			}

		break;
		case "CarDealer":
			int carDealerFTUE = Load<int>("ftue_state", 1);
			// Before a car is bought the dealer introduces itself; afterwards a pending free daily
			// car shows the free button and arrow and hides the purchase buttons by setting alpha
			// 0.
			if (carDealerFTUE < 4) {
				ShowCarDealerPopup ("ftueCarDealerIntroTitle", "ftueCarDealerIntroContent", "ftueCarDealerIntroButton", 0.5f, delegate (int num) {
					if (num == 1) {
						AudioSystem.Play ("buttonTapPositive");
					}
				});
			} else if (Load<bool> ("dailyUnlockCar", false)) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				carDealerFreeButton.SetActive (true);
				carDealerFreeArrow.SetActive (true);
				carDealerPurchaseButtons.alpha = 0.0f;
			}
		break;
		case "Cards":
			int cardsFTUE = Load<int>("ftue_state", 1);
			// Up to StateBoughtUpgade the deck intro points at getCardsButton; at
			// StateCardsPurchased only the dim shows; from StateFinishedRaces up to 15 the button
			// is highlighted again once 30 or more bronze keys are saved; StateCardUpgrade dims
			// again.
			if (cardsFTUE <= 7) {
				ShowManagerPopup ("ftueDeckIntroTitle", "ftueDeckIntroContent", "ftueDeckIntroButton", 0.5f, delegate (int num) {
					if (num == 1) {
						AudioSystem.Play ("buttonTapPositive");
					}
					dimBackground.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
					getCardsButton.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (getCardsButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				});
			} else if (cardsFTUE == StateCardsPurchased) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			} else if (cardsFTUE >= StateFinishedRaces && cardsFTUE < StateCardUpgrade && Load<int> ("bronzeKeys", 0) >= 30) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				getCardsButton.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (getCardsButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			} else if (cardsFTUE == StateCardUpgrade) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			}

		break;
		case "GetCards":
			int getCardsFTUE = Load<int>("ftue_state", 1);
			// Same thresholds as the Cards scene: the first visit introduces keys and highlights
			// the single container purchase, and from 10 to 15 with 30 bronze keys that purchase
			// is highlighted again.
			if (getCardsFTUE <= 7) {
				ShowManagerPopup ("ftueKeysIntroTitle", "ftueKeysIntroContent", "ftueKeysIntroButton", 0.5f, delegate (int num) {
					if (num == 1) {
						AudioSystem.Play ("buttonTapPositive");
					}
					dimBackground.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
					keyContainerOnePurchaseButton.gameObject.SetActive (true);
					UIAnimation.AddAlphaAnimation (keyContainerOnePurchaseButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				});
			} else if (getCardsFTUE >= StateFinishedRaces && getCardsFTUE < StateCardUpgrade && Load<int> ("bronzeKeys", 0) >= 30) {
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				keyContainerOnePurchaseButton.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (keyContainerOnePurchaseButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			}
		break;
		}
	}
	/// <summary>
	/// Answer of the name popup: stores the name, calls GameSparksManager.UpdateName and opens the
	/// reward popup, whose "%" marker is replaced with the name once shown. The child enabled below
	/// is turned off again at the end of AnimateCash.
	/// </summary>
	void ShowCongrats(string name) 
	{
		Save<string> ("playerName", name);
		GameSparksManager.UpdateName ();
		// GainCash runs when the popup is answered; the post-display callback plays the tap sound
		// and does the text substitution.
		ShowManagerPopup ("ftueGetMoneyTitle", "ftueGetMoneyContent", "ftueGetMoneyButton", 0.5f, GainCash, delegate {
			AudioSystem.Play ("buttonTapPositive");
			PopupHandler.singleton.generalPopup.contentText.text = PopupHandler.singleton.generalPopup.contentText.text.Replace ("%", name);
		});
		// Index path into the popup's hierarchy; reordering its children changes which object this
		// enables.
		PopupHandler.singleton.generalPopup.transform.GetChild (1).GetChild (6).gameObject.SetActive(true);
	}

	/// <summary>
	/// Dims the screen almost invisibly, waits 0.5 s, counts the top bar cash up by 25000 over 0.5
	/// s, then saves it, adds to lifetime earned cash, sends an analytics source event, fades the
	/// dim in and points at the car dealer.
	/// </summary>
	IEnumerator AnimateCash() {
		dimBackground.gameObject.SetActive (true);
		dimBackground.alpha = 0.01f;
		yield return new WaitForSeconds (0.5f);
		float t = 0.0f;
		int startValue = Load<int> ("playerCashMoney", 0);
		int endValue = startValue + 25000;
		AudioSystem.Play ("moneyGain");
		PlayMakerFSM.BroadcastEvent ("SHOWCASHFLARE");
		// Requires a sibling named TopBar with Money/CashText under this object's parent.
		Transform topBar = this.transform.parent.Find ("TopBar");
		cashText = topBar.Find ("Money/CashText").GetComponent<Text> ();
		while (t < 0.5f) {
			// Linear count: with start 1000 and t = 0.25, 1000 + 25000 × 0.5 = 13500, shown with
			// group separators such as "13,500".
			cashText.text = string.Format ("{0:n0}", Mathf.RoundToInt (startValue + (endValue - startValue) * (t / 0.5f)));
			t += Time.deltaTime;
			yield return null;
		}
		// The loop ends at the first frame past 0.5 s without showing the end value, so the final
		// amount is written here.
		cashText.text = string.Format ("{0:n0}", endValue);
		Save<int> ("playerCashMoney", endValue);
		Save<int> ("playerCashEarned", Load<int> ("playerCashEarned", 0) + 25000);
		GameAnalyticsSDK.GameAnalytics.NewResourceEvent (GameAnalyticsSDK.GAResourceFlowType.Source, "Cash", 25000.0f, "Reward", "FTUEReward");
		UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
		carDealerMessage.gameObject.SetActive (true);
		UIAnimation.AddAlphaAnimation (carDealerMessage, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
		PopupHandler.singleton.generalPopup.transform.GetChild (1).GetChild (6).gameObject.SetActive(false);
	}

	/// <summary>
	/// Reward popup answer: button 1 plays a tap sound, and the cash animation runs for every
	/// answer.
	/// </summary>
	void GainCash(int num) {
		if (num == 1) {
			AudioSystem.Play ("buttonTapPositive");
		}
		StartCoroutine (AnimateCash ());
	}

	/// <summary>
	/// Leaving the dealer is refused while the state is below StateBuyCar or no car is selected: a
	/// popup explains and the dealer FSM gets CANCELEXIT; otherwise it gets PROCEED.
	/// </summary>
	public void CarDealerExit() {
		if (Load<int> ("ftue_state", 1) < StateBoughtCar || Load<string> ("playerSelectedCarName", string.Empty).Length <= 0) {
			ShowCarDealerPopup ("ftueCarDealerExitTitle", "ftueCarDealerExitContent", "ftueCarDealerExitButton", 0.0f, delegate (int num) {
				if (num == 1) {
					AudioSystem.Play ("buttonTapPositive");
				}
			});
			carDealerFSM.SendEvent ("CANCELEXIT");
		} else {
			carDealerFSM.SendEvent ("PROCEED");
		}
	}

	/// <summary>
	/// A pending free daily car is consumed first, and the method returns there without the
	/// achievement check. Otherwise, during the tutorial a tier 1 purchase advances to
	/// StateBoughtCar and highlights the exit, then owned cars are counted.
	/// </summary>
	public void CarDealerPurchasedCar() {
		if (Load<bool> ("dailyUnlockCar", false)) {
			Save<bool> ("dailyUnlockCar", false);
			carDealerFreeButton.SetActive (false);
			carDealerFreeArrow.SetActive (false);
			dimBackground.gameObject.SetActive (false);
			carDealerPurchaseButtons.alpha = 1.0f;
			return;
		} else if (Load<int>("ftue_state", 1) <= StateBuyCar && Load<string> ("playerSelectedCarName", string.Empty).Length > 0 && GameObject.Find ("Data").GetComponent<Vehicles> ().GetRow (Load<string> ("playerSelectedCarName", string.Empty))._Tier == 1) {
			ShowCarDealerPopup ("ftueCarDealerCongratsTitle", "ftueCarDealerCongratsContent", "ftueCarDealerCongratsButton", 0.5f, delegate (int num) {
				if (num == 1) {
					AudioSystem.Play ("buttonTapPositive");
				}
				dimBackground.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
				carExitButton.gameObject.SetActive (true);
				UIAnimation.AddAlphaAnimation (carExitButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
			});
			AnalyticsStateUpdate (Load<int>("ftue_state", 1), StateBoughtCar);
			Save<int> ("ftue_state", StateBoughtCar);
		}

		// A car counts as owned only when its "<name>Owned" tag exists and holds true.
		int owned = 0;
		Vehicles db = GameObject.Find ("Data").GetComponent<Vehicles> ();
		foreach (string name in db.rowNames) {
			string str = "defaultFile.txt?tag=" + name + "Owned";
			if (ES2.Exists (str, es2settings)) {
				if (ES2.Load<bool> (str, es2settings)) {
					owned++;
				}
			}
		}
		// Only the highest reached tier is unlocked per call, e.g. 25 owned cars unlock only
		// CarCollectorII.
		if (owned >= 30) {
			SocialHandler.UnlockAchievement ("CarCollectorIII");
		} else if (owned >= 20) {
			SocialHandler.UnlockAchievement ("CarCollectorII");
		} else if (owned >= 10) {
			SocialHandler.UnlockAchievement ("CarCollectorI");
		}
	}

	/// <summary>
	/// Answer to the wrong-tier popup: button 1 continues with the chosen car anyway, any other
	/// answer cancels.
	/// </summary>
	void CarDealerCheckTierProceed(int num) {
		if (num == 1) {
			carDealerFSM.SendEvent ("PROCEED");
		} else {
			carDealerFSM.SendEvent ("CANCELEXIT");
		}
	}

	/// <summary>
	/// From StateBoughtCar on every selection proceeds. Before that, a car outside tier 1 triggers
	/// a popup with "%" replaced by its tier, while an empty name or a tier 1 car proceeds.
	/// </summary>
	public void CarDealerCheckTier() {
		if (Load<int> ("ftue_state", 1) >= StateBoughtCar) {
			carDealerFSM.SendEvent ("PROCEED");
			return;
		}
		// carToLoad is read from the dealer FSM's variables, so the FSM must define it.
		string carName = carDealerFSM.FsmVariables.GetFsmString ("carToLoad").Value;
		if (carName.Length > 0 && GameObject.Find ("Data").GetComponent<Vehicles> ().GetRow (carName)._Tier != 1) {
			ShowCarDealerPopup ("ftueCarDealerWrongTierTitle", "ftueCarDealerWrongTierContent", "ftueCarDealerWrongTierButton", 0.0f, CarDealerCheckTierProceed, delegate {
				PopupHandler.singleton.generalPopup.contentText.text = PopupHandler.singleton.generalPopup.contentText.text.Replace ("%", GameObject.Find ("Data").GetComponent<Vehicles> ().GetRow (carName)._Tier.ToString ());
			});
		} else {
			carDealerFSM.SendEvent ("PROCEED");
		}
	}

	/// <summary>
	/// Answer handler that reveals the race button; button 1 also plays the tap sound.
	/// </summary>
	public void GameModeSelectionShowRace(int num) {
		if (num == 1) {
			AudioSystem.Play ("buttonTapPositive");
		}
		raceButton.gameObject.SetActive (true);
		UIAnimation.AddAlphaAnimation (raceButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
	}

	/// <summary>
	/// Only at StateLostFirstRank: fades the upgrade button out, adds a DelayedDisable timed to
	/// that fade, and has the mechanic introduce the free upgrade button.
	/// </summary>
	public void UpgradesShowIntroPopup() {
		if (Load<int> ("ftue_state", 1) != StateLostFirstRank) {
			return;
		}
		UIAnimation.AddAlphaAnimation (upgradeButton, Time.time, DisplaySpeed, 0.0f, EaseType.LinearEasing);
		upgradeButton.gameObject.AddComponent<DelayedDisable> ().delay = DisplaySpeed;
		ShowMechanicPopup ("ftueUpgradeIntroTitle", "ftueUpgradeIntroContent", "ftueUpgradeIntroButton", 0.5f, delegate (int num) {
			if (num == 1) {
				AudioSystem.Play ("buttonTapPositive");
			}
			freeUpgradeButton.gameObject.SetActive (true);
		});
	}

	/// <summary>
	/// Free upgrade taken at StateLostFirstRank: swaps the free button for the back button and
	/// advances to StateBoughtUpgade.
	/// </summary>
	public void UpgradesHandleFreePurchase() {
		if (Load<int> ("ftue_state", 1) != StateLostFirstRank) {
			return;
		}
		freeUpgradeButton.gameObject.SetActive (false);
		upgradeBackButton.gameObject.SetActive (true);
		UIAnimation.AddAlphaAnimation (upgradeBackButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
		AnalyticsStateUpdate (Load<int>("ftue_state", 1), StateBoughtUpgade);
		Save<int> ("ftue_state", StateBoughtUpgade);
	}

	/// <summary>
	/// At StateBoughtUpgade: hides the back button the same way and introduces cards by
	/// highlighting powerUpsButton; the state is not changed here.
	/// </summary>
	public void GarageShowCardInfo() {
		if (Load<int> ("ftue_state", 1) != StateBoughtUpgade) {
			return;
		}
		UIAnimation.AddAlphaAnimation (upgradeBackButton, Time.time, DisplaySpeed, 0.0f, EaseType.LinearEasing);
		upgradeBackButton.gameObject.AddComponent<DelayedDisable> ().delay = DisplaySpeed;
		ShowManagerPopup ("ftueCardIntroTitle", "ftueCardIntroContent", "ftueCardIntroButton", 0.5f, delegate (int num) {
			if (num == 1) {
				AudioSystem.Play ("buttonTapPositive");
			}
			powerUpsButton.gameObject.SetActive (true);
			UIAnimation.AddAlphaAnimation (powerUpsButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
		});
	}

	/// <summary>
	/// Runs at any state: fades out the dim and the purchase button and adds a DelayedDisable to
	/// each with the fade's duration.
	/// </summary>
	public void GetCardsPurchase() {
		UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 0.0f, EaseType.LinearEasing);
		dimBackground.gameObject.AddComponent<DelayedDisable> ().delay = DisplaySpeed;
		UIAnimation.AddAlphaAnimation (keyContainerOnePurchaseButton, Time.time, DisplaySpeed, 0.0f, EaseType.LinearEasing);
		keyContainerOnePurchaseButton.gameObject.AddComponent<DelayedDisable> ().delay = DisplaySpeed;
	}

	/// <summary>
	/// Only at StateCardsPurchased or StateCardUpgrade: dims again and highlights the back button.
	/// </summary>
	public void GetCardsClose() {
		if (Load<int> ("ftue_state", 1) != StateCardsPurchased && Load<int> ("ftue_state", 1) != StateCardUpgrade) {
			return;
		}
		dimBackground.gameObject.SetActive (true);
		UIAnimation.AddAlphaAnimation (dimBackground, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
		getCardsBackButton.gameObject.SetActive (true);
		UIAnimation.AddAlphaAnimation (getCardsBackButton, Time.time, DisplaySpeed, 1.0f, EaseType.LinearEasing);
	}

	/// <summary>
	/// Maps a state number to its constant's name for a design event such as
	/// "ftue:StateBuyCar:started"; numbers without a case, including 1, 18 to 22 and 999, report as
	/// StateFTUEFinished.
	/// </summary>
	static void AnalyticsSendEvent(int num, bool completed) {
		string state;
		switch (num) {
		default:
			state = "StateFTUEFinished";
			break;
		case StateFirstRace:
			state = "StateFirstRace";
			break;
		case StateBuyCar:
			state = "StateBuyCar";
			break;
		case StateBoughtCar:
			state = "StateBoughtCar";
			break;
		case StateWonPaycheck:
			state = "StateWonPaycheck";
			break;
		case StateLostFirstRank:
			state = "StateLostFirstRank";
			break;
		case StateBoughtUpgade:
			state = "StateBoughtUpgade";
			break;
		case StateCardsPurchased:
			state = "StateCardsPurchased";
			break;
		case StateCardsAssigned:
			state = "StateCardsAssigned";
			break;
		case StateFinishedRaces:
			state = "StateFinishedRaces";
			break;
		case StateIntroducedMP:
			state = "StateIntroducedMP";
			break;
		case State30KeysDesc:
			state = "State30KeysDesc";
			break;
		case StateCardUpgrade:
			state = "StateCardUpgrade";
			break;
		case StateCardUpgraded:
			state = "StateCardUpgraded";
			break;
		}
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("ftue:" + state + (completed ? ":completed" : ":started"));
	}

	/// <summary>
	/// Completes the previous step and starts the new one: from 1 to 3 only
	/// "ftue:StateBuyCar:started" is sent, since 1 is below StateFirstRace; from 3 to 4
	/// "ftue:StateBuyCar:completed" and then "ftue:StateBoughtCar:started".
	/// </summary>
	public static void AnalyticsStateUpdate(int lastState, int newState) {
		if (lastState >= StateFirstRace) {
			AnalyticsSendEvent (lastState, true);
		}
		AnalyticsSendEvent (newState, false);
	}
}
