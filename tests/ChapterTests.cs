/*
 * Plays chapter 1 through the game's scenes by tapping and choosing, checking the lines shown and
 * the saved progress. The tests cover reaching the end and the unlock that follows, a branch
 * entered by an answer, resuming mid-branch, saved indexes that no longer fit, a locked chapter,
 * and the script language picked from LANG.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Playing the shipped chapters through the scene stand-ins, as the player would.</summary>
public class ChapterTests
{
    [Fact]
    public void ChapterPlaysToItsEndAndUnlocksTheNext()
    {
        Game.Start();
        // Clearing the wait times means no timer applies, so chapter 2 unlocks as soon as chapter
        // 1 ends.
        TimerTickChapters.Instance.totalTimesInSeconds.Clear();
        Game.PlayChapter(1);
        Assert.True(Game.Shows("[Park]"));
        Assert.True(Game.Shows("A sunny morning in the park."));

        Game.TapUntil("Hi Me! You made it.");
        Assert.True(Game.Shows("Anna"));
        Game.TapUntil("Let's just walk.");
        // Choosing the walk skips the coffee branch, so the coffee line never shows.
        Game.Choose("Let's just walk.");
        Assert.True(Game.Shows("And so the day went on."));
        Assert.False(Game.Shows("This coffee is great."));
        Game.Tap();
        Player.RunUntil(() => MainScene.Instance != null);
        // The extra 4 s let the lock's Unlock animation start. After it, the lock object is
        // inactive.
        Player.Run(4f);

        Assert.Equal(2, GlobalVariables.lastUnlockedChapter);
        Assert.Equal(1, GlobalVariables.lastCompletedChapter);
        Transform chapterTwoLock = MainScene.Instance.chaptersHolder.Find("Chapter02/Lock");
        Assert.Equal("Unlock", chapterTwoLock.GetComponent<Animator>().CurrentState());
        Assert.False(chapterTwoLock.gameObject.activeSelf);

        // The unlock plays once: a new start shows the chapter open without it.
        Game.Restart();
        Game.WaitForPlayer();
        chapterTwoLock = MainScene.Instance.chaptersHolder.Find("Chapter02/Lock");
        Assert.Equal(string.Empty, chapterTwoLock.GetComponent<Animator>().CurrentState());
        Assert.False(chapterTwoLock.gameObject.activeSelf);
    }

    [Fact]
    public void AnswerLeadsIntoItsBranchAndBackOut()
    {
        Game.Start();
        Game.PlayChapter(1);
        Game.TapUntil("Yes, coffee!");

        Game.Choose("Yes, coffee!");
        Assert.True(Game.Shows("I know a good place."));
        Game.TapUntil("Milk.");
        Game.Choose("Milk.");
        Assert.True(Game.Shows("Milk it is."));
        Game.Tap();

        // Back in the main story, where the condition set by the answer lets the next item play.
        Assert.True(Game.Shows("This coffee is great."));
    }

    [Fact]
    public void ResumeInsideABranchContinuesThere()
    {
        Game.Start();
        Game.PlayChapter(1);
        Game.TapUntil("Yes, coffee!");
        Game.Choose("Yes, coffee!");
        Assert.True(Game.Shows("I know a good place."));

        // The restart comes while the coffee branch is open. Replaying resumes at the branch's
        // first line, and the other answer, Sugar, also leads back to the main story.
        Game.Restart();
        Game.PlayChapter(1);

        Assert.True(Game.Shows("I know a good place."));
        Game.TapUntil("Sugar.");
        Game.Choose("Sugar.");
        Assert.True(Game.Shows("This coffee is great."));
    }

    [Fact]
    public void SavedProgressThatNoLongerFitsStartsTheChapterOver()
    {
        Game.Start();
        // An item index of 2 and a line index of 7 are written as saved progress. The test expects
        // the chapter to open at its first line, with line index 7 no longer stored.
        PlayerPrefs.SetInt("CurrentStoryItemIndex", 2);
        PlayerPrefs.SetInt("CurrentStoryLineIndex", 7);
        PlayerPrefs.Save();

        Game.PlayChapter(1);

        Assert.True(Game.Shows("A sunny morning in the park."));
        Assert.False(PlayerPrefs.HasKey("CurrentStoryLineIndex") && PlayerPrefs.GetInt("CurrentStoryLineIndex") == 7);
    }

    [Fact]
    public void LockedChapterCannotBeChosen()
    {
        Game.Start();
        Game.WaitForPlayer();

        // Clicking locked chapter 2 keeps the main scene, leaves currentChapterSelected at -1 and
        // plays the fail sound.
        Game.Click("Chapter02");
        Player.Run(1f);

        Assert.NotNull(MainScene.Instance);
        Assert.Equal(-1, GlobalVariables.currentChapterSelected);
        Assert.True(SoundManager.Instance.failSound.isPlaying);
    }

    [Theory]
    [InlineData("de_DE.UTF-8", "Hallo.")]
    [InlineData("fr_FR.UTF-8", "Hello.")]
    [InlineData("en_US.UTF-8", "Hello.")]
    public void ScriptFollowsTheDeviceLanguageAndFallsBackToEnglish(string lang, string line)
    {
        string saved = Environment.GetEnvironmentVariable("LANG");
        // German gives the German line. French gives the English one, the same as English.
        Environment.SetEnvironmentVariable("LANG", lang);
        try
        {
            Game.Start();
            Game.PlayChapter(1, "Lang");
            Assert.True(Game.Shows(line));
        }
        finally
        {
            // LANG is restored in finally so a failed assertion does not leak the language into
            // later tests.
            Environment.SetEnvironmentVariable("LANG", saved);
        }
    }
}
