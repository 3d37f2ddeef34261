/*
 * Holds references to the scene's popup instances in public component fields and exposes them
 * through a static singleton, so other code can open a popup without its own references. Several
 * fields share a type: noInternetPopup and opponentDisconnectPopup are both PopupNoInternet, and
 * the cloud popups are plain Popup instances.
 */
using UnityEngine;


public class PopupHandler : MonoBehaviour
{
	public Popup generalPopup;
	public PopupPurchase purchasePopup;
	public PopupCondition conditionPopup;
	public PopupLockedContent lockedPopup;
	public PopupWeaponInfo weaponInfoPopup;
	public Popup ftuePopup;
	public PopupCardInformation cardInformationPopup;
	public PopupCardUpgrade cardUpgradePopup;
	public PopupShortOfFunds shortOfFundsPopup;
	public PopupCardPurchase cardPurchasePopup;
	public PopupIngamePause ingamePausePopup;
	public PopupExperienceInfo experienceInfoPopup;
	public PopupExperienceLevel experienceLevelPopup;
    public PopupLockedContent multiplayerPopup;
    public PopupNameInput nameInputPopup;
    public PopupTournamentExitConfirm tournamentExitConfirmPopup;
    public PopupRankingCompleted rankingCompletedPopup;
    public Popup cloudProgressFoundPopup;
    public Popup cloudTurningOnPopup;
    public Popup cloudTurningOffPopup;
    public Popup cloudLoadingProgressPopup;
    public PopupShortOfFunds specialOfferPopup;
    public PopupSuperNitrous nitrousPopup;
    public PopupDailyPurchase dailyPurchasePopup;
    public PopupDailyAvailable dailyCardAvailablePopup;
    public Popup multiplayerSearchPopup;
    public PopupChallenge challengePopup;
    public PopupFBCloudFound popupFBCloudFound;
    public SeasonInfoHandler seasonInfoHandler;
    public PopupTierMismatch tierMismatchPopup;
    public PopupNoInternet opponentDisconnectPopup;
    public PopupNoInternet noInternetPopup;
    /// <summary>
    /// Other popups also use singleton.transform.parent to find sibling UI such as TopBar.
    /// </summary>
    public static PopupHandler singleton;
	
    /// <summary>
    /// The singleton stays unset until this Awake runs; if several instances exist, the last one to
    /// wake wins.
    /// </summary>
    private void Awake()
    {
        singleton = this;
    }
}
