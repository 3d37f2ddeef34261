/*
 * Shows a saved profile picture in the top bar when one exists on disk, and the default image
 * otherwise. The last instance to start is kept statically so other code can call Reload after
 * saving a new picture. Calls made before any Start do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBarImageHandler : MonoBehaviour
{
	public GameObject defaultImageObject;
	public GameObject customImageObject;
	public Image playerImage;

	static TopBarImageHandler instance = null;

	void Start ()
	{
		instance = this;
		Reload ();
	}

	public static void Reload ()
	{
		if (instance == null) {
			return;
		}

		if (ES2.Exists ("FBProfilePic.png")) {
			instance.defaultImageObject.SetActive (false);
			instance.customImageObject.SetActive (true);

			Texture2D tex = ES2.LoadImage ("FBProfilePic.png");
			// The sprite covers the whole texture, with its pivot at the center.
			instance.playerImage.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), Vector2.one / 2.0f);
		} else {
			instance.defaultImageObject.SetActive (true);
			instance.customImageObject.SetActive (false);
		}
	}
}
