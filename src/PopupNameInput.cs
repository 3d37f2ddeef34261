/*
 * Asks for a player name, prefilled from the saved playerName. A trimmed, non-blank name closes
 * the popup and is passed to the handler.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void PopupNameInputHandler(string name);

public class PopupNameInput : Popup
{
	public InputField nameInputField;

	private PopupNameInputHandler handler;

	public void Display(PopupNameInputHandler handler)
	{
		this.handler = handler;
		Display(null, null, null, "nameInputPopupHeader", "nameInputPopupContent", "nameInputPopupButton", null);
		nameInputField.text = FTUEHandler.Load<string>("playerName", string.Empty);
	}

	public override void Button1Press()
	{
		string name = nameInputField.text.Trim();
		// Blank or whitespace-only input plays a negative tap and keeps the popup open.
		if (name.Length == 0) {
			AudioSystem.Play("buttonTapNegative");
			return;
		}
		AudioSystem.Play("buttonTapPositive");
		base.Button1Press();
		// Runs after the close has started; saving the name is left to the handler.
		handler(name);
	}
}
