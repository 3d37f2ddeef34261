/*
 * Returns a key's English text from the Strings component on the Data object, or else from one
 * lazily built, shared Strings instance. A key with no row comes back unchanged.
 */
using UnityEngine;
using Google2u;

public static class Localization
{
	static Strings builtStrings;

	public static string GetString(string key)
	{
		GameObject data = GameObject.Find("Data");
		Strings strings = data != null ? data.GetComponent<Strings>() : null;
		if (strings == null)
		{
			if (builtStrings == null)
				builtStrings = new Strings();
			strings = builtStrings;
		}
		StringsRow row = strings.GetRow(key);
		return row != null ? row._English : key;
	}
}
