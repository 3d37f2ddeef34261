/*
 * Builds the opponent table in code: three hand-written rows, then one generated row for each
 * remaining rowIds name, all appended to Rows in enum order. Each generated row derives a tier and
 * a position from its index and picks its car, paints, rim, cards, reward and level from the
 * static tables by modulo, which keeps every table index in range. Lookups by enum value or by
 * name both rely on Rows and rowNames sharing that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Google2u
{
	public class Opponents : MonoBehaviour
	{
		/// <summary>
		/// After the first three names, each line holds 24 names, one tier of positions 1 to 24;
		/// NameAt and the constructor loop depend on that grouping.
		/// </summary>
		public enum rowIds {
			EVA, MIKHAIL, TOBIAS,
			ACE, BLAZE, CHASE, DASH, EDDIE, FINN, GUS, HANK, IVY, JADE, KIRA, LEO, MAX, NINA, OTTO, PIPER, QUINN, RIKO, SKYE, TITO, UMA, VINCE, WADE, ZOE,
			ARLO, BRUNO, CLEO, DREW, ELLA, FELIX, GINA, HUGO, IRIS, JONAS, KAI, LOLA, MILO, NOAH, OLIVE, PAVEL, RUBY, SAMIR, TESS, VIKTOR, WREN, XENA, YURI, ZANE,
			AXEL, BECCA, COLT, DARIA, EMIL, FAYE, GRIFF, HOLLY, IGOR, JUNO, KNOX, LENA, MARCO, NOVA, OSCAR, PRIYA, RAFE, SASHA, TANK, VERA, WOLF, XAVIER, YARA, ZED,
			ANTON, BIANCA, CRUZ, DIESEL, ELENA, FLINT, GRETA, HAWK, INGRID, JAX, KATYA, LUCA, MAYA, NIKO, ODETTE, PIERCE, ROXY, STEEL, TARA, VOLKOV, WILLOW, XANDER, YVETTE, ZORAN,
			ALEKSEI, BEA, CASSIUS, DMITRI, ESME, FANG, GIDEON, HELGA, ISSA, JETT, KOVA, LUDMILA, MAGNUS, NADIA, ORION, PETRA, RAVEN, SERGEI, THEA, VALENTIN, WARREN, XIMENA, YASMIN, ZAR
		};

		/// <summary>
		/// Field initializers run before the constructor body, so the loop can already read this
		/// list's Count.
		/// </summary>
		public List<string> rowNames = new List<string>(Enum.GetNames(typeof(rowIds)));
		public List<OpponentsRow> Rows = new List<OpponentsRow>();

		static readonly string[][] cars = {
			new[] { "vehicleAudiS3", "vehicleVWGolfGTI", "vehicleMiniCooperS", "vehicleFordFocusRS" },
			new[] { "vehicleAudiTT", "vehicleNissan370Z", "vehicleBMWM3", "vehicleChevroletCamaroSS" },
			new[] { "vehicleFordShelbyGT500", "vehicleDodgeChallengerSRT", "vehicleMercedesAMGGT" },
			new[] { "vehicleNissanGTR", "vehicleLamborghiniHuracan", "vehicleMcLaren650S" },
			new[] { "vehicleBugattiVeyron", "vehicleKoenigseggAgera" } };
		static readonly string[] paints = { "black", "white", "grey", "red", "darkRed", "orange", "yellow", "green", "blue", "purple" };
		static readonly string[] rims = { "wheelAudiS3", "wheelAudiTT", "wheelNissanGTR", "wheelLamborghiniHuracan" };
		static readonly string[] actives = { "pistolJ22", "nitrousSmall", "afterburner", "smgMAC12", "nitrousMedium", "handGrenade", "shotgunBNLM4", "nitrousLarge" };
		static readonly string[] passives = { "burnout", "fuelSaver", "headStart", "rewardMultiplier", "armor", "marksman", "bottleDoubler" };
		/// <summary>
		/// For tier t only the first activeCount[t - 1] actives and passiveCount[t - 1] passives
		/// can be picked; for example, tier 1 draws from pistolJ22, nitrousSmall and afterburner
		/// only.
		/// </summary>
		static readonly int[] activeCount = { 3, 6, 7, 8, 8 }, passiveCount = { 4, 5, 6, 7, 7 };
		static readonly int[] rewardBase = { 600, 1200, 2400, 4000, 6500 }, rewardStep = { 50, 100, 200, 350, 550 };

		internal static string NameAt(int tier, int position)
		{
			// Example: tier 2, position 1 gives 2 + 24 + 1 = 27, the name ARLO, returned as Arlo.
			string id = ((rowIds)(2 + (tier - 1) * 24 + position)).ToString();
			return id.Substring(0, 1) + id.Substring(1).ToLower();
		}

		public Opponents()
		{
			Rows.Add(new OpponentsRow("EVA", "0", "Eva", "eva", "90", "0", "5", "5", "5", "5", "5", "vehicleNissanGTR", "grey", "red", "wheelNissanGTR", "3", "0", "pistolJ22", "1", "nitrousSmall", "1", "fuelSaver", "1"));
			Rows.Add(new OpponentsRow("MIKHAIL", "0", "Mikhail", "mikhail", "80", "0", "5", "5", "5", "5", "5", "vehicleFordShelbyGT500", "darkRed", "green", "wheelLamborghiniHuracan", "3", "0", "none", "0", "none", "0", "none", "0"));
			Rows.Add(new OpponentsRow("TOBIAS", "0", "Tobias", "tobias", "20", "0", "0", "0", "0", "0", "0", "vehicleAudiS3", "black", "black", "wheelAudiS3", "2", "1500", "pistolJ22", "1", "nitrousSmall", "1", "fuelSaver", "1"));
			for (int i = 3; i < rowNames.Count; i++)
			{
				// Example: i = 3 gives t = 1, p = 1, u = 0; i = 26 gives t = 1, p = 24, u = 5; i =
				// 27 starts tier 2 at p = 1.
				int t = (i - 3) / 24 + 1, p = (i - 3) % 24 + 1, u = Math.Min(5, (p - 1) / 4);
				string level = Math.Min(8, t + p / 12).ToString();
				// Positions 22 to 24 get boss avatars 1 to 3. For t = 1, p = 1 the capped value is
				// 8 + 0 + 2 = 10 and the reward is 600 + 50 = 650. The first active card appears
				// from position 8, the second from 15 and the passive from 22.
				Rows.Add(new OpponentsRow(rowNames[i], p.ToString(), NameAt(t, p), p > 21 ? "tier" + t + "boss" + (p - 21) : "avatar" + p,
					Math.Min(100, 8 + (t - 1) * 12 + p * 2).ToString(), t.ToString(), u.ToString(), u.ToString(), u.ToString(), Math.Max(0, u - 1).ToString(), (u / 2).ToString(),
					cars[t - 1][p % cars[t - 1].Length], paints[(p * 3 + t) % paints.Length], paints[(p + t * 2) % paints.Length], rims[(p + t) % rims.Length], (1 + p % 3).ToString(),
					(rewardBase[t - 1] + rewardStep[t - 1] * p).ToString(),
					p >= 8 ? actives[p % activeCount[t - 1]] : "none", level, p >= 15 ? actives[(p + 1) % activeCount[t - 1]] : "none", level,
					p >= 22 ? passives[p % passiveCount[t - 1]] : "none", level));
			}
		}

		public OpponentsRow GetRow(rowIds in_RowID)
		{
			// This works only because Rows was filled in rowIds order.
			return Rows[(int)in_RowID];
		}

		public OpponentsRow GetRow(string in_RowString)
		{
			// The match is exact and case-sensitive against enum names such as EVA; an unknown
			// name returns null instead of throwing.
			int i = rowNames.IndexOf(in_RowString);
			return i < 0 ? null : Rows[i];
		}
	}
}
