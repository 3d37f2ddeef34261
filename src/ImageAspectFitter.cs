using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the fitter's ratio at the sprite texture's width over height, e.g. 512x256 gives 2.
/// </summary>
public class ImageAspectFitter : MonoBehaviour
{
	Image image;
	AspectRatioFitter fitter;
	// Use this for initialization
	void Start ()
	{
		image = GetComponent<Image>();
		fitter = GetComponent<AspectRatioFitter>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Recomputed every frame so a sprite swap takes effect.
		fitter.aspectRatio = (float)image.sprite.texture.width / (float)image.sprite.texture.height;
	}
}
