/*
 * Holds the loading-screen tips as rows of one trimmed English string, built from a flat list of
 * id and text pairs passed to AddRows.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class LoadingTipsRow : Google2uRow
	{
		public string _English;

		public LoadingTipsRow(string __GOOGLEFU_ID, string __English)
		{
			// Trim drops spaces left around the cell text; a null argument would throw here.
			_English = __English.Trim();
		}

		/// <summary>
		/// Columns and Values are parallel: entry k of one names entry k of the other, so both must
		/// change together.
		/// </summary>
		protected override string[] Columns { get { return new[] { "_English" }; } }
		protected override object[] Values { get { return new object[] { _English }; } }
	}

	public class LoadingTips : Google2uSheet<LoadingTipsRow>
	{
		public LoadingTips()
		{
			AddRows(2, c => new LoadingTipsRow(c[0], c[1]),
				"tip1", "Shift when the light turns green for a perfect shift.",
				"tip2", "A perfect start earns you extra cash.",
				"tip3", "Upgrade your car in the garage to keep up with tougher rivals.",
				"tip4", "Passive cards work for the whole race.",
				"tip5", "The daily race pays more every day you come back.",
				"tip6", "Betting races pay big, but a loss costs you your bet.",
				"tip7", "Win the tournament to unlock the next tier.",
				"tip8", "Collect more copies of a card to upgrade it.");
		}
	}
}
