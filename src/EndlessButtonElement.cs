/*
 * Holds the image and label that EndlessButtonSlider fills for each button.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndlessButtonElement : MonoBehaviour
{
    public Image image;
    public Text text;
}
