/*
 * Holds a base value and a per-level change as floats for each of the seven passive card ids that
 * Opponents uses.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class WildcardCardStatsRow : Google2uRow
	{
		public float _BaseValue;
		public float _ChangePerLevelValue;

		public WildcardCardStatsRow(string __GOOGLEFU_ID, string __BaseValue, string __ChangePerLevelValue)
		{
			_BaseValue = Float("_BaseValue", __BaseValue);
			_ChangePerLevelValue = Float("_ChangePerLevelValue", __ChangePerLevelValue);
		}

		protected override string[] Columns { get { return new[] { "_BaseValue", "_ChangePerLevelValue" }; } }
		protected override object[] Values { get { return new object[] { _BaseValue, _ChangePerLevelValue }; } }
	}

	public class WildcardCardStats : Google2uSheet<WildcardCardStatsRow>
	{
		public WildcardCardStats()
		{
			// Four ids start just above 1 and three start at 0.1, so the columns do not share one
			// scale across ids.
			AddRows(3, c => new WildcardCardStatsRow(c[0], c[1], c[2]),
				"rewardMultiplier", "1.1", "0.02",
				"fuelSaver", "0.1", "0.02",
				"burnout", "1.02", "0.004",
				"armor", "0.1", "0.02",
				"headStart", "0.1", "0.02",
				"marksman", "1.1", "0.03",
				"bottleDoubler", "1.1", "0.03");
		}
	}
}
