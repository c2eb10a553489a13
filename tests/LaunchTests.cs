using UnityEngine;
using Xunit;

/// <summary>What a launch restores, through GlobalVariables and NotificationsManager as the scene makes them.</summary>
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
    public void NoSavedProgressKeepsChapterOneUnlocked()
    {
        Game.Start();
        Player.Frame();

        Assert.Equal(1, GlobalVariables.lastUnlockedChapter);
        Assert.Equal(0, GlobalVariables.lastCompletedChapter);
        Assert.False(GlobalVariables.removeAdsBought);
    }

    [Fact]
    public void BoughtAdRemovalIsRestored()
    {
        Game.Start();
        PlayerPrefs.SetInt("RADSForever", 0);
        PlayerPrefs.Save();

        Game.Restart();

        Assert.True(GlobalVariables.removeAdsBought);
    }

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

        Player.Reset();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
        Player.Frame();

        Assert.False(AndroidJavaObject.scheduledNotifications.ContainsKey(NotificationsManager.chapterUnlockedNotifID));
    }
}
