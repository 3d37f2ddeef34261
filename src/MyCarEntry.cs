/*
 * Holds inspector links to one car entry's tier, picture and score widgets.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyCarEntry : MonoBehaviour {
	public GameObject	contentObject;
	public Text			tierText;
	public Image		tierImage;
	public RawImage		carImage;
	public Text			carScoreText;
}
