/*
 * Debug actions that edit saved progress directly: money, unlocked tier, race cooldowns, season
 * cars and season RP. Each is followed by PlayMaker broadcasts, a scene load or an RP update so
 * the game picks up the change. ES2 tag reads, writes and deletes pass the encrypted settings
 * built in Awake; the FTUEHandler calls use that class's own saving.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ES2Types;

public class Cheats : MonoBehaviour
{

    private ES2Settings setting;

    private void Awake()
    {
        // Built in Awake, so the action methods need Awake to have run first.
        setting = new ES2Settings();
        setting.encrypt = true;
        setting.encryptionPassword = "ENCRYPTION_PASSWORD";
    }

    public void GiveMoney()
    {
        // A missing balance starts at 0 before 10000 cash and 500 gold are added.
        int money = ES2.Exists("defaultFile.txt?tag=playerCashMoney", setting) ? ES2.Load<int>("defaultFile.txt?tag=playerCashMoney", setting) : 0;
        money += 10000;
        ES2.Save<int>(money, "defaultFile.txt?tag=playerCashMoney", setting);

        money = ES2.Exists("defaultFile.txt?tag=playerGoldMoney", setting) ? ES2.Load<int>("defaultFile.txt?tag=playerGoldMoney", setting) : 0;
        money += 500;
        ES2.Save<int>(money, "defaultFile.txt?tag=playerGoldMoney", setting);

        PlayMakerFSM.BroadcastEvent("RELOADTOPUI");
        PlayMakerFSM.BroadcastEvent("SHOWCASHFLARE");
        PlayMakerFSM.BroadcastEvent("SHOWGOLDFLARE");
    }

    public void ResetProgress()
    {
        // Wipes the whole save folder, then writes zero balances and the dev-version tag so those
        // keys exist afterwards.
        ES2.DeleteDefaultFolder();
        ES2.Save<int>(0, "defaultFile.txt?tag=playerCashMoney", setting);
        ES2.Save<int>(0, "defaultFile.txt?tag=playerGoldMoney", setting);
        ES2.Save<int>(4, "defaultFile.txt?tag=currentDevVersion", setting);
        PlayMakerFSM.BroadcastEvent("RELOADTOPUI");
    }

    public void UnlockTier(int tier)
    {
        ES2.Save<int>(tier, "defaultFile.txt?tag=playerUnlockedTier", setting);
    }

    public void ResetDailyRace()
    {
        ES2.Delete("defaultFile.txt?tag=dailyRaceCooldown", setting);
    }

    public void ResetGamblingRace()
    {
        // Covers tiers 1 to 4, deleting only cooldowns that exist.
        for(int i = 1; i < 5; ++i)
        {
            if (ES2.Exists("defaultFile.txt?tag=gamblingTier" + i + "RaceCooldown", setting))
            {
                ES2.Delete("defaultFile.txt?tag=gamblingTier" + i + "RaceCooldown", setting);
            }
        }
    }

    public void MarkFTUEFinished()
    {
        // Deletes all saved data and loads the AudioPreperation scene.
        ES2.DeleteDefaultFolder();
        SceneManager.LoadScene("AudioPreperation");
    }

    public void UnlockSeasonCar(int num)
    {
        string carName = string.Empty;
        // num 0, 1, 3 or 4 picks the car; the chosen name prefixes every key written below.
        switch(num)
        {
            case 0:
                {
                    carName = "vehiclePorschePanamera";
                    break;
                }
            case 1:
                {
                    carName = "vehicleFerrari458";
                    break;
                }
            case 3:
                {
                    carName = "vehicleHennesseyVenomGT";
                    break;
                }
            case 4:
                {
                    carName = "vehicleLamborghiniMurcielago";
                    break;
                }
        }

        // Marks the car as owned and sets black paint and calipers, owned and selected. It also
        // gives the car one owned set of rims and a height modifier of 2, then selects the car and
        // opens the garage.
        FTUEHandler.Save<bool>(carName + "Owned", true);
        FTUEHandler.Save<string>("player" + carName + "CurrentColor", "black");
        FTUEHandler.Save<string>("player" + carName + "CurrentCaliperColor", "black");

        // Buy all colors & rims
        FTUEHandler.Save<bool>(carName + "blackOwned", true);
        FTUEHandler.Save<bool>(carName + "blackCaliperOwned", true);

        FTUEHandler.Save<string>("player" + carName + "SelectedRims", "wheelAudiTT");
        FTUEHandler.Save<bool>(carName + "wheelAudiTTOwned", true);

        FTUEHandler.Save<int>(carName + "HeightModifier", 2);

        FTUEHandler.Save<string>("playerSelectedCarName", carName);

        SceneManager.LoadScene("Garage");
    }

    public void GainRP()
    {
        // RP is keyed by the current season number; it goes up by 10 here (down by 10 in LoseRP)
        // and is then sent.
        FTUEHandler.Save<int>("playerSeason" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "RP", FTUEHandler.Load<int>("playerSeason" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "RP", 0) + 10);
        GameSparksManager.SendRPUpdate(true);
    }

    public void LoseRP()
    {
        FTUEHandler.Save<int>("playerSeason" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "RP", FTUEHandler.Load<int>("playerSeason" + FirebaseHandler.ThisSeasonInfo.seasonNumber + "RP", 0) - 10);
        GameSparksManager.SendRPUpdate(true);
    }
}
