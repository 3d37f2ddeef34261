/*
 * Five named rows, each holding one trimmed title string, built from name/title pairs.
 * GetRow("rims") returns the row titled "RIMS".
 */
using System;

namespace Google2u
{
	[Serializable]
	public class CarVisualsRow : Google2uRow
	{
		public string _Title;

		public CarVisualsRow(string __GOOGLEFU_ID, string __Title)
		{
			_Title = __Title.Trim();
		}

		protected override string[] Columns { get { return new[] { "_Title" }; } }
		protected override object[] Values { get { return new object[] { _Title }; } }
	}

	public class CarVisuals : Google2uSheet<CarVisualsRow>
	{
		public CarVisuals()
		{
			AddRows(2, c => new CarVisualsRow(c[0], c[1]),
				"paint", "PAINT", "calipers", "CALIPERS", "rims", "RIMS", "height", "HEIGHT", "plate", "PLATE");
		}
	}
}
