/*
 * Finishes the Short chapter and checks what follows in the main scene. This covers the wait timer
 * with its notification and later unlock, replaying from the first line, finishing an earlier
 * chapter again, the bundle download two chapters ahead, and the global flags being reset. The
 * download is polled in real time alongside frames, and the timer test sleeps past its due time.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>What the end of a chapter hands on: timers, the notification, the download and the main scene's unlock.</summary>
public class EndOfChapterTests
{
    static void FinishShortChapter()
    {
        Game.PlayChapter(1, "Short");
        Game.TapUntil("The last line.");
        Game.Tap();
        Game.WaitForPlayer();
        Assert.NotNull(MainScene.Instance);
    }

    /// <summary>The download runs in real time beside the frames.</summary>
    static void RunWhileDownloading()
    {
        // Polls up to 100 times, 20 ms apart, for about 2 s of real time. It stops early once
        // DownloadedChapter3 is saved.
        for (int i = 0; i < 100 && !PlayerPrefs.HasKey("DownloadedChapter3"); i++)
        {
            Thread.Sleep(20);
            Player.Frame();
        }
    }

    static bool ChapterTwoLocked()
    {
        return MainScene.Instance.chaptersHolder.Find("Chapter02/Lock").gameObject.activeSelf;
    }

    [Fact]
    public void WaitTimerSchedulesTheNotificationAndUnlocksWhenDueAfterARestart()
    {
        Game.Start();
        // A 2 s wait on chapter 2 keeps it locked after chapter 1 ends. A notification with this
        // text is scheduled, and the timer text shows fewer than ten seconds.
        TimerTickChapters.Instance.totalTimesInSeconds[2] = 2;
        FinishShortChapter();

        Assert.Equal(1, GlobalVariables.lastUnlockedChapter);
        Assert.True(ChapterTwoLocked());
        Assert.Equal("New chapter has been unlocked!", AndroidJavaObject.scheduledNotifications[NotificationsManager.chapterUnlockedNotifID][1]);
        Assert.StartsWith("00:00:0", MainScene.Instance.chaptersHolder.Find("Chapter02/TimerText").GetComponent<UnityEngine.UI.Text>().text);

        Game.Restart();
        Game.WaitForPlayer();
        Assert.Equal(1, GlobalVariables.lastUnlockedChapter);
        // Sleeping 2.1 s passes the 2 s wait. The next frames unlock chapter 2, and the
        // unlock-animation key is removed.
        Thread.Sleep(2100);
        Game.WaitForPlayer();

        Assert.Equal(2, GlobalVariables.lastUnlockedChapter);
        Assert.False(ChapterTwoLocked());
        Assert.False(PlayerPrefs.HasKey("MustAnimateChapterUnlock"));
    }

    [Fact]
    public void ReplayingAChapterStartsItFromTheBeginning()
    {
        Game.Start();
        FinishShortChapter();
        Game.PlayChapter(1, "Short");
        Assert.True(Game.Shows("The first line."));
        Assert.False(Game.Shows("The last line."));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(20)]
    public void FinishingAnEarlierChapterAgainUnlocksNothing(int waitForChapterThree)
    {
        Game.Start();
        // LastUnlockedChapter is already 2, so finishing chapter 1 changes nothing. With either
        // wait for chapter 3, no timer or unlock animation is stored.
        PlayerPrefs.SetInt("LastUnlockedChapter", 2);
        PlayerPrefs.Save();
        Game.Restart();
        TimerTickChapters.Instance.totalTimesInSeconds[3] = waitForChapterThree;
        FinishShortChapter();

        Assert.Equal(2, GlobalVariables.lastUnlockedChapter);
        Assert.Equal(2, PlayerPrefs.GetInt("LastUnlockedChapter"));
        Assert.False(PlayerPrefs.HasKey("TimerChapter"));
        Assert.False(PlayerPrefs.HasKey("MustAnimateChapterUnlock"));
    }

    [Fact]
    public void TheBundleTwoChaptersAheadIsDownloaded()
    {
        Game.Start();
        FinishShortChapter();

        // Finishing chapter 1 downloads the chapter03 bundle into persistentDataPath and counts
        // one downloaded chapter.
        RunWhileDownloading();
        Assert.True(PlayerPrefs.HasKey("DownloadedChapter3"));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "chapter03")));
        Assert.Equal(1, GlobalVariables.numberOfChaptersDownloaded);
    }

    [Fact]
    public void AFailedDownloadLeavesTheChapterUndownloaded()
    {
        Game.Start();
        // The bundle URL is pointed at a file URI that does not exist, so no download is recorded
        // and the count stays 0.
        AssetBundleManager.Instance.ChapterData["chapter03"] = new Uri(Path.Combine(Path.GetTempPath(), "no-such-bundle")).AbsoluteUri;
        FinishShortChapter();

        RunWhileDownloading();
        Assert.False(PlayerPrefs.HasKey("DownloadedChapter3"));
        Assert.Equal(0, GlobalVariables.numberOfChaptersDownloaded);
    }

    [Fact]
    public void LeavingAChapterPutsBackTheAppsOwnSettings()
    {
        Game.Start();
        Game.PlayChapter(1, "Short");
        // What a chapter with other settings gives them in StoryManager.RefreshGlobalVariables.
        GlobalVariables.pingPongCharacterPositions = false;
        GlobalVariables.naratorHasNoCharacter = false;
        GlobalVariables.characterTypeIsAnima2D = true;
        GlobalVariables.thumbsForClothesAndHair = true;
        Game.TapUntil("The last line.");
        Game.Tap();

        // After the last line, each flag is back to the value it had before the chapter changed
        // it.
        Assert.True(GlobalVariables.pingPongCharacterPositions);
        Assert.True(GlobalVariables.naratorHasNoCharacter);
        Assert.False(GlobalVariables.characterTypeIsAnima2D);
        Assert.False(GlobalVariables.thumbsForClothesAndHair);
    }
}
