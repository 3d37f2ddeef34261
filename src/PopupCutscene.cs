using UnityEngine;
using UnityEngine.UI;

public class PopupCutscene : Popup
{
	public CanvasGroup buttonCanvasGroup;
	public Text buttonText;
	public System.Action callback;

	public void Display(Sprite characterSprite, string nameKey, string roleKey, string titleKey, string contentKey, string buttonKey, System.Action callback)
	{
		base.Display(characterSprite, nameKey, roleKey, titleKey, contentKey, null, null);
		buttonText.text = Localization.GetString(buttonKey);
		buttonCanvasGroup.alpha = 1f;
		this.callback = callback;
	}

	// The popup stays open; the callback closes it with Exit when the scene is done with it.
	public override void Button1Press()
	{
		if (callback != null) {
			callback();
		}
	}

	public void Exit()
	{
		StartCoroutine(Hide());
	}
}
