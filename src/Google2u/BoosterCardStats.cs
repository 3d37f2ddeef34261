/*
 * Holds four named booster rows, each with four float columns parsed from strings: base and
 * per-level values for efficiency and duration. The sheet constructor passes one flat list of
 * cells to AddRows, which cuts it into rows of five and uses the first cell of each as the row
 * name.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class BoosterCardStatsRow : Google2uRow
	{
		public float _EfficiencyBaseValue;
		public float _EfficiencyChangePerLevelValue;
		public float _DurationBaseValue;
		public float _DurationChangePerLevelValue;

		public BoosterCardStatsRow(string __GOOGLEFU_ID, string __EfficiencyBaseValue, string __EfficiencyChangePerLevelValue, string __DurationBaseValue, string __DurationChangePerLevelValue)
		{
			_EfficiencyBaseValue = Float("_EfficiencyBaseValue", __EfficiencyBaseValue);
			_EfficiencyChangePerLevelValue = Float("_EfficiencyChangePerLevelValue", __EfficiencyChangePerLevelValue);
			_DurationBaseValue = Float("_DurationBaseValue", __DurationBaseValue);
			_DurationChangePerLevelValue = Float("_DurationChangePerLevelValue", __DurationChangePerLevelValue);
		}

		protected override string[] Columns { get { return new[] { "_EfficiencyBaseValue", "_EfficiencyChangePerLevelValue", "_DurationBaseValue", "_DurationChangePerLevelValue" }; } }
		protected override object[] Values { get { return new object[] { _EfficiencyBaseValue, _EfficiencyChangePerLevelValue, _DurationBaseValue, _DurationChangePerLevelValue }; } }
	}

	public class BoosterCardStats : Google2uSheet<BoosterCardStatsRow>
	{
		public BoosterCardStats()
		{
			// Example: "nitrousSmall" becomes a row with efficiency 1.15 and 0.015 and duration 2
			// and 0.1. GetRow("nitrousSmall") finds it.
			AddRows(5, c => new BoosterCardStatsRow(c[0], c[1], c[2], c[3], c[4]),
				"nitrousSmall", "1.15", "0.015", "2", "0.1",
				"afterburner", "1.3", "0.02", "1.2", "0.05",
				"nitrousMedium", "1.25", "0.02", "2.5", "0.1",
				"nitrousLarge", "1.35", "0.025", "3", "0.15");
		}
	}
}
