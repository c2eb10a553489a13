using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Waits before a chapter unlocks. The unlock time is kept in PlayerPrefs, so the timer survives a
/// restart. Kept across scene loads with the other persistent objects.
/// </summary>
public class TimerTickChapters : MonoBehaviour
{
    /// <summary>
    /// Chapter number to the seconds it waits after the chapter before it is completed.
    /// </summary>
    public Dictionary<int, int> totalTimesInSeconds = new Dictionary<int, int>();

    /// <summary>
    /// Where the time left is shown, if anywhere. MainScene points it at the waiting chapter.
    /// </summary>
    public Text timerText;

    private static TimerTickChapters instance;

    public static TimerTickChapters Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(TimerTickChapters)) as TimerTickChapters;
            }
            return instance;
        }
    }

    public void AddTime(int seconds, int chapter, Text timerText)
    {
        PlayerPrefs.SetInt("TimerChapter", chapter);
        PlayerPrefs.SetString("TimerUnlockTime", DateTime.UtcNow.AddSeconds(seconds).Ticks.ToString());
        PlayerPrefs.Save();
        NotificationsManager.SetNotification(seconds, NotificationsManager.chapterUnlockedNotif, NotificationsManager.chapterUnlockedNotifID);
        this.timerText = timerText;
    }

    void Update()
    {
        if (!PlayerPrefs.HasKey("TimerChapter"))
        {
            return;
        }

        TimeSpan timeLeft = new DateTime(long.Parse(PlayerPrefs.GetString("TimerUnlockTime"))) - DateTime.UtcNow;
        if (timeLeft.TotalSeconds > 0)
        {
            if (timerText != null)
            {
                timerText.text = string.Format("{0:00}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
            }
            return;
        }

        // The same unlock as StoryManager.EndChapter without a wait.
        GlobalVariables.lastUnlockedChapter = PlayerPrefs.GetInt("TimerChapter");
        PlayerPrefs.SetInt("LastUnlockedChapter", GlobalVariables.lastUnlockedChapter);
        MainScene.animateChapterUnlock = true;
        PlayerPrefs.SetInt("MustAnimateChapterUnlock", 1);
        PlayerPrefs.DeleteKey("TimerChapter");
        PlayerPrefs.DeleteKey("TimerUnlockTime");
        PlayerPrefs.Save();
        if (timerText != null)
        {
            timerText.text = string.Empty;
        }

        if (MainScene.Instance != null)
        {
            MainScene.Instance.TransitionDepartingAfterChapter();
        }
    }
}
