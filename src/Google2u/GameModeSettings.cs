/*
 * Holds 37 named integer settings: bets and rewards for five tiers at three difficulties, five
 * tournament prizes and two skill thresholds. The rowIds enum lists the same names in the same
 * order as the constructor's pairs. That lets GetRow(rowIds) index Rows by the enum's number
 * instead of searching rowNames.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class GameModeSettingsRow : Google2uRow
	{
		public int _Value;

		public GameModeSettingsRow(string __GOOGLEFU_ID, string __Value)
		{
			_Value = Int("_Value", __Value);
		}

		protected override string[] Columns { get { return new[] { "_Value" }; } }
		protected override object[] Values { get { return new object[] { _Value }; } }
	}

	public class GameModeSettings : Google2uSheet<GameModeSettingsRow>
	{
		/// <summary>
		/// Each name's ordinal must equal its row's position in the constructor. Inserting or
		/// reordering a name in only one of the two places makes GetRow return a different setting.
		/// </summary>
		public enum rowIds {
			gamblingRaceTier1BetEasy, gamblingRaceTier1BetMedium, gamblingRaceTier1BetHard, gamblingRaceTier2BetEasy, gamblingRaceTier2BetMedium, gamblingRaceTier2BetHard,
			gamblingRaceTier3BetEasy, gamblingRaceTier3BetMedium, gamblingRaceTier3BetHard, gamblingRaceTier4BetEasy, gamblingRaceTier4BetMedium, gamblingRaceTier4BetHard,
			gamblingRaceTier5BetEasy, gamblingRaceTier5BetMedium, gamblingRaceTier5BetHard, paycheckRaceTier1RewardEasy, paycheckRaceTier1RewardMedium, paycheckRaceTier1RewardHard,
			paycheckRaceTier2RewardEasy, paycheckRaceTier2RewardMedium, paycheckRaceTier2RewardHard, paycheckRaceTier3RewardEasy, paycheckRaceTier3RewardMedium, paycheckRaceTier3RewardHard,
			paycheckRaceTier4RewardEasy, paycheckRaceTier4RewardMedium, paycheckRaceTier4RewardHard, paycheckRaceTier5RewardEasy, paycheckRaceTier5RewardMedium, paycheckRaceTier5RewardHard,
			tournamentTier1PrizeReward, tournamentTier2PrizeReward, tournamentTier3PrizeReward, tournamentTier4PrizeReward, tournamentTier5PrizeReward,
			difficultyHardMinSkill, difficultyMediumMinSkill
		};

		/// <summary>
		/// Example: paycheckRaceTier1RewardEasy is ordinal 15, the sixteenth pair, so GetRow
		/// returns the row holding 750. In each tier the medium bet is 2.5 times the easy bet and
		/// the hard bet is twice the medium bet: for tier 1 that is 1000, 2500 and 5000.
		/// </summary>
		public GameModeSettings()
		{
			AddRows(2, c => new GameModeSettingsRow(c[0], c[1]),
				"gamblingRaceTier1BetEasy", "1000", "gamblingRaceTier1BetMedium", "2500", "gamblingRaceTier1BetHard", "5000",
				"gamblingRaceTier2BetEasy", "2000", "gamblingRaceTier2BetMedium", "5000", "gamblingRaceTier2BetHard", "10000",
				"gamblingRaceTier3BetEasy", "4000", "gamblingRaceTier3BetMedium", "10000", "gamblingRaceTier3BetHard", "20000",
				"gamblingRaceTier4BetEasy", "7000", "gamblingRaceTier4BetMedium", "17500", "gamblingRaceTier4BetHard", "35000",
				"gamblingRaceTier5BetEasy", "11000", "gamblingRaceTier5BetMedium", "27500", "gamblingRaceTier5BetHard", "55000",
				"paycheckRaceTier1RewardEasy", "750", "paycheckRaceTier1RewardMedium", "1250", "paycheckRaceTier1RewardHard", "2000",
				"paycheckRaceTier2RewardEasy", "1500", "paycheckRaceTier2RewardMedium", "2500", "paycheckRaceTier2RewardHard", "4000",
				"paycheckRaceTier3RewardEasy", "3000", "paycheckRaceTier3RewardMedium", "5000", "paycheckRaceTier3RewardHard", "8000",
				"paycheckRaceTier4RewardEasy", "5000", "paycheckRaceTier4RewardMedium", "8500", "paycheckRaceTier4RewardHard", "13500",
				"paycheckRaceTier5RewardEasy", "8000", "paycheckRaceTier5RewardMedium", "13500", "paycheckRaceTier5RewardHard", "21500",
				"tournamentTier1PrizeReward", "15000", "tournamentTier2PrizeReward", "30000", "tournamentTier3PrizeReward", "60000",
				"tournamentTier4PrizeReward", "100000", "tournamentTier5PrizeReward", "160000",
				"difficultyHardMinSkill", "70", "difficultyMediumMinSkill", "40");
		}

		public GameModeSettingsRow GetRow(rowIds in_RowID)
		{
			// This overloads the base GetRow(string). A cast value outside 0 to 36 makes the List
			// indexer throw ArgumentOutOfRangeException.
			return Rows[(int)in_RowID];
		}
	}
}
