/*
 * Replaces its Text content once, at Start, with the localized string for reference.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Text))]
public class StaticLocalization : MonoBehaviour
{
	public string reference = "referenceMissing";
	
	void Start ()
	{
		GetComponent<Text>().text = Localization.GetString (reference);
	}
}
