/*
 * Defines 32 purchase rows, each with integer total and free amounts and two trimmed reference
 * strings. They are cut from the constructor's cells in groups of five, with the row id first.
 * Single packs have their own references, while each bundle is spread over five rows, one per
 * currency or key type, that share the same name and store reference.
 */
using System;

namespace Google2u
{
	[Serializable]
	public class InAppPurchasesRow : Google2uRow
	{
		public int _AmountTotal;
		public int _AmountFree;
		public string _NameReference;
		public string _StoreReference;

		public InAppPurchasesRow(string __GOOGLEFU_ID, string __AmountTotal, string __AmountFree, string __NameReference, string __StoreReference)
		{
			_AmountTotal = Int("_AmountTotal", __AmountTotal);
			_AmountFree = Int("_AmountFree", __AmountFree);
			_NameReference = __NameReference.Trim();
			_StoreReference = __StoreReference.Trim();
		}

		protected override string[] Columns { get { return new[] { "_AmountTotal", "_AmountFree", "_NameReference", "_StoreReference" }; } }
		protected override object[] Values { get { return new object[] { _AmountTotal, _AmountFree, _NameReference, _StoreReference }; } }
	}

	public class InAppPurchases : Google2uSheet<InAppPurchasesRow>
	{
		public InAppPurchases()
		{
			// Lookups go by row id: GetRow("starterPackCash") gives a total of 50000 and 0 free.
			// Five rows share "StarterPack", so a search by store reference matches all five. The
			// free amount is a separate column and is not subtracted from the total here; for
			// example, cashIAD3 holds 60000 and 10000.
			AddRows(5, c => new InAppPurchasesRow(c[0], c[1], c[2], c[3], c[4]),
				"cashIAD1", "10000", "0", "iapCash1", "CashPack1",
				"cashIAD2", "27500", "2500", "iapCash2", "CashPack2",
				"cashIAD3", "60000", "10000", "iapCash3", "CashPack3",
				"cashIAD4", "130000", "30000", "iapCash4", "CashPack4",
				"cashIAD5", "350000", "100000", "iapCash5", "CashPack5",
				"cashIAD6", "750000", "250000", "iapCash6", "CashPack6",
				"goldIAD1", "50", "0", "iapGold1", "GoldPack1",
				"goldIAD2", "110", "10", "iapGold2", "GoldPack2",
				"goldIAD3", "240", "40", "iapGold3", "GoldPack3",
				"goldIAD4", "520", "120", "iapGold4", "GoldPack4",
				"goldIAD5", "1400", "400", "iapGold5", "GoldPack5",
				"goldIAD6", "3000", "1000", "iapGold6", "GoldPack6",
				"keysIAD1", "30", "0", "iapKeys1", "KeysPack1",
				"keysIAD2", "10", "0", "iapKeys2", "KeysPack2",
				"keysIAD3", "3", "0", "iapKeys3", "KeysPack3",
				"starterPackGold", "100", "0", "iapStarterPack", "StarterPack",
				"starterPackCash", "50000", "0", "iapStarterPack", "StarterPack",
				"starterPackBronzeKeys", "30", "0", "iapStarterPack", "StarterPack",
				"starterPackSilverKeys", "10", "0", "iapStarterPack", "StarterPack",
				"starterPackGoldKeys", "2", "0", "iapStarterPack", "StarterPack",
				"megaBundleGold", "500", "0", "iapMegaBundle", "MegaBundle",
				"megaBundleCash", "250000", "0", "iapMegaBundle", "MegaBundle",
				"megaBundleBronzeKeys", "90", "0", "iapMegaBundle", "MegaBundle",
				"megaBundleSilverKeys", "30", "0", "iapMegaBundle", "MegaBundle",
				"megaBundleGoldKeys", "10", "0", "iapMegaBundle", "MegaBundle",
				"kickoffBundleGold", "60", "0", "iapKickoffBundle", "KickoffBundle",
				"kickoffBundleCash", "25000", "0", "iapKickoffBundle", "KickoffBundle",
				"kickoffBundleBronzeKeys", "30", "0", "iapKickoffBundle", "KickoffBundle",
				"kickoffBundleSilverKeys", "5", "0", "iapKickoffBundle", "KickoffBundle",
				"kickoffBundleGoldKeys", "1", "0", "iapKickoffBundle", "KickoffBundle",
				"goldDigger", "750", "250", "iapGoldDigger", "GoldDigger",
				"moneyTalks", "500000", "150000", "iapMoneyTalks", "MoneyTalks");
		}
	}
}
