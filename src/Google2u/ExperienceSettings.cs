/*
 * Thirty level rows, each with an integer race-win count and gold reward, cut from a flat list in
 * groups of three with the level name first.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class ExperienceSettingsRow : Google2uRow
	{
		public int _RaceWins;
		public int _GoldReward;

		public ExperienceSettingsRow(string __GOOGLEFU_ID, string __RaceWins, string __GoldReward)
		{
			_RaceWins = Int("_RaceWins", __RaceWins);
			_GoldReward = Int("_GoldReward", __GoldReward);
		}

		protected override string[] Columns { get { return new[] { "_RaceWins", "_GoldReward" }; } }
		protected override object[] Values { get { return new object[] { _RaceWins, _GoldReward }; } }
	}

	public class ExperienceSettings : Google2uSheet<ExperienceSettingsRow>
	{
		public ExperienceSettings()
		{
			// Level n is at Rows[n - 1]; for example, level12 parses to RaceWins 6 and GoldReward
			// 20. Wins rise by one every three levels, starting at 3 on level3. Gold rises by five
			// every five levels, starting at 10.
			AddRows(3, c => new ExperienceSettingsRow(c[0], c[1], c[2]),
				"level1", "2", "10", "level2", "2", "10", "level3", "3", "10", "level4", "3", "10", "level5", "3", "10",
				"level6", "4", "15", "level7", "4", "15", "level8", "4", "15", "level9", "5", "15", "level10", "5", "15",
				"level11", "5", "20", "level12", "6", "20", "level13", "6", "20", "level14", "6", "20", "level15", "7", "20",
				"level16", "7", "25", "level17", "7", "25", "level18", "8", "25", "level19", "8", "25", "level20", "8", "25",
				"level21", "9", "30", "level22", "9", "30", "level23", "9", "30", "level24", "10", "30", "level25", "10", "30",
				"level26", "10", "35", "level27", "11", "35", "level28", "11", "35", "level29", "11", "35", "level30", "12", "35");
		}
	}
}
