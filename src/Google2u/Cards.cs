/*
 * Defines the card table. Each row parses nine columns: integers for type, tier, rarity, price and
 * max level, booleans for two flags, and trimmed strings for name and description. The sheet
 * constructor passes 150 cells to AddRows in groups of ten, giving 15 rows; the first cell of each
 * group is kept only in rowNames. ColumnType names one card-type value for callers.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class CardsRow : Google2uRow
	{
		public int _CardType;
		public int _Tier;
		public int _Rarity;
		public bool _IsInGame;
		public string _Name;
		public bool _Active;
		public int _Price;
		public string _Description;
		public int _MaxLevel;

		public CardsRow(string __GOOGLEFU_ID, string __CardType, string __Tier, string __Rarity, string __IsInGame, string __Name, string __Active, string __Price, string __Description, string __MaxLevel)
		{
			_CardType = Int("_CardType", __CardType);
			_Tier = Int("_Tier", __Tier);
			_Rarity = Int("_Rarity", __Rarity);
			// bool.TryParse ignores case, so the sheet's "TRUE" and "FALSE" parse to true and
			// false.
			_IsInGame = Bool("_IsInGame", __IsInGame);
			_Name = __Name.Trim();
			_Active = Bool("_Active", __Active);
			_Price = Int("_Price", __Price);
			_Description = __Description.Trim();
			_MaxLevel = Int("_MaxLevel", __MaxLevel);
		}

		protected override string[] Columns { get { return new[] { "_CardType", "_Tier", "_Rarity", "_IsInGame", "_Name", "_Active", "_Price", "_Description", "_MaxLevel" }; } }
		protected override object[] Values { get { return new object[] { _CardType, _Tier, _Rarity, _IsInGame, _Name, _Active, _Price, _Description, _MaxLevel }; } }
	}

	public class Cards : Google2uSheet<CardsRow>
	{
		public static class ColumnType
		{
			public static class _CardType
			{
				/// <summary>
				/// In this sheet the rows with _CardType 1 are nitrousSmall, afterburner,
				/// nitrousMedium and nitrousLarge, the same four names that make up
				/// BoosterCardStats.
				/// </summary>
				public const int Nitrous = 1;
			}
		}

		public Cards()
		{
			// Row order sets each row's index in Rows and rowNames. GetRow("armor") yields tier 2,
			// rarity 1, price 500 and max level 10.
			AddRows(10, c => new CardsRow(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7], c[8], c[9]),
				"pistolJ22", "0", "1", "0", "TRUE", "Pistol J22", "TRUE", "250", "Fires six quick shots that slow your rival down.", "10",
				"nitrousSmall", "1", "1", "0", "TRUE", "Small Nitrous", "TRUE", "250", "A short burst of nitrous for extra power.", "10",
				"burnout", "2", "1", "0", "TRUE", "Burnout", "FALSE", "250", "Warmed-up tires give you better acceleration.", "10",
				"fuelSaver", "2", "1", "0", "TRUE", "Fuel Saver", "FALSE", "250", "Every race uses less fuel.", "10",
				"afterburner", "1", "1", "1", "TRUE", "Afterburner", "TRUE", "500", "A brief but powerful nitrous kick.", "10",
				"headStart", "2", "1", "1", "TRUE", "Head Start", "FALSE", "500", "Leave the line a moment before your rival.", "10",
				"rewardMultiplier", "2", "1", "2", "TRUE", "Reward Multiplier", "FALSE", "1000", "Earn more cash from every race.", "8",
				"smgMAC12", "0", "2", "1", "TRUE", "SMG MAC12", "TRUE", "500", "A rapid stream of light shots.", "10",
				"nitrousMedium", "1", "2", "1", "TRUE", "Medium Nitrous", "TRUE", "500", "A solid dose of nitrous for the straight.", "10",
				"armor", "2", "2", "1", "TRUE", "Armor", "FALSE", "500", "A chance to deflect incoming shots.", "10",
				"handGrenade", "0", "2", "2", "TRUE", "Hand Grenade", "TRUE", "1000", "One heavy blast that stops your rival in its tracks.", "8",
				"shotgunBNLM4", "0", "3", "1", "TRUE", "Shotgun BNL M4", "TRUE", "500", "Three heavy shots at close range.", "10",
				"marksman", "2", "3", "2", "TRUE", "Marksman", "FALSE", "1000", "Your weapon cards hit harder.", "8",
				"nitrousLarge", "1", "4", "2", "TRUE", "Large Nitrous", "TRUE", "1000", "A long and strong nitrous boost.", "8",
				"bottleDoubler", "2", "4", "2", "TRUE", "Bottle Doubler", "FALSE", "1000", "Your nitrous cards give more boost.", "8");
		}
	}
}
