/*
 * Drives the host through its text commands against objects the test builds, and checks each
 * command's printed reply and its effect. It covers running a state-machine action and calling a
 * component method on a progress bar, and listing the scene. It also covers setting a PlayMaker
 * global, writing and reading a save value, advancing game time, and the replies for an error and
 * for quit.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostCommandsTests : HostTest
{
    [Fact]
    public void HostRunsTypedCommandsAgainstTheLiveObjects()
    {
        RectTransform bar = Ui("Bar", null);
        AdvancedProgressBar progress = bar.gameObject.AddComponent<AdvancedProgressBar>();
        progress.baseProgressRectTransform = Ui("Base", bar);
        progress.extraProgressRectTransform = Ui("Extra", bar);
        progress.upgradeValueText = Ui("Value", bar).gameObject.AddComponent<Text>();

        Assert.Equal("ran SetProgressBarValues (finished)", Command("action SetProgressBarValues gameObject=Bar newProgress=45 oldProgress=30 maxProgress=60"));
        // 15 is the new progress 45 less the old 30.
        Assert.Equal("15", progress.upgradeValueText.text);
        Assert.Equal("called AdvancedProgressBar.SetValues", Command("call Bar AdvancedProgressBar SetValues 10 20 40"));
        Assert.Equal("20", progress.upgradeValueText.text);
        Assert.Contains("Bar/Value \"20\"", Command("show"));

        Assert.Equal("global RaceType = paycheck", Command("global RaceType paycheck"));
        Assert.Equal("paycheck", PlayMakerGlobals.Instance.Variables.GetFsmString("RaceType").Value);
        Command("put playerCashMoney 2500");
        Assert.Equal(2500, FTUEHandler.Load<int>("playerCashMoney", 0));
        Assert.Equal("playerCashMoney = 2500", Command("save playerCashMoney"));

        float before = Time.time;
        Command("seconds 1");
        Assert.Equal(before + 1f, Time.time, 2);
        Assert.StartsWith("error: no active object", Command("call Nothing X Y"));
        // quit is the command for which Execute returns false.
        Assert.False(HostApp.Execute("quit", new System.IO.StringWriter()));
    }
}
