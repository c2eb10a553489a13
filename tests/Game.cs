using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the player would and drives it: one engine runs per process, so each start
/// gives the statics the values a new process would have.
/// </summary>
public static class Game
{
    static Game()
    {
        Scenes.Register();
    }

    /// <summary>A new launch with no saved progress.</summary>
    public static void Start(string scene = "MainScene")
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "storygame-tests", Guid.NewGuid().ToString()));
        Restart(scene);
    }

    /// <summary>The app quits and starts again with what it saved.</summary>
    public static void Restart(string scene = "MainScene")
    {
        Player.Reset();
        GlobalVariables.lastUnlockedChapter = 1;
        GlobalVariables.lastCompletedChapter = 0;
        GlobalVariables.currentChapterSelected = -1;
        GlobalVariables.removeAdsBought = false;
        GlobalVariables.allowDualAd = false;
        GlobalVariables._TestMode = false;
        Debug.logger.logEnabled = true;
        GlobalVariables.witchAlignment = 0;
        GlobalVariables.numberOfChaptersDownloaded = 0;
        GlobalVariables.selectUnlockedAnswerImmediately = false;
        GlobalVariables.buildApkFromUnity = false;
        GlobalVariables.holdClickToAnswer = false;
        GlobalVariables.realBannerHeight = 0f;
        MainScene.animateChapterUnlock = false;
        StoryCharacter.deleteDressUpDueToResetProgress = false;
        Calendar.animating = false;
        NativeAdChapterController.ignoreTimeout = false;
        AndroidJavaObject.scheduledNotifications.Clear();
        Application.openedURLs.Clear();
        AdNetwork.Reset();
        SceneManager.LoadScene(scene);
        Player.Frame();
    }

    /// <summary>Plays a chapter from the main scene, with the given script from tests/Chapters.</summary>
    public static void PlayChapter(int chapter, string script = null)
    {
        Scenes.chapterScripts.Clear();
        if (script != null)
        {
            Scenes.chapterScripts["Chapter0" + chapter] = "Trial/" + script;
        }
        WaitForPlayer();
        Click("Chapter0" + chapter);
        Player.RunUntil(() => StoryManager.Instance != null);
        WaitForPlayer();
    }

    public static StoryManager Story { get { return StoryManager.Instance; } }

    public static void WaitForPlayer()
    {
        Scenes.WaitForPlayer();
    }

    /// <summary>Taps the button of that name, as the player would.</summary>
    public static void Click(string name)
    {
        if (!Scenes.Click(name))
        {
            throw new InvalidOperationException("No button " + name + " on screen\n" + string.Join("\n", Screen()));
        }
    }

    public static void Tap()
    {
        Click("ButtonTap");
        WaitForPlayer();
    }

    /// <summary>Taps through lines until the text is on screen.</summary>
    public static void TapUntil(string text, int taps = 30)
    {
        for (int i = 0; i < taps && !Shows(text); i++)
        {
            Tap();
        }
        if (!Shows(text))
        {
            throw new InvalidOperationException("Never shown: " + text + "\n" + string.Join("\n", Screen()));
        }
    }

    /// <summary>Chooses the shown answer with that text.</summary>
    public static void Choose(string answer)
    {
        string line = Screen().First(l => l.StartsWith("  ") && l.Contains(answer));
        int number = int.Parse(line.Trim().Split(')')[0]);
        Scenes.answersOnScreen[number - 1].GetComponent<Button>().onClick.Invoke();
        WaitForPlayer();
    }

    public static bool Shows(string text)
    {
        return Screen().Any(line => line.Contains(text));
    }

    public static List<string> Screen()
    {
        return Scenes.Screen();
    }

    public static IEnumerable<Transform> All()
    {
        return new[] { "Canvas", "GlobalVariables" }.Select(GameObject.Find).Where(g => g != null).SelectMany(g => Hierarchy(g.transform));
    }

    static IEnumerable<Transform> Hierarchy(Transform t)
    {
        yield return t;
        foreach (Transform child in t)
        {
            foreach (Transform d in Hierarchy(child)) yield return d;
        }
    }
}
