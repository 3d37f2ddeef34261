/*
 * Five named upgrade rows with integer Power, Gearbox and Grip columns. AddRows cuts them from a
 * flat list of cells in groups of four, with the name first.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class CarUpgradesRow : Google2uRow
	{
		public int _Power;
		public int _Gearbox;
		public int _Grip;

		public CarUpgradesRow(string __GOOGLEFU_ID, string __Power, string __Gearbox, string __Grip)
		{
			_Power = Int("_Power", __Power);
			_Gearbox = Int("_Gearbox", __Gearbox);
			_Grip = Int("_Grip", __Grip);
		}

		protected override string[] Columns { get { return new[] { "_Power", "_Gearbox", "_Grip" }; } }
		protected override object[] Values { get { return new object[] { _Power, _Gearbox, _Grip }; } }
	}

	public class CarUpgrades : Google2uSheet<CarUpgradesRow>
	{
		public CarUpgrades()
		{
			// For example, "Turbo" parses to Power 10, Gearbox 0 and Grip 2.
			AddRows(4, c => new CarUpgradesRow(c[0], c[1], c[2], c[3]),
				"Engine", "12", "2", "0",
				"Transmission", "3", "12", "0",
				"Tires", "0", "3", "12",
				"Turbo", "10", "0", "2",
				"Exhaust", "5", "3", "3");
		}
	}
}
