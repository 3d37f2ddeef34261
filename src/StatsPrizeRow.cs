/*
 * Holds the text, flare and fade group references for one prize row and has no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StatsPrizeRow : MonoBehaviour
{
	public Text priceText;
	public Image flareImage;
	public CanvasGroup canvasGroup;
}
