/*
 * Each test starts from a fresh launch with Game.Start, saves values or schedules a notification,
 * then relaunches and checks what GlobalVariables or the notification table hold. Game.Start picks
 * a new data folder and Game.Restart keeps it, so values saved between the two are what the
 * relaunch reads. Host messages go to the GlobalVariables object found by name in the loaded
 * scene.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>What a launch restores and what the host's messages do, through GlobalVariables and NotificationsManager as the scene makes them.</summary>
public class LaunchTests
{
    [Fact]
    public void SavedProgressIsRestored()
    {
        Game.Start();
        PlayerPrefs.SetInt("LastUnlockedChapter", 2);
        PlayerPrefs.SetInt("LastCompletedChapter", 1);
        PlayerPrefs.Save();

        Game.Restart();
        Player.Frame();

        Assert.Equal(2, GlobalVariables.lastUnlockedChapter);
        Assert.Equal(1, GlobalVariables.lastCompletedChapter);
    }

    [Fact]
    public void BoughtAdRemovalIsRestored()
    {
        Game.Start();
        // The stored value is 0, yet removeAdsBought is expected true, so the launch goes by the
        // key being present.
        PlayerPrefs.SetInt("RADSForever", 0);
        PlayerPrefs.Save();

        Game.Restart();

        Assert.True(GlobalVariables.removeAdsBought);
    }

    /// <summary>
    /// Third row: chapter 5 saves GoodWitch and chapter 8 saves BadWitch2, so the later chapter 8
    /// gives -1; the last row's "Other" gives 0.
    /// </summary>
    [Theory]
    [InlineData("GoodWitch", null, null, 1)]
    [InlineData("BadWitch", null, null, -1)]
    [InlineData("GoodWitch", "BadWitch2", null, -1)]
    [InlineData("BadWitch#GoodWitch", null, null, 1)]
    [InlineData("GoodWitch", "BadWitch2", "BecomeGoodWitch", 1)]
    [InlineData("Other", null, null, 0)]
    public void WitchAlignmentFollowsTheLatestChapterWithAnAlignment(string chapter5, string chapter8, string chapter9, int alignment)
    {
        Game.Start();
        foreach (var saved in new[] { (5, chapter5), (8, chapter8), (9, chapter9) })
        {
            // A null entry saves no key, so that chapter has no conditions at all.
            if (saved.Item2 != null) PlayerPrefs.SetString("Conditions_Chapter" + saved.Item1, saved.Item2);
        }
        PlayerPrefs.Save();

        Game.Restart();
        Player.Frame();

        Assert.Equal(alignment, GlobalVariables.witchAlignment);
    }

    [Fact]
    public void LaunchCancelsThePendingChapterUnlockedNotification()
    {
        Game.Start();
        NotificationsManager.SetNotification(60, NotificationsManager.chapterUnlockedNotif, NotificationsManager.chapterUnlockedNotifID);
        Assert.True(AndroidJavaObject.scheduledNotifications.ContainsKey(NotificationsManager.chapterUnlockedNotifID));

        // Reloads the scene without Game.Restart, which would clear the table itself, so only the
        // launch can remove the entry.
        Player.Reset();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
        Player.Frame();

        Assert.False(AndroidJavaObject.scheduledNotifications.ContainsKey(NotificationsManager.chapterUnlockedNotifID));
    }

    [Theory]
    [InlineData(1, "The shortened chapter.")]
    [InlineData(2, "Back at the cafe, Me.")]
    public void TestModePlaysTheShortenedScriptWhereThereIsOne(int chapter, string line)
    {
        Game.Start();
        PlayerPrefs.SetInt("LastUnlockedChapter", 2);
        PlayerPrefs.Save();
        Game.Restart();
        // Sent after the relaunch because Restart sets _TestMode back to false.
        GameObject.Find("GlobalVariables").SendMessage("EnableTestMode");

        Game.PlayChapter(chapter);

        Assert.True(Game.Shows(line));
    }

    [Fact]
    public void DisableLogSilencesThePlayerLog()
    {
        Game.Start();
        TextWriter playerLog = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            GameObject.Find("GlobalVariables").SendMessage("EnableTestMode");
            Assert.Contains("SETOVAN TEST MODE", log.ToString());

            // Cleared so only output after DisableLog is checked.
            log.GetStringBuilder().Clear();
            GameObject.Find("GlobalVariables").SendMessage("DisableLog");
            GameObject.Find("GlobalVariables").SendMessage("EnableTestMode");
            Player.Run(1f);
            Assert.Equal(string.Empty, log.ToString());
        }
        finally
        {
            // Restores the real error stream even when an assertion fails.
            Console.SetError(playerLog);
        }
    }
}
