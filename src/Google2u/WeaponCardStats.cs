/*
 * Defines per-card weapon numbers. Each row parses six floats, one int and a trimmed sound key,
 * and the sheet registers four cards in groups of nine cells. The ids are the same weapon card ids
 * that Opponents hands out as active cards.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class WeaponCardStatsRow : Google2uRow
	{
		public float _BaseEfficiency;
		public float _LevelEfficiency;
		public int _NumberOfShots;
		public float _DelayBetweenShots;
		public float _StartEfficiencyFactor;
		public float _Tier1Factor;
		public float _Tier5Factor;
		public string _Sound;

		public WeaponCardStatsRow(string __GOOGLEFU_ID, string __BaseEfficiency, string __LevelEfficiency, string __NumberOfShots, string __DelayBetweenShots, string __StartEfficiencyFactor, string __Tier1Factor, string __Tier5Factor, string __Sound)
		{
			_BaseEfficiency = Float("_BaseEfficiency", __BaseEfficiency);
			_LevelEfficiency = Float("_LevelEfficiency", __LevelEfficiency);
			// _NumberOfShots is the only integer column; every other numeric cell goes through
			// Float.
			_NumberOfShots = Int("_NumberOfShots", __NumberOfShots);
			_DelayBetweenShots = Float("_DelayBetweenShots", __DelayBetweenShots);
			_StartEfficiencyFactor = Float("_StartEfficiencyFactor", __StartEfficiencyFactor);
			_Tier1Factor = Float("_Tier1Factor", __Tier1Factor);
			_Tier5Factor = Float("_Tier5Factor", __Tier5Factor);
			_Sound = __Sound.Trim();
		}

		protected override string[] Columns { get { return new[] { "_BaseEfficiency", "_LevelEfficiency", "_NumberOfShots", "_DelayBetweenShots", "_StartEfficiencyFactor", "_Tier1Factor", "_Tier5Factor", "_Sound" }; } }
		/// <summary>
		/// Values boxes each field in Columns order, eight entries in each array, and the two
		/// arrays must stay aligned.
		/// </summary>
		protected override object[] Values { get { return new object[] { _BaseEfficiency, _LevelEfficiency, _NumberOfShots, _DelayBetweenShots, _StartEfficiencyFactor, _Tier1Factor, _Tier5Factor, _Sound }; } }
	}

	public class WeaponCardStats : Google2uSheet<WeaponCardStatsRow>
	{
		public WeaponCardStats()
		{
			// Each line holds an id, then the eight values in constructor order, ending with a
			// sound key such as weaponPistol.
			AddRows(9, c => new WeaponCardStatsRow(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8]),
				"pistolJ22", "0.02", "0.002", "6", "0.25", "0.5", "1", "0.5", "weaponPistol",
				"smgMAC12", "0.012", "0.0012", "15", "0.08", "0.5", "1", "0.5", "weaponSMG",
				"shotgunBNLM4", "0.06", "0.006", "3", "0.6", "0.3", "1", "0.5", "weaponShotgun",
				"handGrenade", "0.2", "0.02", "1", "0.1", "1", "1", "0.5", "weaponGrenade");
		}
	}
}
