/*
 * Holds ten upgrade tiers, each with three integer stats parsed from strings, registered four
 * cells per row under ids tier1 to tier10.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class WeaponUpgradesRow : Google2uRow
	{
		public int _Damage;
		public int _Precision;
		public int _FiringRate;

		public WeaponUpgradesRow(string __GOOGLEFU_ID, string __Damage, string __Precision, string __FiringRate)
		{
			_Damage = Int("_Damage", __Damage);
			_Precision = Int("_Precision", __Precision);
			_FiringRate = Int("_FiringRate", __FiringRate);
		}

		protected override string[] Columns { get { return new[] { "_Damage", "_Precision", "_FiringRate" }; } }
		protected override object[] Values { get { return new object[] { _Damage, _Precision, _FiringRate }; } }
	}

	public class WeaponUpgrades : Google2uSheet<WeaponUpgradesRow>
	{
		public WeaponUpgrades()
		{
			// No stat ever falls. Steps from an odd tier to the next raise Precision by 1, and
			// steps from an even tier raise Damage and FiringRate by 1, ending at 6, 6, 5 on
			// tier10.
			AddRows(4, c => new WeaponUpgradesRow(c[0], c[1], c[2], c[3]),
				"tier1", "2", "1", "1", "tier2", "2", "2", "1", "tier3", "3", "2", "2", "tier4", "3", "3", "2", "tier5", "4", "3", "3",
				"tier6", "4", "4", "3", "tier7", "5", "4", "4", "tier8", "5", "5", "4", "tier9", "6", "5", "5", "tier10", "6", "6", "5");
		}
	}
}
