/*
 * Shows one face of a gift card at a time, chosen from its Y rotation. It only passes front or
 * back clicks to the assigned delegates while that face is squarely toward the viewer.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyGiftCard : MonoBehaviour
{
	[HideInInspector] public string identifier;
	public GameObject
		cardFrontObject,
		cardBackObject,
		claimedObject;
	public Image cardObjectImage;
	public Text nameText;
	public CanvasGroup canvasGroup;

	public delegate void CardClick(DailyGiftCard card);
	public CardClick frontClick, backClick;

	/// <summary>
	/// Wraps x into the range [0, m) even when x is negative. For example, fmod(-30, 360) = 330.
	/// </summary>
	float fmod(float x, float m)
	{
		return ((x%m)+m)%m;
	}

	void LateUpdate()
	{
		if(cardBackObject == null)
			return;
		
		float yRotation = fmod(transform.localEulerAngles.y, 360f);
		// The front is shown while the card is turned between 90 and 270 degrees, so the face
		// swaps at the edge-on point of a flip.
		if(yRotation > 90f && yRotation < 270f)
		{
			cardFrontObject.SetActive(true);
			cardBackObject.SetActive(false);
		}
		else {
			cardFrontObject.SetActive(false);
			cardBackObject.SetActive(true);
		}
	}

	public void ShowBack()
	{
		transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
			0f, transform.localEulerAngles.z);
	}

	public void ShowFront()
	{
		// The Z tilt is negated only when the card actually flips to 180 degrees.
		if(Mathf.Abs(fmod(transform.localEulerAngles.y, 360f) - 180f) > 0.1f)
		{
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
				180f, -transform.localEulerAngles.z);
		}
	}

	public void SetClaimed()
	{
		claimedObject.SetActive(true);
		canvasGroup.alpha = 0.1f;
	}

	public void SetValues(string identifier, string name, Sprite sprite)
	{
		this.identifier = identifier;
		nameText.text = name;
		cardObjectImage.sprite = sprite;
	}

	public void ClickFront()
	{
		// A click only counts within 1 degree of a settled face, so clicks during a flip are
		// ignored.
		if(Mathf.Abs(fmod(transform.localEulerAngles.y, 360f) - 180f) < 1f)
		{
			if(frontClick != null)
				frontClick(this);
		}
	}

	public void ClickBack()
	{
		float rotation = fmod(transform.localEulerAngles.y, 360f);
		if(rotation < 1f || rotation > 359f)
		{
			if(backClick != null)
				backClick(this);
		}
	}
}
