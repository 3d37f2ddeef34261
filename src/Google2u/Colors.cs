/*
 * A component holding ten color row names and, unlike the sheet classes, no row data.
 */
using UnityEngine;

namespace Google2u
{
	public class Colors : MonoBehaviour
	{
		public string[] rowNames = { "black", "white", "grey", "red", "darkRed", "orange", "yellow", "green", "blue", "purple" };
	}
}
