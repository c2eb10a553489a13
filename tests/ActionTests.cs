/*
 * Plays the trial chapter scripts "Actions", "Conditions" and "Resume" through the running game,
 * and after each tap checks that the screen, background, phones, sounds, particles, animator
 * states and PlayerPrefs match what that story line's action should produce. Small helpers look up
 * scene objects by name: characters named "Character_" plus the actor, paths under the phone
 * holder, the background sprite name, the main camera's Grayscale effect, and children of the
 * Canvas. Each test begins with Game.Start. Tests about saved state write PlayerPrefs or reach a
 * line, then call Game.Restart or go home before playing the chapter again.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>Each story action shows its result and hands the story back, played through the trial chapters.</summary>
public class ActionTests
{
    static Transform Character(string actor)
    {
        // First throws when no object carries the name, so a missing character fails the test here
        // rather than at a later null.
        return Game.All().First(t => t.name == "Character_" + actor);
    }

    static T Phone<T>(string phone, string path)
    {
        // Transform.Find returns null for a path that does not exist, so a wrong path ends in a
        // NullReferenceException on GetComponent.
        return Character(phone).Find("AnimationHolder/PhoneHolder/" + path).GetComponent<T>();
    }

    static string Background()
    {
        Image bg = BackgroundHandler.Instance.background;
        // Gives null when no sprite is set, so comparing against a name fails the assertion
        // instead of throwing.
        return bg.sprite == null ? null : bg.sprite.name;
    }

    static bool Gray()
    {
        // Memory lines are checked through this flag: they turn the camera's grayscale on, and
        // leaving the memory turns it off.
        return Camera.main.GetComponent<Grayscale>().enabled;
    }

    static Transform Canvas(string path)
    {
        // GameObject.Find only reaches active objects, but the Transform.Find that follows also
        // reaches inactive children, so checks such as MainMenu.activeSelf can see a hidden child.
        return GameObject.Find("Canvas").transform.Find(path);
    }

    [Fact]
    public void ChangeBgRunsBeforeTheSmsOfTheSameLine()
    {
        Game.Start();
        Game.PlayChapter(1, "Actions");
        Game.TapUntil("Back to now.");

        Game.Click("ButtonTap");
        // The background must reach Street while the SMS character is still inactive, which shows
        // that the background change ran first within the same line.
        Assert.True(Player.RunUntil(() => Background() == "Street"));
        Assert.False(Character("SMS").gameObject.activeInHierarchy);
        // RunUntil's result is asserted, so a condition that is never met fails at this point
        // instead of hanging the test.
        Assert.True(Player.RunUntil(() => Character("SMS").gameObject.activeInHierarchy));
        Game.WaitForPlayer();
        Assert.Equal("IncomingSMS", Character("SMS").Find("AnimationHolder").GetComponent<Animator>().CurrentState());
        // While the phone plays IncomingSMS, the line's own text is not on screen yet; only the
        // next tap shows it.
        Assert.False(Game.Shows("Text from Leo."));

        Game.Tap();
        Assert.True(Game.Shows("Text from Leo."));
    }

    [Fact]
    public void BackgroundMemoryAndPhoneActionsShowTheirResultAndTheStoryGoesOn()
    {
        Game.Start();
        Game.PlayChapter(1, "Actions");
        Assert.True(Game.Shows("Still the park."));
        Assert.Equal("Park", Background());
        Game.TapUntil("Now the cafe.");
        // By the time the line shows, the new background name is already written to PlayerPrefs
        // under CurrentBG.
        Assert.Equal("Cafe", PlayerPrefs.GetString("CurrentBG"));
        Assert.True(Game.Shows("[Cafe]"));
        Game.TapUntil("I remember...");
        Assert.True(Gray());
        Game.TapUntil("Back to now.");
        Assert.False(Gray());

        Game.TapUntil("Another from Leo.");
        Assert.Equal("Leo", Phone<TextMeshProUGUI>("SMS", "TextHolder/CharacterThumbAndNameHolder/Name").text);
        // Kim is not in the chapter's characters: the phones show the script's name.
        Game.TapUntil("Wrong number.");
        Assert.Equal("Kim", Phone<TextMeshProUGUI>("SMS", "TextHolder/CharacterThumbAndNameHolder/Name").text);
        Game.TapUntil("Reply from me.");
        // A reply from the player switches the SMS phone to the WriteSMS state and fills in the
        // player's own name and thumbnail.
        Assert.Equal("WriteSMS", Character("SMS").Find("AnimationHolder").GetComponent<Animator>().CurrentState());
        Assert.Equal("Me", Phone<TextMeshProUGUI>("SMS", "TextHolder/CharacterThumbAndNameHolder/Name").text);
        Assert.Equal("MeThumb", Phone<Image>("SMS", "TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").sprite.name);
        Game.TapUntil("Unknown number.");
        Assert.True(Game.Shows("[HiddenThumb]"));
        Game.TapUntil("Phone away.");
        Assert.False(Character("SMS").gameObject.activeInHierarchy);
        Game.TapUntil("I text first.");
        Assert.True(Character("SMS").gameObject.activeInHierarchy);
        Game.TapUntil("Kim again.");
        // The unknown-character rule also applies to the Call phone, which shows the name exactly
        // as the script spells it.
        Assert.Equal("Kim", Phone<TextMeshProUGUI>("Call", "TextHolder/CharacterThumbAndNameHolder/Name").text);

        Game.TapUntil("Ring ring.");
        Assert.True(Game.Shows("(incoming call)"));
        Assert.True(SoundManager.Instance.phoneRinging.isPlaying);
        Game.TapUntil("Hi, it's Leo.");
        Assert.True(Game.Shows("(talking)"));
        // The ringing stops once the call is answered. The dialing tone plays only while calling,
        // and "Later that day." silences it and hides the Call phone.
        Assert.False(SoundManager.Instance.phoneRinging.isPlaying);
        Game.TapUntil("Calling Leo.");
        Assert.True(Game.Shows("(calling)"));
        Assert.True(SoundManager.Instance.phoneDialing.isPlaying);
        Game.TapUntil("Later that day.");
        Assert.False(SoundManager.Instance.phoneDialing.isPlaying);
        Assert.False(Character("Call").gameObject.activeInHierarchy);
    }

    [Fact]
    public void NarratorAndActorActionsShowTheirResultAndTheStoryGoesOn()
    {
        Game.Start();
        Game.PlayChapter(1, "Actions");
        Game.TapUntil("Two hours later.");
        Assert.True(Game.Shows("[Narator_Clock]"));
        Assert.True(SoundManager.Instance.clockTicking.isPlaying);

        Game.TapUntil("Next week.");
        Transform page = Character("Narator_Calendar").Find("AnimationHolder/Body");
        // The calendar page is captured as "Day Month" text. The failure message joins the screen
        // contents with that date to help diagnose a mismatch.
        string date = page.Find("Day").GetComponent<TextMeshProUGUI>().text + " " + page.Find("Month").GetComponent<TextMeshProUGUI>().text;
        Assert.True(Game.Shows(page.Find("Month").GetComponent<TextMeshProUGUI>().text), string.Join("|", Game.Screen()) + date);
        Game.TapUntil("Still next week.");
        // The same date on the following line shows that the calendar keeps its page instead of
        // changing it again.
        Assert.Equal(date, page.Find("Day").GetComponent<TextMeshProUGUI>().text + " " + page.Find("Month").GetComponent<TextMeshProUGUI>().text);

        Game.TapUntil("Guess who.");
        Assert.True(Game.Shows("???????"));
        Game.TapUntil("Hidden Leo.");
        Assert.False(Game.Shows("[Leo]"));
        Game.TapUntil("Invisible Leo.");
        Assert.True(Game.Shows("[LeoSilhouette]"));
        Assert.False(Game.Shows("[Leo]"));
        Game.TapUntil("Just a thought.");
        // Exactly one of the two thought clouds holds the text, so joining them must give the line
        // while the other stays empty.
        Assert.Equal("Just a thought.", Game.Story.leftCharacterCloudText.text + Game.Story.rightCharacterCloudText.text);
        Game.TapUntil("Boom!");
        Assert.Equal("ShakeScreen", GameObject.Find("Canvas").GetComponent<Animator>().CurrentState());
        Game.TapUntil("Frozen.");
        // The frozen screen plays Arrival on "Frozen." and Departing on "Unfrozen.".
        Assert.Equal("Arrival", Game.Story.transform.Find("FrozenScreen/AnimationHolder").GetComponent<Animator>().CurrentState());
        Game.TapUntil("Unfrozen.");
        Assert.Equal("Departing", Game.Story.transform.Find("FrozenScreen/AnimationHolder").GetComponent<Animator>().CurrentState());

        Game.TapUntil("New dress.");
        Assert.True(Game.Shows("[Dress2]"));
        Game.TapUntil("Anna's bun, my glasses off.");
        Assert.False(Game.Shows("[MeGlasses]"));
        Assert.Equal("Bun", Character("Anna").Find("AnimationHolder/Body/Hair").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void MomentSoundParticleSelfieNameAndConditionActionsShowTheirResultAndTheStoryGoesOn()
    {
        Game.Start();
        // The condition is saved before Restart, so the new session starts with a chapter 5
        // condition already stored.
        PlayerPrefs.SetString("Conditions_Chapter5", "BadWitch");
        PlayerPrefs.Save();
        Game.Restart();
        Game.PlayChapter(1, "Actions");
        Game.TapUntil("A beach moment.", 40);
        Assert.True(Game.Shows("[Beach]"));
        // The beach moment hides Anna, and she is shown again once the moment ends.
        Assert.False(Game.Shows("[Anna]"));
        Game.TapUntil("Moment over.");
        Assert.False(Game.Shows("[Beach]"));
        Assert.True(Game.Shows("[Anna]"));
        Game.TapUntil("Dancing.");
        Transform dance = Canvas("Moments/AnimatedMoments/Dance");
        Assert.True(Game.Shows("[Dance]"));
        Assert.Equal("Spin", dance.GetComponent<Animator>().CurrentState());
        Game.TapUntil("Bow.");
        Assert.Equal("Bow", dance.GetComponent<Animator>().CurrentState());
        Game.TapUntil("Dance over.");
        Assert.False(Game.Shows("[Dance]"));

        Game.TapUntil("Rain and snow.");
        // The bell plays, rain is set to loop, and snow in front and leaves behind start. "Quiet."
        // stops the rain, the snow and the background music, and "Music again." restarts the
        // music.
        Assert.True(Canvas("Sounds/Bell").GetComponent<AudioSource>().isPlaying);
        Assert.True(Canvas("Sounds/Rain").GetComponent<AudioSource>().loop);
        Assert.True(Canvas("Particles/ParticlesFront/Snow").GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Canvas("Particles/ParticlesBack/Leaves").GetComponent<ParticleSystem>().isPlaying);
        Game.TapUntil("Quiet.");
        Assert.False(Canvas("Sounds/Rain").GetComponent<AudioSource>().isPlaying);
        Assert.False(Canvas("Particles/ParticlesFront/Snow").GetComponent<ParticleSystem>().isPlaying);
        Assert.False(Canvas("Sounds/BackgroundMusic").GetComponent<AudioSource>().isPlaying);
        Game.TapUntil("Music again.");
        Assert.True(Canvas("Sounds/BackgroundMusic").GetComponent<AudioSource>().isPlaying);

        Game.Tap();
        Assert.True(Game.Shows("(selfie)"));
        // The main menu is hidden during the selfie and returns after the shutter is pressed.
        Assert.False(Canvas("MainMenu").gameObject.activeSelf);
        Game.Click("ButtonShutter");
        Game.WaitForPlayer();
        Assert.True(Game.Shows("After the selfie."));
        Assert.True(Canvas("MainMenu").gameObject.activeSelf);

        Game.Tap();
        Assert.True(Game.Shows("Choose your name"));
        Assert.False(Game.Shows("What's your name?"));
        // Pressing OK with an empty field shows the prompt instead of closing the popup. Once the
        // field holds Sam, OK closes the popup and the story line appears.
        Game.Click("ButtonOK");
        Game.WaitForPlayer();
        Assert.True(Game.Shows("Please enter a name"));
        Canvas("PopUps/PopUpEnterCharacterName/AnimationHolder/Body/InputField").GetComponent<TMP_InputField>().text = "Sam";
        Game.Click("ButtonOK");
        Game.WaitForPlayer();
        Assert.False(Game.Shows("Choose your name"));
        Assert.True(Game.Shows("What's your name?"));
        Game.TapUntil("Nice to meet you, Sam.");
        Assert.Equal("Sam", PlayerPrefs.GetString("CustomPlayerName"));
        Game.TapUntil("Met.");
        Assert.True(Game.Shows("Sam"));

        // Chapter 1's conditions are stored joined by '#'. "Cleared." removes Met and leaves
        // GoodWitch with alignment -1, and "All forgotten." deletes the key and sets the alignment
        // back to 0.
        Assert.Equal("Met#GoodWitch", PlayerPrefs.GetString("Conditions_Chapter1"));
        Game.TapUntil("Cleared.");
        Assert.Equal("GoodWitch", PlayerPrefs.GetString("Conditions_Chapter1"));
        Assert.Equal(-1, GlobalVariables.witchAlignment);
        Game.TapUntil("All forgotten.");
        Assert.Equal(0, GlobalVariables.witchAlignment);
        Assert.False(PlayerPrefs.HasKey("Conditions_Chapter1"));
        Game.Tap();
        Assert.True(Game.Shows("The end."));
    }

    [Fact]
    public void AConditionClearedInAnEarlierSessionStaysClearedWhenAnotherIsSet()
    {
        Game.Start();
        // Chapter 2 is unlocked, and Old is both set for chapter 1 and listed as cleared, as if an
        // earlier session had cleared it.
        PlayerPrefs.SetInt("LastUnlockedChapter", 2);
        PlayerPrefs.SetString("Conditions_Chapter1", "Old");
        PlayerPrefs.SetString("ClearedConditions", "Old");
        PlayerPrefs.Save();
        Game.Restart();
        Game.PlayChapter(2, "Conditions");
        Game.TapUntil("Saved.");

        Game.Restart();
        Game.PlayChapter(2, "Conditions");
        // After the restart, the chapter resumes at the saved line, and the next tap reaches the
        // end.
        Assert.True(Game.Shows("Saved."));
        Game.Tap();
        Assert.True(Game.Shows("The end."));
    }

    [Fact]
    public void ResumeBringsBackWhatTheActionsShowed()
    {
        Game.Start();
        Game.PlayChapter(1, "Resume");
        Game.TapUntil("Still dressed up.");
        Game.Restart();
        Game.PlayChapter(1, "Resume");

        // Resuming must bring back the background, grayscale, rain, back snow, both moments, the
        // dress and the removed glasses without replaying the earlier lines.
        Assert.True(Game.Shows("Still dressed up."));
        Assert.Equal("Cafe", Background());
        Assert.True(Gray());
        Assert.True(Canvas("Sounds/Rain").GetComponent<AudioSource>().isPlaying);
        Assert.True(Canvas("Particles/ParticlesBack/Snow").GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Game.Shows("[Beach]"));
        Assert.True(Game.Shows("[Dance]"));
        Assert.True(Game.Shows("[Dress2]"));
        Assert.False(Game.Shows("[MeGlasses]"));
    }

    [Fact]
    public void Anima2DCharactersShowOnlyTheNamedOutfitAndAResumeShowsItAgain()
    {
        Game.Start();
        // anima2DChapters is static and shared with other tests. The finally block clears it
        // whether or not the asserts pass, which removes every entry, not only this one.
        Scenes.anima2DChapters.Add("Chapter01");
        try
        {
            Game.PlayChapter(1, "Resume");
            Game.TapUntil("Still dressed up.");
            Assert.Equal(new[] { "Dress2" }, ShownOutfits());

            Game.Restart();
            Game.PlayChapter(1, "Resume");
            Assert.True(Game.Shows("Still dressed up."));
            Assert.Equal(new[] { "Dress2" }, ShownOutfits());
        }
        finally
        {
            Scenes.anima2DChapters.Clear();
        }
    }

    static string[] ShownOutfits()
    {
        // Cast enumerates only the direct children of Outfits, and activeSelf ignores the parents.
        // The expected result is exactly one name, Dress2.
        return Character("Me").Find("AnimationHolder/Body/Outfits").Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
    }

    [Fact]
    public void TheHomeButtonKeepsTheAnimatedMomentsStates()
    {
        Game.Start();
        Game.PlayChapter(1, "Resume");
        Game.TapUntil("Still dressed up.");

        // Home followed by YES leaves the chapter. Replaying it must put the Dance animator back
        // in Spin.
        Game.Click("ButtonHome");
        Game.WaitForPlayer();
        Game.Click("ButtonYES");
        Game.WaitForPlayer();
        Game.PlayChapter(1, "Resume");

        Assert.True(Game.Shows("Still dressed up."));
        Assert.Equal("Spin", Canvas("Moments/AnimatedMoments/Dance").GetComponent<Animator>().CurrentState());
    }

    [Fact]
    public void AfterAProgressResetTheCharactersStartFromTheirDefaults()
    {
        Game.Start();
        Game.PlayChapter(1, "Resume");
        Game.TapUntil("Remember the rain?");
        // The stored line index is overwritten before Restart. The replay must then start without
        // grayscale and show the default outfit and the glasses once "Hello." is reached.
        PlayerPrefs.SetInt("CurrentStoryLineIndex", 9);
        PlayerPrefs.Save();

        Game.Restart();
        Game.PlayChapter(1, "Resume");

        Assert.False(Gray());
        Game.TapUntil("Hello.");
        Assert.Equal("Default", Character("Me").Find("AnimationHolder/Body/Outfit").GetComponent<Image>().sprite.name);
        Assert.True(Game.Shows("[MeGlasses]"));
    }
}
