/*
 * Defines the vehicle table. Each row parses six integer columns from strings, and the sheet
 * registers twenty vehicles as flat groups of seven cells: an id followed by the six values.
 * InGameInput looks up the player's vehicle by id here to read its _Tier.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class VehiclesRow : Google2uRow
	{
		public int _Tier;
		public int _Order;
		public int _SeasonUnlock;
		public int _Power;
		public int _Gearbox;
		public int _Grip;

		public VehiclesRow(string __GOOGLEFU_ID, string __Tier, string __Order, string __SeasonUnlock, string __Power, string __Gearbox, string __Grip)
		{
			_Tier = Int("_Tier", __Tier);
			_Order = Int("_Order", __Order);
			_SeasonUnlock = Int("_SeasonUnlock", __SeasonUnlock);
			_Power = Int("_Power", __Power);
			_Gearbox = Int("_Gearbox", __Gearbox);
			_Grip = Int("_Grip", __Grip);
		}

		/// <summary>
		/// Names and values follow the same order, so adding a column means extending both arrays
		/// and the constructor.
		/// </summary>
		protected override string[] Columns { get { return new[] { "_Tier", "_Order", "_SeasonUnlock", "_Power", "_Gearbox", "_Grip" }; } }
		protected override object[] Values { get { return new object[] { _Tier, _Order, _SeasonUnlock, _Power, _Gearbox, _Grip }; } }
	}

	public class Vehicles : Google2uSheet<VehiclesRow>
	{
		public Vehicles()
		{
			// Each tier has four vehicles, and _Order runs 1 to 20 across the tiers. _SeasonUnlock
			// is -1 on sixteen rows and 1, 2, 4 or 5 on the other four, which are also the only
			// ids missing from the Opponents car lists.
			AddRows(7, c => new VehiclesRow(c[0], c[1], c[2], c[3], c[4], c[5], c[6]),
				"vehicleAudiS3", "1", "1", "-1", "120", "115", "125",
				"vehicleVWGolfGTI", "1", "2", "-1", "125", "120", "115",
				"vehicleMiniCooperS", "1", "3", "-1", "115", "125", "130",
				"vehicleFordFocusRS", "1", "4", "-1", "135", "120", "125",
				"vehicleAudiTT", "2", "5", "-1", "165", "160", "165",
				"vehicleNissan370Z", "2", "6", "-1", "175", "165", "155",
				"vehicleBMWM3", "2", "7", "-1", "180", "170", "165",
				"vehicleChevroletCamaroSS", "2", "8", "-1", "190", "160", "150",
				"vehicleFordShelbyGT500", "3", "9", "-1", "235", "205", "195",
				"vehicleDodgeChallengerSRT", "3", "10", "-1", "240", "200", "190",
				"vehicleMercedesAMGGT", "3", "11", "-1", "230", "215", "215",
				"vehiclePorschePanamera", "3", "12", "1", "235", "220", "220",
				"vehicleNissanGTR", "4", "13", "-1", "280", "265", "270",
				"vehicleLamborghiniHuracan", "4", "14", "-1", "295", "270", "265",
				"vehicleMcLaren650S", "4", "15", "-1", "300", "275", "270",
				"vehicleFerrari458", "4", "16", "2", "305", "275", "275",
				"vehicleBugattiVeyron", "5", "17", "-1", "350", "320", "325",
				"vehicleKoenigseggAgera", "5", "18", "-1", "360", "325", "320",
				"vehicleHennesseyVenomGT", "5", "19", "4", "370", "330", "320",
				"vehicleLamborghiniMurcielago", "5", "20", "5", "355", "330", "330");
		}
	}
}
