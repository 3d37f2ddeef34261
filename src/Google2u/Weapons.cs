/*
 * Defines ten weapons, each with four integer stats and a trimmed display name, registered in
 * groups of six cells: id, Damage, Precision, FiringRate, Tier, Name.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class WeaponsRow : Google2uRow
	{
		public int _Damage;
		public int _Precision;
		public int _FiringRate;
		public int _Tier;
		public string _Name;

		public WeaponsRow(string __GOOGLEFU_ID, string __Damage, string __Precision, string __FiringRate, string __Tier, string __Name)
		{
			_Damage = Int("_Damage", __Damage);
			_Precision = Int("_Precision", __Precision);
			_FiringRate = Int("_FiringRate", __FiringRate);
			_Tier = Int("_Tier", __Tier);
			// Only _Name is kept as text; trimming drops leading and trailing spaces from the
			// cell.
			_Name = __Name.Trim();
		}

		protected override string[] Columns { get { return new[] { "_Damage", "_Precision", "_FiringRate", "_Tier", "_Name" }; } }
		protected override object[] Values { get { return new object[] { _Damage, _Precision, _FiringRate, _Tier, _Name }; } }
	}

	public class Weapons : Google2uSheet<WeaponsRow>
	{
		public Weapons()
		{
			// There are two weapons per tier, tiers 1 to 5. Neither weapon beats its tier partner
			// on all three stats; for example, Mortar outdamages Rivet Gun 40 to 30 but trails it
			// in precision and firing rate.
			AddRows(6, c => new WeaponsRow(c[0], c[1], c[2], c[3], c[4], c[5]),
				"weaponSlingshot", "8", "12", "6", "1", "Slingshot",
				"weaponNailGun", "10", "8", "10", "1", "Nail Gun",
				"weaponPaintballGun", "14", "14", "12", "2", "Paintball Gun",
				"weaponHarpoon", "20", "10", "6", "2", "Harpoon",
				"weaponCrossbow", "24", "20", "8", "3", "Crossbow",
				"weaponFlareGun", "22", "16", "14", "3", "Flare Gun",
				"weaponRivetGun", "30", "18", "20", "4", "Rivet Gun",
				"weaponMortar", "40", "12", "8", "4", "Mortar",
				"weaponRailgun", "48", "30", "12", "5", "Railgun",
				"weaponPlasmaCannon", "55", "24", "18", "5", "Plasma Cannon");
		}
	}
}
