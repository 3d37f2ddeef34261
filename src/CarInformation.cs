/*
 * Holds a car's power, gearbox and grip after upgrades, the level of each of five upgrade kinds,
 * and its vehicle row. Both constructors start from the vehicle row's base stats and add each
 * upgrade row's stats multiplied by its level; the first takes the levels as arguments, the second
 * loads them from an ES2 save file. totalScore is the sum of the three final stats.
 */
using UnityEngine;

public class CarInformation {
	public int power;
	public int gearbox;
	public int grip;
	public int totalScore;
	public int GearboxUpgrade;
	public int EngineUpgrade;
	public int TireUpgrade;
	public int TurboUpgrade;
	public int ExhaustUpgrade;
	public Google2u.VehiclesRow vehicleRow;
	
	/// <summary>
	/// The Data object must carry the Vehicles and CarUpgrades tables, and CarUpgrades needs rows
	/// under all five names used below.
	/// </summary>
	public CarInformation(string carName, int gearboxUpgrade, int engineUpgrade, int tireUpgrade, int turboUpgrade, int exhaustUpgrade)
	{
		Google2u.CarUpgrades databaseUpgrade = GameObject.Find ("Data").GetComponent<Google2u.CarUpgrades> ();
		Google2u.VehiclesRow row = GameObject.Find ("Data").GetComponent<Google2u.Vehicles> ().GetRow (carName);
		
		power = row._Power;
		gearbox = row._Gearbox;
		grip = row._Grip;
		
		GearboxUpgrade = gearboxUpgrade;
		EngineUpgrade = engineUpgrade;
		TireUpgrade = tireUpgrade;
		TurboUpgrade = turboUpgrade;
		ExhaustUpgrade = exhaustUpgrade;
		
		Google2u.CarUpgradesRow upgradeRow = null;
		
		upgradeRow = databaseUpgrade.GetRow ("Transmission");
		power += upgradeRow._Power*gearboxUpgrade;
		gearbox += upgradeRow._Gearbox*gearboxUpgrade;
		grip += upgradeRow._Grip*gearboxUpgrade;
		
		// Each category adds its per-level stats times the level, e.g. base power 100, Engine
		// _Power 5 and level 3 give 115.
		upgradeRow = databaseUpgrade.GetRow ("Engine");
		power += upgradeRow._Power*engineUpgrade;
		gearbox += upgradeRow._Gearbox*engineUpgrade;
		grip += upgradeRow._Grip*engineUpgrade;
		
		upgradeRow = databaseUpgrade.GetRow ("Tires");
		power += upgradeRow._Power*tireUpgrade;
		gearbox += upgradeRow._Gearbox*tireUpgrade;
		grip += upgradeRow._Grip*tireUpgrade;
		
		upgradeRow = databaseUpgrade.GetRow ("Turbo");
		power += upgradeRow._Power*turboUpgrade;
		gearbox += upgradeRow._Gearbox*turboUpgrade;
		grip += upgradeRow._Grip*turboUpgrade;
		
		upgradeRow = databaseUpgrade.GetRow ("Exhaust");
		power += upgradeRow._Power*exhaustUpgrade;
		gearbox += upgradeRow._Gearbox*exhaustUpgrade;
		grip += upgradeRow._Grip*exhaustUpgrade;
		
		totalScore = power+gearbox+grip;
		
		vehicleRow = row;
	}

	public CarInformation(string fileName, string encryptionPassword, GameObject databaseObj, string carName,string extraUpgradeName="")
	{
		ES2Settings settings = new ES2Settings(fileName);
		// An empty password leaves the settings unencrypted.
		if (encryptionPassword.Length>0) {
			settings.encrypt = true;
			settings.encryptionPassword = encryptionPassword;
		}

		Google2u.CarUpgrades databaseUpgrade = databaseObj.GetComponent<Google2u.CarUpgrades> ();
		Google2u.VehiclesRow row = databaseObj.GetComponent<Google2u.Vehicles> ().GetRow (carName);

		power = row._Power;
		gearbox = row._Gearbox;
		grip = row._Grip;

		GearboxUpgrade = 0;
		EngineUpgrade = 0;
		TireUpgrade = 0;
		TurboUpgrade = 0;
		ExhaustUpgrade = 0;

		foreach (string upgradeName in databaseUpgrade.rowNames) {
			Google2u.CarUpgradesRow upgradeRow = databaseUpgrade.GetRow (upgradeName);

			// The key joins the file name, ?tag=, car name, upgrade name and TierOwned; a missing
			// key leaves that level at 0 and adds nothing.
			string tag = fileName + "?tag=" + carName +upgradeName+"TierOwned";
			
			if (ES2.Exists (tag, settings)) {
				int upgradeCount = ES2.Load<int> (tag,settings);

				// Row names other than these five still add their stats but set no level field.
				switch (upgradeName) {
				case "Transmission": GearboxUpgrade = upgradeCount; break;
				case "Engine":EngineUpgrade = upgradeCount; break;
				case "Tires":TireUpgrade = upgradeCount; break;
				case "Turbo":TurboUpgrade = upgradeCount; break;
				case "Exhaust":ExhaustUpgrade = upgradeCount; break;
				}

				
				power += upgradeRow._Power*upgradeCount;
				gearbox += upgradeRow._Gearbox*upgradeCount;
				grip += upgradeRow._Grip*upgradeCount;
			}
		}

		// Adds one more level of the named upgrade on top of the saved ones when the saved level
		// is below 5 or none is saved; the level fields stay unchanged.
		if (extraUpgradeName.Length > 0) {
			Google2u.CarUpgradesRow extraUpgradeRow = databaseUpgrade.GetRow (extraUpgradeName);
			string extraTag = fileName + "?tag=" + carName + extraUpgradeName + "TierOwned";

			if (ES2.Exists (extraTag,settings)) {
				int upgradeCount = ES2.Load<int> (extraTag,settings);

				if (upgradeCount < 5) {
					power += extraUpgradeRow._Power;
					gearbox += extraUpgradeRow._Gearbox;
					grip += extraUpgradeRow._Grip;
				}
			} else {
				power += extraUpgradeRow._Power;
				gearbox += extraUpgradeRow._Gearbox;
				grip += extraUpgradeRow._Grip;
			}
		}

		totalScore = power+gearbox+grip;
		vehicleRow = row;
	}
}
