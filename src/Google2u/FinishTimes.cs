/*
 * Five tier rows, each with a perfect and a bad finish time as floats, built from groups of three
 * cells.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class FinishTimesRow : Google2uRow
	{
		public float _PerfectTime;
		public float _BadTime;

		public FinishTimesRow(string __GOOGLEFU_ID, string __PerfectTime, string __BadTime)
		{
			_PerfectTime = Float("_PerfectTime", __PerfectTime);
			_BadTime = Float("_BadTime", __BadTime);
		}

		protected override string[] Columns { get { return new[] { "_PerfectTime", "_BadTime" }; } }
		protected override object[] Values { get { return new object[] { _PerfectTime, _BadTime }; } }
	}

	public class FinishTimes : Google2uSheet<FinishTimesRow>
	{
		public FinishTimes()
		{
			// Invariant-culture parsing reads "11.5" as 11.5 whatever the device locale, so tier1
			// gets 11.5 and 14.
			AddRows(3, c => new FinishTimesRow(c[0], c[1], c[2]),
				"tier1", "11.5", "14", "tier2", "10.8", "13", "tier3", "10", "12",
				"tier4", "9.3", "11.2", "tier5", "8.6", "10.4");
		}
	}
}
