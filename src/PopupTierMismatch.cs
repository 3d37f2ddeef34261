/*
 * Shows the player's and the challenger's tiers as "TIER" plus the number and loads the avatar. No
 * event object is given, so closing only calls delegateEvent.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupTierMismatch : Popup
{
	public Text myTierText;
	public Text theirTierText;
	public RawImage avatarImage;

	public void Display(int myTier, int theirTier, string avatarUploadID)
	{
		Display(null, null, null, "challengeTierMismatchHeader", "challengeTierMismatchContent", "challengeTierMismatchButton", null);
		myTierText.text = "TIER" + myTier;
		theirTierText.text = "TIER" + theirTier;
		LoadAvatar(avatarImage, avatarUploadID);
	}
}
