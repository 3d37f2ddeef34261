/*
 * Checks the tournament screen through the host: bracket seeding and drawing, the race globals
 * each stage sets, and what follows a win, a final win or a loss. Each test starts with the
 * tutorial state finished and the player named Racer, enters the TournamentHandler scene and lets
 * time pass. Raced writes a stage result and the next stage number to the save, and a second Enter
 * shows how the screen responds. Asserts read saves, PlayMaker globals, texts found by path and
 * boss rows looked up in the Opponents data by tier and position.
 */
using System.Linq;
using Google2u;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue K: the tournament screen. The race (issue G) is stood in for by saving the stage result as it does.
public class TournamentTests : HostTest
{
    public TournamentTests()
    {
        Command("put ftue_state 999");
        Command("global PlayerName Racer");
    }

    static string TextOf(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    static string Global(string name) { return PlayMakerGlobals.Instance.Variables.GetFsmString(name).Value; }

    static OpponentsRow Boss(int tier, int position)
    {
        Opponents o = GameObject.Find("Data").GetComponent<Opponents>();
        // First throws when no row has that tier and position.
        return o.rowNames.Select(o.GetRow).First(r => r._Tier == tier && r._Position == position);
    }

    /// <summary>
    /// -1 marks a missing key.
    /// </summary>
    static int Saved(string tag) { return FTUEHandler.Load<int>(tag, -1); }

    static void Enter(int seconds = 2)
    {
        Assert.Equal("scene TournamentHandler", Command("scene TournamentHandler"));
        Seconds(seconds);
    }

    // As the race saves a stage: its result, and the stage moved on.
    static void Raced(int tier, int stage, string result)
    {
        Command("put tournament" + tier + "Stage" + stage + "Result " + result);
        // Raced(1, 0, "Win") saves tournament1Stage0Result = Win and playerTournament1Stage = 1.
        Command("put playerTournament" + tier + "Stage " + (stage + 1));
    }

    [Fact]
    public void EnteringATierSeedsAndDrawsTheBracketAndShowsTheIntro()
    {
        Enter();
        Assert.True(FTUEHandler.Load<bool>("generatedTournamentTier1", false));
        Assert.Equal(0, Saved("playerTournament1Stage"));
        Assert.Equal("Racer", TextOf("QuaterFinal1/nameText"));
        Assert.Equal(Boss(1, 22)._Name, TextOf("QuaterFinal2/nameText"));
        Assert.Equal("tier1boss1", GameObject.Find("QuaterFinal2/avatar").GetComponent<Image>().sprite.name);
        Assert.Equal(Boss(1, Saved("generatedTournamentTier1QuaterFinal3"))._Name, TextOf("QuaterFinal3/nameText"));
        // "..." is shown for a semifinal seat not yet decided.
        Assert.Equal("...", TextOf("SemiFinal1/nameText"));
        Assert.Equal("15,000", TextOf("TournamentHandler/priceText"));
        Assert.Equal(Localization.GetString("tournamentTier1Race1PreContent"), TextOf("generalPopup/Container/contentText"));
    }

    [Fact]
    public void SeedingIsThePlayerAndBossesWithFourDistinctRandomOpponentsKeptForTheTier()
    {
        Enter();
        string g = "generatedTournamentTier1";
        int[] seeds = Enumerable.Range(1, 8).Select(i => Saved(g + "QuaterFinal" + i)).ToArray();
        // Seats 1, 2, 4 and 5 hold the player (0) and the bosses at positions 22, 23 and 24; seats
        // 3, 6, 7 and 8 hold four distinct opponents from 1 to 21.
        Assert.Equal(new[] { 0, 22, 23, 24 }, new[] { seeds[0], seeds[1], seeds[3], seeds[4] });
        int[] random = { seeds[2], seeds[5], seeds[6], seeds[7] };
        Assert.All(random, id => Assert.InRange(id, 1, 21));
        Assert.Equal(4, random.Distinct().Count());
        // The later rounds are saved up front: the semifinals go to the player, boss 23, boss 24
        // and seat 7, and the final to the player and boss 24.
        Assert.Equal(new[] { 0, 23, 24, seeds[6], 0, 24 }, new[] { "SemiFinal1", "SemiFinal2", "SemiFinal3", "SemiFinal4", "Final1", "Final2" }.Select(k => Saved(g + k)));
        Enter();
        // A second entry keeps the saved seeds instead of drawing again.
        Assert.Equal(seeds, Enumerable.Range(1, 8).Select(i => Saved(g + "QuaterFinal" + i)));
    }

    [Theory]
    [InlineData(0, 22, 0)]
    [InlineData(1, 23, 0)]
    [InlineData(2, 24, 15000)]
    public void EachStageSetsItsBossIntoTheRaceGlobalsAndStartsTheOpponentSpawn(int stage, int boss, int prize)
    {
        Enter();
        for (int s = 0; s < stage; s++)
            Raced(1, s, "Win");
        Enter();
        OpponentsRow row = Boss(1, boss);
        Assert.Equal(row._Name, Global("RaceOpponentDisplayName"));
        Assert.Equal(row._Vehicle, Global("RaceOpponentCar"));
        Assert.Equal(row._Skill, PlayMakerGlobals.Instance.Variables.GetFsmInt("RaceOpponentSkill").Value);
        Assert.Equal(prize, PlayMakerGlobals.Instance.Variables.GetFsmInt("RacePrize").Value);
        Assert.Contains(GameObject.Find("FSM").GetComponents<PlayMakerFSM>(), f => f.FsmName == "OpponentSpawn" && f.enabled);
    }

    [Fact]
    public void AfterAWinTheBracketMovesOnToTheNextBoss()
    {
        Enter();
        Raced(1, 0, "Win");
        Enter();
        // Find returns non-null only while the loser mark is active.
        Assert.True(GameObject.Find("QuaterFinal8/loserMark") != null);
        Command("call TournamentHandler TournamentHandler ShowNextMessage");
        Seconds(2.5f);
        Assert.Equal(Boss(1, 23)._Name, TextOf("SemiFinal2/nameText"));
        Assert.Equal(Color.white, GameObject.Find("SemiFinal2/avatar").GetComponent<Image>().color);
        Assert.Equal(Localization.GetString("tournamentTier1Race2PreContent"), TextOf("generalPopup/Container/contentText"));
        Assert.Null(GameObject.Find("TournamentHandler/blockerObject"));
    }

    [Fact]
    public void WinningTheFinalUnlocksTheNextTierAndPaysTheLevelUpGold()
    {
        Enter();
        Raced(1, 2, "Win");
        Enter();
        // Winning stage 2, the final, unlocks tier 2; the analytics line is checked in the
        // captured log.
        Assert.Equal(2, Saved("playerUnlockedTier"));
        Assert.True(FTUEHandler.Load<bool>("wonTournament1", false));
        Assert.Contains(log, l => l.StartsWith("Analytics TierUnlock {tier=2}"));
        Assert.Equal(100f, GameCenterManager.GetAchievementProgress("CompleteTier1"));
        Command("call TournamentHandler TournamentHandler ShowNextMessage");
        Seconds(2.5f);
        Assert.Equal(2, Saved("playerLevel"));
        int reward = GameObject.Find("Data").GetComponent<ExperienceSettings>().GetRow("level1")._GoldReward;
        Assert.Equal(reward.ToString(), TextOf("experienceLevelPopup/rewardValueText"));
        Command("call experienceLevelPopup PopupExperienceLevel Button1Press");
        // Gold had no save, so after Button1Press it equals the level 1 reward.
        Assert.Equal(reward, Saved("playerGoldMoney"));
    }

    [Theory]
    [InlineData(5, 5, 5)]
    [InlineData(2, 4, 4)]
    public void TierUnlockIsCappedAtFiveAndNeverLowered(int tier, int unlocked, int expected)
    {
        Command("put playerCurrentTier " + tier);
        Command("put playerUnlockedTier " + unlocked);
        Enter();
        Raced(tier, 2, "Win");
        Enter();
        Assert.Equal(expected, Saved("playerUnlockedTier"));
    }

    [Fact]
    public void AfterALossTheStageKeysGoAndTheGarageIsShown()
    {
        Enter();
        Raced(1, 0, "Loss");
        Enter();
        Command("call TournamentHandler TournamentHandler ShowNextMessage");
        // After ShowNextMessage the stage key reads -1, Saved's default, and the tier is no longer
        // marked generated.
        Assert.Equal(-1, Saved("playerTournament1Stage"));
        Assert.False(FTUEHandler.Load<bool>("generatedTournamentTier1", false));
        Assert.Contains("SHOWGARAGE", GameObject.Find("TournamentHandler").GetComponent<PlayMakerFSM>().receivedEvents);
    }

    [Fact]
    public void LeavingOpensTheExitConfirmPopup()
    {
        Enter();
        Assert.StartsWith("ran ShoTournamentExitPopup", Command("action ShoTournamentExitPopup eventObject=TournamentHandler"));
        Frames(2);
        Assert.Equal("Leave tournament?", TextOf("tournamentExitConfirmPopup/Container/titleText"));
    }
}
