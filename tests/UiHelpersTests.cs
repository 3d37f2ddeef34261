/*
 * Tests the small UI helpers on bare objects by advancing engine time. It covers UIAnimation
 * position and alpha tweens, which remove their component when done and switch off child layout
 * while running, and AdvancedProgressBar's base and preview bars. It also covers DelayedDisable
 * under a paused time scale and CanvasAutoDisable tying input to full alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiHelpersTests : HostTest
{
    [Fact]
    public void PositionTweenMovesOverFramesAndRemovesItself()
    {
        RectTransform panel = Ui("Panel", null);
        UIAnimation.AddPosition(panel, 1f, new Vector2(100f, 0f), EaseType.LinearEasing);
        Seconds(0.5f);
        // The tween is linear over 1 s, so halfway is about 50; the check accepts 30 to 70 around
        // it.
        Assert.InRange(panel.anchoredPosition.x, 30f, 70f);
        Seconds(0.6f);
        Assert.Equal(100f, panel.anchoredPosition.x, 3);
        Assert.Null(panel.GetComponent<UIAnimation>());
    }

    [Fact]
    public void DelayedAlphaFadeWaitsThenFades()
    {
        CanvasGroup group = Ui("Fader", null).gameObject.AddComponent<CanvasGroup>();
        // The start is an absolute time 0.5 s ahead and the fade lasts 0.5 s: at 0.4 s the alpha
        // is still 1, and by 1.3 s the fade to 0 has ended.
        UIAnimation.AddAlphaAnimation(group, Time.time + 0.5f, 0.5f, 0f);
        Seconds(0.4f);
        Assert.Equal(1f, group.alpha);
        Seconds(0.9f);
        Assert.Equal(0f, group.alpha);
        Assert.Null(group.GetComponent<UIAnimation>());
    }

    [Fact]
    public void TweenTurnsOffChildLayoutUntilItEnds()
    {
        RectTransform panel = Ui("Panel", null);
        ContentSizeFitter fitter = Ui("Child", panel).gameObject.AddComponent<ContentSizeFitter>();
        UIAnimation.AddPosition(panel, 1f, new Vector2(0f, 50f), EaseType.AppleEasing);
        Frames(2);
        Assert.False(fitter.enabled);
        Seconds(1.2f);
        Assert.True(fitter.enabled);
    }

    [Fact]
    public void ProgressBarShowsBaseAndUpgradePreview()
    {
        AdvancedProgressBar bar = Ui("Bar", null).gameObject.AddComponent<AdvancedProgressBar>();
        bar.baseProgressRectTransform = Ui("Base", bar.transform);
        bar.extraProgressRectTransform = Ui("Extra", bar.transform);
        bar.upgradeValueText = Ui("Value", bar.transform).gameObject.AddComponent<Text>();
        bar.SetValues(30f, 50f, 60f);
        // Base spans 30 of 60, so anchorMax is 0.5; the extra bar reaches the full width.
        Assert.Equal(0.5f, bar.baseProgressRectTransform.anchorMax.x, 3);
        Assert.Equal(1f, bar.extraProgressRectTransform.anchorMax.x, 3);
        Assert.Equal("30", bar.upgradeValueText.text);
        // An upgrade of 0 hides the extra bar.
        bar.SetValues(30f, 0f, 60f);
        Assert.False(bar.extraProgressRectTransform.gameObject.activeSelf);
    }

    [Fact]
    public void DelayedDisableHidesAfterRealTimeEvenWhenPaused()
    {
        GameObject banner = new GameObject("Banner");
        banner.AddComponent<DelayedDisable>().delay = 1f;
        // With time scale 0 the banner still hides between 0.8 and 1.2 s, so the delay counts
        // unscaled time.
        Time.timeScale = 0f;
        Seconds(0.8f);
        Assert.True(banner.activeSelf);
        Seconds(0.4f);
        Assert.False(banner.activeSelf);
        Assert.Null(banner.GetComponent<DelayedDisable>());
    }

    [Fact]
    public void CanvasAutoDisableBlocksInputOnlyWhenVisible()
    {
        GameObject panel = Ui("Panel", null).gameObject;
        CanvasGroup group = panel.AddComponent<CanvasGroup>();
        panel.AddComponent<CanvasAutoDisable>();
        group.alpha = 0.5f;
        Frames(2);
        Assert.False(group.interactable);
        Assert.False(group.blocksRaycasts);
        group.alpha = 1f;
        Frames(1);
        Assert.True(group.interactable && group.blocksRaycasts);
    }
}
