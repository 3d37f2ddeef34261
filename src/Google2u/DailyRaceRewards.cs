/*
 * Thirty named daily race rows, each with one integer cash reward, built from name/value pairs by
 * AddRows.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class DailyRaceRewardsRow : Google2uRow
	{
		public int _CashReward;

		public DailyRaceRewardsRow(string __GOOGLEFU_ID, string __CashReward)
		{
			_CashReward = Int("_CashReward", __CashReward);
		}

		protected override string[] Columns { get { return new[] { "_CashReward" }; } }
		protected override object[] Values { get { return new object[] { _CashReward }; } }
	}

	public class DailyRaceRewards : Google2uSheet<DailyRaceRewardsRow>
	{
		public DailyRaceRewards()
		{
			// Rows keep this order, so Rows[0] is race1 with 1000, and GetRow("race10") returns
			// 6500. Each fifth race, from race5 to race30, carries a larger amount than the races
			// on either side of it.
			AddRows(2, c => new DailyRaceRewardsRow(c[0], c[1]),
				"race1", "1000", "race2", "1250", "race3", "1500", "race4", "1750", "race5", "4000", "race6", "2250",
				"race7", "2500", "race8", "2750", "race9", "3000", "race10", "6500", "race11", "3500", "race12", "3750",
				"race13", "4000", "race14", "4250", "race15", "9000", "race16", "4750", "race17", "5000", "race18", "5250",
				"race19", "5500", "race20", "11500", "race21", "6000", "race22", "6250", "race23", "6500", "race24", "6750",
				"race25", "14000", "race26", "7250", "race27", "7500", "race28", "7750", "race29", "8000", "race30", "16500");
		}
	}
}
