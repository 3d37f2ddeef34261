/*
 * Holds the UI references and identifying values for one selectable map pin, and fades it in.
 * AnimateIn schedules two alpha animations on the shared clock: the main canvas fades to opaque
 * over 0.25 s after the delay, and the flare then fades out over 0.1 s, starting as the first fade
 * ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectionPinObject : MonoBehaviour
{
	public CanvasGroup selectionCanvas;
	public Animator selectionAnimator;
	public CanvasGroup flareCanvas;
	
	public CanvasGroup canvas;
	public Text gameModeNameText;
	public Image gameModeImage;
	public Text tierText;
	public Image tierImage;

	public GameObject prizeContainer;
	public Text prizeText;

	public GameObject cooldownContainer;
	public Text cooldownText;

	public GameObject availableContainer;
	public Text availableText;

	public GameObject progressContainer;
	public Text progressText;
	public AdvancedProgressBar progressBar;

	public Text entryFeeText;
	public Text maxCardLevelText;
	public Text playerCountText;
	public Text rpRewardText;
	public Text multiplayerTitle1;
	public Text multiplayerTitle2;

	public GameObject ftueArrow;

	public Transform attachedMapPinTransform;

	public int id = 0;
	public int type = 0;
	public int tier = 0;
	public bool hideDetails = false;

	/// <summary>
	/// Example: with delay 0.5 at Time.time 10, the canvas fades from 10.5 to 10.75 and the flare
	/// from 10.75 to 10.85.
	/// </summary>
	public void AnimateIn (float delay)
	{
		UIAnimation.AddAlphaAnimation (canvas, Time.time + delay, 0.25f, 1, EaseType.LinearEasing);
		UIAnimation.AddAlphaAnimation (flareCanvas, Time.time + delay + 0.25f, 0.1f, 0, EaseType.LinearEasing);
	}
}
