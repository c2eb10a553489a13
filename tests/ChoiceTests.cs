/*
 * Plays the Choices trial chapter to check how answers are laid out and picked. This covers the
 * image-only holders for two and four answers, a timed question and its countdown, answers locked
 * by a condition or a rewarded video, dress-up thumbnails and the home dialog. The helpers find
 * active objects through Game.All, and ClickAnswer invokes a button's onClick directly, so several
 * clicks can land before a frame runs.
 */
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Image-only layouts, timed questions, locked answers and the home dialog, played through the trial chapter.</summary>
public class ChoiceTests
{
    static Transform ImageOnlyHolder(int answers)
    {
        // Holders are named by answer count. Only the active one counts, since both layouts can
        // exist at once.
        return Game.All().First(t => t.name == "Holder" + answers && t.gameObject.activeInHierarchy);
    }

    static Image Countdown()
    {
        return Game.All().First(t => t.name == "QuestionTimeProgress" && t.gameObject.activeInHierarchy).GetComponent<Image>();
    }

    static void ClickAnswer(string text)
    {
        // Matches an active ChoiceButton by its text and invokes the button straight away, with no
        // frame run in between.
        Game.All().First(t => t.GetComponent<ChoiceButton>() != null && t.gameObject.activeInHierarchy &&
            t.Find("AnimationHolder/Text").GetComponent<TMPro.TextMeshProUGUI>().text == text).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>Plays the trial chapter past the pictures to the answers of "Left or right?".</summary>
    static void PlayToLeftOrRight()
    {
        Game.Start();
        Game.PlayChapter(1, "Choices");
        Game.TapUntil("[Dog]");
        Game.Choose("[Dog]");
        Game.TapUntil("Right");
    }

    [Fact]
    public void ImageOnlyChoiceUsesTheHolderForTheAnswersItOffers()
    {
        Game.Start();
        Game.PlayChapter(1, "Choices");
        Game.TapUntil("Which one?");
        Game.Tap();

        Transform holder = ImageOnlyHolder(2);
        Assert.True(Game.Shows("[Cat]"));
        Assert.True(Game.Shows("[Dog]"));
        Assert.False(Game.Shows("[Fish]"));
        Assert.Equal("Which one?", holder.Find("Question/Text").GetComponent<TMPro.TextMeshProUGUI>().text);

        Game.Choose("[Cat]");
        Assert.True(Game.Shows("A cat!"));
        Game.TapUntil("Its collar?");
        Game.Tap();
        // Takes the first four slots of the four-answer holder and reads each thumb sprite's name
        // in order.
        Assert.Equal(new[] { "[Red]", "[Green]", "[Blue]", "[Pink]" }, ImageOnlyHolder(4).Cast<Transform>().Take(4)
            .Select(slot => "[" + slot.Find("ImageHolder/Thumb").GetComponent<Image>().sprite.name + "]"));
        Game.Choose("[Blue]");

        // Leaving the locked answer out would leave one, so both are offered and the lock shows.
        Game.TapUntil("Its food?");
        Game.Tap();
        Assert.Equal("Fish", ImageOnlyHolder(2).GetChild(1).Find("ImageHolder/Thumb").GetComponent<Image>().sprite.name);
        Assert.True(ImageOnlyHolder(2).GetChild(1).Find("LockedHolder/Condition").gameObject.activeSelf);
        // Choosing the locked Fish plays the fail sound. Mouse then moves on to the next question.
        Game.Choose("[Fish]");
        Assert.True(SoundManager.Instance.failSound.isPlaying);
        Game.Choose("[Mouse]");
        Assert.True(Game.Shows("Left or right?"));
    }

    [Fact]
    public void TimedQuestionEmptiesItsBarAndThenChoosesTheFirstAnswer()
    {
        Game.Start();
        Game.PlayChapter(1, "Choices");
        Game.TapUntil("[Dog]");
        Game.Choose("[Dog]");
        Game.TapUntil("Left or right?");
        // Tapping opens the timed question. After 3.25 s the bar is between 0.4 and 0.6 full and
        // no condition is set yet.
        Game.Click("ButtonTap");
        Player.Run(3.25f);

        Assert.InRange(Countdown().fillAmount, 0.4f, 0.6f);
        Assert.Empty(Game.Story.listOfConditionsGlobal);
        // Another 3.5 s, 6.75 s in all, lets the time run out. The first answer, Left, is then
        // picked, so only WentLeft is set.
        Player.Run(3.5f);
        Assert.Contains("WentLeft", Game.Story.listOfConditionsGlobal);
        Assert.DoesNotContain("WentRight", Game.Story.listOfConditionsGlobal);
    }

    [Fact]
    public void UntimedQuestionAfterATimedOneWaitsForItsAnswer()
    {
        PlayToLeftOrRight();
        Game.Choose("Right");
        Game.TapUntil("Back right");

        // Seven seconds is longer than the timed question took to run out, yet both answers are
        // still shown and only WentRight has been recorded.
        Player.Run(7f);

        Assert.True(Game.Shows("Back right"));
        Assert.True(Game.Shows("Further left"));
        Assert.Equal(new[] { "WentRight" }, Game.Story.listOfConditionsCurrentChapter);
    }

    [Fact]
    public void AnAnswerIsChosenOnceEvenWhenTwoAreClicked()
    {
        PlayToLeftOrRight();

        // Three clicks land before any frame runs. Only the first one, Right, is recorded.
        ClickAnswer("Right");
        ClickAnswer("Left");
        ClickAnswer("Right");
        Game.WaitForPlayer();

        Assert.Equal(new[] { "WentRight" }, Game.Story.listOfConditionsCurrentChapter);
    }

    [Fact]
    public void ConditionLockedAnswersOpenOnlyOnceTheirConditionIsSet()
    {
        PlayToLeftOrRight();
        Game.Choose("Left");
        Game.TapUntil("Further left");

        // Back right is locked, so clicking it plays the fail sound and the answers stay up.
        // Further left opens once WentLeft has been set by choosing Left.
        ClickAnswer("Back right");
        Game.WaitForPlayer();
        Assert.True(SoundManager.Instance.failSound.isPlaying);
        Assert.True(Game.Shows("Back right"));

        ClickAnswer("Further left");
        Game.WaitForPlayer();
        Assert.True(Game.Shows("Further left we go."));
    }

    [Fact]
    public void VideoLockedAnswerOpensWithTheRewardedVideoOnly()
    {
        PlayToLeftOrRight();
        // With this flag set, an unlocked answer is chosen right away, so the second YES leads
        // straight into the secret path's line.
        GlobalVariables.selectUnlockedAnswerImmediately = true;
        Game.Choose("Left");
        Game.TapUntil("Secret path");

        ClickAnswer("Secret path");
        Game.WaitForPlayer();
        Assert.True(Game.Shows("Would you like to watch a video and unlock this choice?"));
        // A reward is queued, yet the first YES still shows "Video not available". Only the second
        // YES, after OK, opens the answer.
        AdNetwork.rewardedAnswers.Enqueue(new Reward());
        Game.Click("ButtonYES");
        Game.WaitForPlayer();
        Assert.True(Game.Shows("Video not available"));
        Game.Click("ButtonOK");
        Game.WaitForPlayer();
        Assert.False(Game.Shows("Video not available"));

        ClickAnswer("Secret path");
        Game.WaitForPlayer();
        Game.Click("ButtonYES");
        Game.WaitForPlayer();
        Assert.True(Game.Shows("The secret path!"));
    }

    [Fact]
    public void DressUpAnswersShowTheOutfitsThumbnails()
    {
        PlayToLeftOrRight();
        Game.Choose("Right");
        Game.TapUntil("Back right");
        Game.Choose("Back right");
        Game.TapUntil("The blue one");

        // The dress-up answers show the outfit thumbnails, and choosing the blue one shows Dress3.
        Assert.True(Game.Shows("[Dress2Thumb]"));
        Assert.True(Game.Shows("[Dress3Thumb]"));
        Game.Choose("The blue one");
        Assert.True(Game.Shows("[Dress3]"));
    }

    [Fact]
    public void TheHomeDialogLeavesOnYesAndGoesOnOnNo()
    {
        Game.Start();
        Game.PlayChapter(1, "Choices");

        Game.Click("ButtonHome");
        Game.WaitForPlayer();
        Assert.True(Game.Shows("Are you sure you want to return to chapter selection?"));
        // NO closes the dialog and the chapter goes on. YES returns to the main scene and clears
        // StoryManager.Instance.
        Game.Click("ButtonNO");
        Game.WaitForPlayer();
        Assert.False(Game.Shows("Exit chapter"));
        Game.TapUntil("Which one?");

        Game.Click("ButtonHome");
        Game.WaitForPlayer();
        Game.Click("ButtonYES");
        Game.WaitForPlayer();
        Assert.NotNull(MainScene.Instance);
        Assert.Null(StoryManager.Instance);
    }
}
