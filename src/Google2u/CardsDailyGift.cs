/*
 * Lists 17 daily gift rows, each with a display name, a class string, an info string, an integer
 * rarity and a once-per-day flag. AddRows groups the constructor's cells by six, so each row's id
 * goes to rowNames and the other five cells go to the row.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class CardsDailyGiftRow : Google2uRow
	{
		public string _Name;
		public string _Class;
		public string _Info;
		public int _Rarity;
		public bool _OncePerDay;

		public CardsDailyGiftRow(string __GOOGLEFU_ID, string __Name, string __Class, string __Info, string __Rarity, string __OncePerDay)
		{
			_Name = __Name.Trim();
			_Class = __Class.Trim();
			_Info = __Info.Trim();
			_Rarity = Int("_Rarity", __Rarity);
			_OncePerDay = Bool("_OncePerDay", __OncePerDay);
		}

		protected override string[] Columns { get { return new[] { "_Name", "_Class", "_Info", "_Rarity", "_OncePerDay" }; } }
		protected override object[] Values { get { return new object[] { _Name, _Class, _Info, _Rarity, _OncePerDay }; } }
	}

	public class CardsDailyGift : Google2uSheet<CardsDailyGiftRow>
	{
		public CardsDailyGift()
		{
			// Most rows leave Info empty, and it stays the empty string after Trim; only the three
			// rows of class "car" fill it. Names such as "5,000 Cash" are stored as text and are
			// not parsed. The rarity values used here are 0, 1 and 2.
			AddRows(6, c => new CardsDailyGiftRow(c[0], c[1], c[2], c[3], c[4], c[5]),
				"keysBronze2", "30 Bronze Keys", "keysBronze", "", "0", "FALSE",
				"cash1", "5,000 Cash", "cash", "", "0", "FALSE",
				"gold1", "10 Gold", "gold", "", "0", "FALSE",
				"fuel", "Unlimited Fuel", "fuel", "", "0", "TRUE",
				"keysBronze1", "45 Bronze Keys", "keysBronze", "", "1", "FALSE",
				"keysSilver2", "5 Silver Keys", "keysSilver", "", "1", "FALSE",
				"cash2", "7,500 Cash", "cash", "", "1", "FALSE",
				"gold2", "15 Gold", "gold", "", "1", "FALSE",
				"raceReward", "Double Rewards", "raceReward", "", "1", "TRUE",
				"keysSilver1", "10 Silver Keys", "keysSilver", "", "2", "FALSE",
				"keysGold1", "2 Gold Keys", "keysGold", "", "2", "FALSE",
				"keysGold2", "1 Gold Key", "keysGold", "", "2", "FALSE",
				"cashGold", "Cash & Gold", "cashGold", "", "2", "FALSE",
				"superNitrous", "Super Nitrous", "superNitrous", "", "2", "TRUE",
				"carMiniCooperS", "Mini Cooper S", "car", "vehicleMiniCooperS", "2", "FALSE",
				"carNissan370Z", "Nissan 370Z", "car", "vehicleNissan370Z", "2", "FALSE",
				"carMercedesAMGGT", "Mercedes AMG GT", "car", "vehicleMercedesAMGGT", "2", "FALSE");
		}
	}
}
