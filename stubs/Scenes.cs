// STAND-IN for the game's Unity scenes and prefabs (MainScene, Chapter01, Chapter02), which are not
// written here. It builds, in code, the objects that the scripts look up by name or path and the
// inspector references, with blank placeholder sprites, wires the buttons' clicks and the animation
// events, and registers the scenes with the stand-in SceneManager. The persistent objects are built
// once, under GlobalVariables, and kept across loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class Scenes
{
    /// <summary>Settings: the wait before a chapter unlocks, by chapter.</summary>
    public static Dictionary<int, int> chapterWaitSeconds = new Dictionary<int, int> { { 2, 20 } };

    /// <summary>Settings: bundle download addresses, pointing at a blank placeholder on this machine.</summary>
    public static Dictionary<string, string> chapterBundleAddresses = new Dictionary<string, string>
    {
        { "chapter03", new Uri(Path.Combine(AppContext.BaseDirectory, "Resources", "Bundles", "chapter03")).AbsoluteUri }
    };

    /// <summary>Settings: the chapter scenes whose characters are Anima2D rigs, dressed by showing outfit and hair objects.</summary>
    public static HashSet<string> anima2DChapters = new HashSet<string>();

    /// <summary>Settings: the script each chapter scene reads from Resources/, by scene, when it is not the scene's name.</summary>
    public static Dictionary<string, string> chapterScripts = new Dictionary<string, string>();

    private static readonly string[] languages = { "br", "de", "es", "fr", "id", "it", "pt", "ru", "sr", "tr" };

    public static void Register()
    {
        // Unity's SceneManager has no Register method. There, scenes come from the build settings
        // and load from saved scene files. Here, each name and number is tied to a method that
        // builds the scene's objects in code.
        SceneManager.Register("MainScene", 1, BuildMainScene);
        SceneManager.Register("Chapter01", 6, () => BuildChapterScene("Chapter01"));
        SceneManager.Register("Chapter02", 7, () => BuildChapterScene("Chapter02"));
    }

    static GameObject Child(Transform parent, string path)
    {
        Transform current = parent;
        foreach (string part in path.Split('/'))
        {
            Transform next = current == null ? null : current.Find(part);
            if (next == null)
            {
                next = new GameObject(part).transform;
                next.SetParent(current);
            }
            current = next;
        }
        return current.gameObject;
    }

    static T Add<T>(Transform parent, string path) where T : Component, new()
    {
        return Child(parent, path).AddComponent<T>();
    }

    static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static Button AddButton(Transform parent, string path, UnityAction onClick)
    {
        Button button = Add<Button>(parent, path);
        button.onClick.AddListener(onClick);
        return button;
    }

    static Sprite Placeholder(string name)
    {
        return new Sprite { name = name };
    }

    static void EnsurePersistentObjects()
    {
        if (GameObject.Find("GlobalVariables") != null)
        {
            return;
        }
        GameObject root = new GameObject("GlobalVariables");
        root.AddComponent<GlobalVariables>();
        Add<NotificationsManager>(root.transform, "NotificationsManager");
        Add<LanguageManager>(root.transform, "LanguageManager");
        SoundManager sound = Add<SoundManager>(root.transform, "SoundManager");
        sound.buttonClick = Add<AudioSource>(sound.transform, "ButtonClick");
        sound.successSound = Add<AudioSource>(sound.transform, "Success");
        sound.failSound = Add<AudioSource>(sound.transform, "Fail");
        sound.smsSound = Add<AudioSource>(sound.transform, "Sms");
        sound.phoneRinging = Add<AudioSource>(sound.transform, "PhoneRinging");
        sound.phoneDialing = Add<AudioSource>(sound.transform, "PhoneDialing");
        sound.clockTicking = Add<AudioSource>(sound.transform, "ClockTicking");
        Add<AdsManager>(root.transform, "AdsManager");
        AssetBundleManager bundles = Add<AssetBundleManager>(root.transform, "AssetBundleManager");
        bundles.globalSettings = ScriptableObject.CreateInstance<ChapterManager>();
        foreach (KeyValuePair<string, string> address in chapterBundleAddresses) bundles.ChapterData[address.Key] = address.Value;
        TimerTickChapters timers = Add<TimerTickChapters>(root.transform, "TimerTickChapters");
        foreach (KeyValuePair<int, int> wait in chapterWaitSeconds) timers.totalTimesInSeconds[wait.Key] = wait.Value;
    }

    static void BuildMainScene()
    {
        EnsurePersistentObjects();
        Add<Camera>(null, "Main Camera");
        Transform canvas = Child(null, "Canvas").transform;
        MainScene main = Add<MainScene>(canvas, "MainScene");
        main.chaptersHolder = Inactive(Child(main.transform, "ChapterList")).transform;
        for (int i = 1; i <= GlobalVariables.numberOfChaptersInAPK; i++)
        {
            int chapter = i;
            Transform item = AddButton(main.chaptersHolder, "Chapter0" + i, () => main.ChapterClicked(chapter)).transform;
            Add<Text>(item, "Title").text = "Chapter " + i;
            Add<Text>(item, "Lock/Text").text = "(locked)";
            item.Find("Lock").gameObject.AddComponent<Animator>();
            Add<Text>(item, "TimerText");
        }
        Add<Text>(main.chaptersHolder, "ComingSoon").text = "Coming soon";

        // Unity's GameObject has no CreatePrefab method. In Unity, prefabs are assets saved in the
        // editor.
        GameObject scrollPrefab = GameObject.CreatePrefab("NativeAdScroll");
        scrollPrefab.AddComponent<SpriteRenderer>();
        BuildNativeAdView(scrollPrefab.AddComponent<NativeAdScroll>()).requestAdAtAwake = true;
        main.nativeAdChapterController = Add<NativeAdChapterController>(main.transform, "NativeAdChapterController");
        main.nativeAdChapterController.nativeAdPrefab = scrollPrefab;
        main.nativeAdChapterController.positionsForNativeAd = new List<int> { 1 };

        BuildNativeAdView(Add<NativeAdStatic>(canvas, "NativeAdPopupCard")).requestAdAtAwake = true;
    }

    /// <summary>A native ad view with its holders and asset objects, as the scenes have it.</summary>
    public static T BuildNativeAdView<T>(T view) where T : NativeAdBase
    {
        Transform t = view.transform;
        t.gameObject.AddComponent<NativeAdFixer>();
        view.admobNativeAdHolder = Inactive(Child(t, "AdmobNativeAdHolder"));
        view.titleText = Add<Text>(view.admobNativeAdHolder.transform, "Headline").gameObject;
        view.callToActionText = Add<Text>(view.admobNativeAdHolder.transform, "CallToAction").gameObject;
        view.icon = Add<RawImage>(view.admobNativeAdHolder.transform, "Icon").gameObject;
        view.adChoice = Add<RawImage>(view.admobNativeAdHolder.transform, "AdChoices").gameObject;
        view.cover = new List<GameObject> { Add<RawImage>(view.admobNativeAdHolder.transform, "Cover").gameObject };
        view.hasCoverPhoto = true;
        view.crossPromoNativeAdHolder = Inactive(Child(t, "CrossPromoNativeAdHolder"));
        AddButton(view.crossPromoNativeAdHolder.transform, "NativeAdButtonHolder", view.OpenDualAd);
        Add<Image>(view.crossPromoNativeAdHolder.transform, "NativeAdButtonHolder/Icon");
        Add<Text>(view.crossPromoNativeAdHolder.transform, "NativeAdButtonHolder/Title");
        Add<Image>(view.crossPromoNativeAdHolder.transform, "NativeAdButtonHolder/Cover");
        view.loadingHolder = Child(t, "LoadingHolder");
        Add<Text>(view.loadingHolder.transform, "Text").text = "Ad loading...";
        return view;
    }

    /// <summary>The names that the script's actions use, by action: "MomentStart_Beach" gives Beach under MomentStart.</summary>
    static Dictionary<string, HashSet<string>> ActionValues(XmlDocument xml)
    {
        Dictionary<string, HashSet<string>> values = new Dictionary<string, HashSet<string>>();
        foreach (XmlAttribute attribute in xml.SelectNodes("//@action"))
        {
            foreach (string token in attribute.Value.Split('#').Where(a => a.Contains("_")))
            {
                string action = token.Substring(0, token.IndexOf('_'));
                if (!values.ContainsKey(action)) values[action] = new HashSet<string>();
                values[action].Add(token.Substring(token.IndexOf('_') + 1));
            }
        }
        return values;
    }

    static IEnumerable<string> Values(Dictionary<string, HashSet<string>> values, params string[] actions)
    {
        return actions.Where(values.ContainsKey).SelectMany(a => values[a]).Distinct();
    }

    static void BuildChapterScene(string sceneName)
    {
        EnsurePersistentObjects();
        string script = chapterScripts.ContainsKey(sceneName) ? chapterScripts[sceneName] : sceneName;
        ChapterManager settings = ScriptableObject.CreateInstance<ChapterManager>();
        settings.chapter_en = Resources.Load(script + "_en") as TextAsset;
        settings.characterTypeIsAnima2D = anima2DChapters.Contains(sceneName);
        foreach (string language in languages)
        {
            typeof(ChapterManager).GetField("chapter_" + language).SetValue(settings, Resources.Load(script + "_" + language) as TextAsset);
        }
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(settings.chapter_en.text);
        Dictionary<string, HashSet<string>> values = ActionValues(xml);
        List<string> actors = xml.SelectSingleNode("xml/characters_en").InnerText.Split(',').Select(a => a.Split('#')[0]).ToList();
        List<string> outfits = new[] { "Default" }.Concat(Values(values, "DressUpOutfit", "DressUpAll").Select(v => v.Split('_')[0])).Distinct().ToList();
        List<string> hairstyles = new[] { "Default" }.Concat(Values(values, "DressUpHair", "DressUpAll").Select(v => v.Split('_')[0])).Distinct().ToList();
        settings.backgrounds = xml.SelectNodes("//storyItem[@type='Background']").Cast<XmlNode>().Select(n => n.InnerText)
            .Concat(Values(values, "ChangeBg")).Distinct().Select(Placeholder).ToArray();
        settings.answerThumbnails = xml.SelectNodes("//answer/@thumbnail").Cast<XmlNode>().Select(n => n.Value).Distinct()
            .Select(n => new StoryManager.PhoneThumbnail { name = n, thumbnail = Placeholder(n) }).ToArray();
        settings.characterThumbnails = actors.Select(a => new ChapterManager.CharacterThumbnail
        {
            actorName = a,
            thumbnail = Placeholder(a + "Thumb"),
            clothesSimple = outfits.Select(o => new StoryManager.PhoneThumbnail { name = o, thumbnail = Placeholder(o + "Thumb") }).ToArray(),
            hairstylesSimple = hairstyles.Select(h => new StoryManager.PhoneThumbnail { name = h, thumbnail = Placeholder(h + "Thumb") }).ToArray()
        }).ToArray();

        ScriptableObjectChapter chapter = Add<ScriptableObjectChapter>(null, "ChapterSettings");
        chapter.scriptableObj = settings;
        Add<Camera>(null, "Main Camera").gameObject.AddComponent<Grayscale>().enabled = false;

        Transform canvas = Child(null, "Canvas").transform;
        MenuManager menu = canvas.gameObject.AddComponent<MenuManager>();
        canvas.gameObject.AddComponent<Animator>();
        Child(canvas, "MainMenu/AnimationHolder/Interface_Top");
        StoryManager story = Add<StoryManager>(canvas, "Gameplay");
        AddButton(canvas, "MainMenu/AnimationHolder/Interface_Top/ButtonHome", story.ButtonHomeClicked);
        Transform s = story.transform;
        story.scriptableObjectChapter = chapter;

        BackgroundHandler background = Add<BackgroundHandler>(s, "BackgroundHolder");
        background.bgManager = chapter;
        background.background = Add<Image>(background.transform, "AnimationHolder/BG");
        background.transitionAnimator = Add<Animator>(background.transform, "Transition");

        story.allCharactersHolder = Child(s, "AllCharacters").transform;
        foreach (string actor in actors.Concat(new[] { "Narator", "Narator_Clock", "Narator_Calendar" }).Distinct())
        {
            BuildCharacter(story, actor, outfits, hairstyles);
        }
        BuildPhone(story, "SMS");
        BuildPhone(story, "Call");

        story.leftCharacterHolder = Child(Add<Animator>(s, "LeftCharacter").transform, "Holder");
        story.rightCharacterHolder = Child(Add<Animator>(s, "RightCharacter").transform, "Holder");
        story.middleCharacterHolder = Child(Add<Animator>(s, "MiddleCharacter").transform, "Holder");
        story.leftCharacterNameHolder = Add<TextMeshProUGUI>(Add<Animator>(s, "LeftText").transform, "NameHolder/Name");
        story.leftCharacterText = Add<TextMeshProUGUI>(s, "LeftText/Bubble/Text");
        story.rightCharacterNameHolder = Add<TextMeshProUGUI>(Add<Animator>(s, "RightText").transform, "NameHolder/Name");
        story.rightCharacterText = Add<TextMeshProUGUI>(s, "RightText/Bubble/Text");
        story.middleCharacterNameHolder = Add<TextMeshProUGUI>(Add<Animator>(s, "MiddleText").transform, "NameHolder/Name");
        story.middleCharacterText = Add<TextMeshProUGUI>(s, "MiddleText/Bubble/Text");
        story.leftCharacterCloudText = Add<TextMeshProUGUI>(Add<Animator>(s, "LeftCloud").transform, "Bubble/Text");
        story.rightCharacterCloudText = Add<TextMeshProUGUI>(Add<Animator>(s, "RightCloud").transform, "Bubble/Text");

        Add<Animator>(s, "Choices/ChoicesTransparentBG");
        story.leftCharacterChoicesHolder = BuildChoicesHolder(s, "Choices/LeftChoices", out story.leftCharacterChoicesHolderImageOnly);
        story.rightCharacterChoicesHolder = BuildChoicesHolder(s, "Choices/RightChoices", out story.rightCharacterChoicesHolderImageOnly);
        story.middleCharacterChoicesHolder = BuildChoicesHolder(s, "Choices/MiddleChoices", out story.middleCharacterChoicesHolderImageOnly);
        story.choiceAnswerPrefab = BuildAnswer(GameObject.CreatePrefab("ChoiceAnswer"));
        story.choiceAnswerWithThumbPrefab = BuildAnswer(GameObject.CreatePrefab("ChoiceAnswerWithThumb"));
        story.choiceQuestionPrefab = BuildQuestion(GameObject.CreatePrefab("ChoiceQuestion"));
        story.choiceQuestionForThumbsPrefab = BuildQuestion(GameObject.CreatePrefab("ChoiceQuestionForThumbs"));

        AddButton(s, "ButtonTap", story.ShowFullText);
        story.tutorialHolder = Inactive(Child(s, "TutorialHolder"));
        Add<Text>(s, "TutorialHolder/AnimationHolder/TapToContinueText");
        Animator frozen = Add<Animator>(s, "FrozenScreen/AnimationHolder");
        // Unity's Animator has no AddEvent method. Animation events belong to animation clips and
        // call a method by name on the object's scripts, whereas here a delegate is passed
        // directly.
        frozen.AddEvent("Arrival", 0.5f, story.CheckAndExecuteAction);
        frozen.AddEvent("Departing", 0.5f, story.CheckAndExecuteAction);

        MomentsHandler moments = Add<MomentsHandler>(canvas, "Moments");
        foreach (string moment in Values(values, "MomentStart", "MomentEnd"))
        {
            Add<Image>(moments.transform, "StaticMoments/" + moment).sprite = Placeholder(moment);
            Inactive(moments.transform.Find("StaticMoments/" + moment).gameObject);
        }
        foreach (string moment in Values(values, "AnimatedMomentStart", "AnimatedMomentEnd", "AnimatedMomentPlayAnimation", "AnimatedMomentPlayAnimationFirst").Select(v => v.Split('_')[0]).Distinct())
        {
            Add<Image>(moments.transform, "AnimatedMoments/" + moment).sprite = Placeholder(moment);
            Inactive(moments.transform.Find("AnimatedMoments/" + moment).gameObject).AddComponent<Animator>();
        }

        ChapterParticles particles = Add<ChapterParticles>(canvas, "Particles");
        foreach (string particle in Values(values, "ParticlePlayFront", "ParticlePlayBack", "ParticlePlayLoopFront", "ParticlePlayLoopBack", "ParticleStop", "ParticleStopLoop"))
        {
            Add<ParticleSystem>(particles.transform, "ParticlesFront/" + particle);
            Add<ParticleSystem>(particles.transform, "ParticlesBack/" + particle);
        }

        SoundManagerChapters sounds = Add<SoundManagerChapters>(canvas, "Sounds");
        sounds.bgMusic = Add<AudioSource>(sounds.transform, "BackgroundMusic");
        foreach (string sound in Values(values, "PlaySound", "PlaySoundLoop", "StopSound"))
        {
            Add<AudioSource>(sounds.transform, sound);
        }

        SelfieHandler selfie = Add<SelfieHandler>(canvas, "Selfie");
        selfie.selfieFrame = Inactive(Child(selfie.transform, "SelfieFrame"));
        Add<Text>(selfie.selfieFrame.transform, "Text").text = "(selfie)";
        AddButton(selfie.selfieFrame.transform, "ButtonShutter", selfie.TakeSelfie);

        BuildPopUps(canvas, menu, story);
    }

    static void BuildCharacter(StoryManager story, string actor, List<string> outfits, List<string> hairstyles)
    {
        GameObject go = Inactive(Child(story.allCharactersHolder, "Character_" + actor));
        StoryCharacter character = go.AddComponent<StoryCharacter>();
        character.name = actor;
        character.actorIsSpecialType = actor.StartsWith("Narator");
        Animator animator = Add<Animator>(go.transform, "AnimationHolder");
        Transform body = Child(animator.transform, "Body").transform;
        body.gameObject.AddComponent<Image>().sprite = Placeholder(actor);
        if (actor == "Narator_Calendar")
        {
            Calendar calendar = body.gameObject.AddComponent<Calendar>();
            calendar.dayText = Add<TextMeshProUGUI>(body, "Day");
            calendar.monthText = Add<TextMeshProUGUI>(body, "Month");
        }
        if (character.actorIsSpecialType)
        {
            return;
        }
        // Emotion changes end with an event on the neutral pose, which taps wait for.
        animator.AddEvent("neutral", 0.5f, story.FinishWaitForEmotion);
        Inactive(Child(animator.transform, "Silhouette")).AddComponent<Image>().sprite = Placeholder(actor + "Silhouette");
        character.outfitImage = Add<Image>(body, "Outfit");
        character.outfits = outfits.Select(Placeholder).ToArray();
        character.outfitImage.sprite = character.outfits[0];
        character.hairImage = Add<Image>(body, "Hair");
        character.hairstyles = hairstyles.Select(Placeholder).ToArray();
        character.hairImage.sprite = character.hairstyles[0];
        character.outfitsHolder = Child(body, "Outfits").transform;
        character.hairstylesHolder = Child(body, "Hairstyles").transform;
        foreach (string outfit in outfits) Inactive(Child(character.outfitsHolder, outfit)).AddComponent<Image>().sprite = Placeholder(outfit);
        foreach (string hair in hairstyles) Inactive(Child(character.hairstylesHolder, hair)).AddComponent<Image>().sprite = Placeholder(hair);
        character.glasses = Child(body, "Glasses");
        character.glasses.AddComponent<Image>().sprite = Placeholder(actor + "Glasses");
    }

    static void BuildPhone(StoryManager story, string phone)
    {
        GameObject go = Inactive(Child(story.allCharactersHolder, "Character_" + phone));
        StoryCharacter character = go.AddComponent<StoryCharacter>();
        character.name = phone;
        character.actorIsSpecialType = true;
        Animator animator = Add<Animator>(go.transform, "AnimationHolder");
        Transform holder = Child(animator.transform, "PhoneHolder/TextHolder/CharacterThumbAndNameHolder").transform;
        Add<TextMeshProUGUI>(holder, "Name");
        Add<Image>(holder, "ThumbMask/CharacterThumb");
        Image hiddenThumb = Add<Image>(holder, "ThumbMask/CharacterThumbHidden");
        hiddenThumb.sprite = Placeholder("HiddenThumb");
        hiddenThumb.enabled = false;
        if (phone == "SMS")
        {
            Add<TextMeshProUGUI>(animator.transform, "PhoneHolder/IncomingMessageHolder/SMSBackground/Text");
            // The message from a new sender, or from the player, types when WriteSMS ends.
            animator.AddEvent("WriteSMS", 0.5f, story.SetupSMSparams);
        }
        else
        {
            Add<Text>(animator.transform, "PhoneHolder/TextHolder/IncomingCallHolder/Text").text = "(incoming call)";
            Add<Text>(Inactive(Child(animator.transform, "PhoneHolder/TextHolder/CallingHolder")).transform, "Text").text = "(calling)";
            Add<Text>(Inactive(Child(animator.transform, "PhoneHolder/TextHolder/TalkingHolder")).transform, "Text").text = "(talking)";
        }
    }

    static Transform BuildChoicesHolder(Transform s, string path, out Transform imageOnlyHolder)
    {
        Transform choices = Add<Animator>(s, path).transform;
        Transform textHolder = Child(choices, "TextChoices").transform;
        imageOnlyHolder = Child(choices, "ImageOnlyChoices").transform;
        for (int answers = 2; answers <= 4; answers++)
        {
            Transform holder = Inactive(Child(imageOnlyHolder, "Holder" + answers)).transform;
            for (int i = 0; i < answers; i++)
            {
                GameObject slot = Child(holder, "Answer" + i);
                ChoiceButton choice = slot.AddComponent<ChoiceButton>();
                AddButton(holder, "Answer" + i, choice.SelectChoice);
                Add<Image>(slot.transform, "ImageHolder/Thumb");
                choice.fillImage = Add<Image>(slot.transform, "ImageHolder/Fill");
                Add<Image>(Inactive(Child(slot.transform, "DressUpHolder")).transform, "Hair");
                Add<Image>(slot.transform, "DressUpHolder/Outfit");
                choice.fillImageDressUp = Add<Image>(slot.transform, "DressUpHolder/Fill");
                BuildLockedHolder(slot.transform);
            }
            BuildQuestionParts(Child(holder, "Question").transform);
        }
        return textHolder;
    }

    static void BuildLockedHolder(Transform answer)
    {
        Add<Text>(Inactive(Child(answer, "LockedHolder/Condition")).transform, "Text").text = "(locked)";
        Add<Text>(Inactive(Child(answer, "LockedHolder/Video")).transform, "Text").text = "(watch a video to unlock)";
        Inactive(Child(answer, "LockedHolder/Time"));
        Inactive(Child(answer, "LockedHolder/Price"));
    }

    static GameObject BuildAnswer(GameObject prefab)
    {
        ChoiceButton choice = prefab.AddComponent<ChoiceButton>();
        prefab.AddComponent<Button>().onClick.AddListener(choice.SelectChoice);
        Add<Image>(prefab.transform, "AnimationHolder/ThumbMask/Thumb");
        Add<TextMeshProUGUI>(prefab.transform, "AnimationHolder/Text");
        BuildLockedHolder(prefab.transform);
        return prefab;
    }

    static GameObject BuildQuestion(GameObject prefab)
    {
        BuildQuestionParts(prefab.transform);
        return prefab;
    }

    static void BuildQuestionParts(Transform question)
    {
        Add<TextMeshProUGUI>(question, "Text");
        Add<Image>(Inactive(Child(question, "QuestionTime")).transform, "QuestionTimeProgress");
    }

    static void BuildPopUps(Transform canvas, MenuManager menu, StoryManager story)
    {
        Transform dialog = Inactive(Child(canvas, "PopUps/PopUpDialog")).transform;
        Transform body = Child(Add<Animator>(dialog, "AnimationHolder").transform, "Body").transform;
        Add<TextMeshProUGUI>(body, "HeaderHolder/Header/Title");
        Add<TextMeshProUGUI>(body, "TextHolder/TextBody");
        Add<TextMeshProUGUI>(AddButton(body, "ButtonYES", story.DoStuffOnDialogYES).transform, "TextYES");
        Add<TextMeshProUGUI>(AddButton(body, "ButtonNO", () => menu.ClosePopUpMenu(dialog.gameObject)).transform, "TextNO");

        Transform message = Inactive(Child(canvas, "PopUps/PopUpMessage")).transform;
        body = Child(Add<Animator>(message, "AnimationHolder").transform, "Body").transform;
        Add<TextMeshProUGUI>(body, "HeaderHolder/Header/Title");
        Add<TextMeshProUGUI>(body, "TextHolder/TextBody");
        Add<TextMeshProUGUI>(AddButton(body, "ButtonOK", () => menu.ClosePopUpMenu(message.gameObject)).transform, "TextOK").text = "OK";

        Transform name = Inactive(Child(canvas, "PopUps/PopUpEnterCharacterName")).transform;
        body = Child(Add<Animator>(name, "AnimationHolder").transform, "Body").transform;
        Add<TextMeshProUGUI>(body, "HeaderHolder/Header/Title").text = "Choose your name";
        Add<TextMeshProUGUI>(body, "TextHolder/TextError").text = "Please enter a name";
        body.Find("TextHolder/TextError").GetComponent<TextMeshProUGUI>().enabled = false;
        GameObject inputField = Add<TMP_InputField>(body, "InputField").gameObject;
        Add<TextMeshProUGUI>(AddButton(body, "ButtonOK", () => story.PlayerNameChanged(inputField)).transform, "TextOK").text = "OK";
    }

    // What the player sees and taps, for the console host and the tests.

    /// <summary>Runs frames until the screen has not changed for three simulated seconds.</summary>
    public static void WaitForPlayer()
    {
        string last = null;
        float still = 0f;
        for (float t = 0f; t < 30f && still < 3f; t += Player.Step)
        {
            Player.Frame();
            string now = string.Join("\n", Screen());
            still = now == last ? still + Player.Step : 0f;
            last = now;
        }
    }

    /// <summary>What the player sees: texts and sprites of active objects that no animator's Hide state hides, a character's sprites on one line, answers numbered.</summary>
    public static List<string> Screen()
    {
        List<string> lines = new List<string>();
        answersOnScreen = new List<Transform>();
        foreach (Transform root in Roots())
        {
            Collect(root, lines);
        }
        return lines;
    }

    /// <summary>The answers Screen numbered, in its order.</summary>
    public static List<Transform> answersOnScreen = new List<Transform>();

    static IEnumerable<Transform> Roots()
    {
        GameObject canvas = GameObject.Find("Canvas");
        return canvas == null ? new Transform[0] : new[] { canvas.transform };
    }

    static void Collect(Transform t, List<string> lines)
    {
        if (!t.gameObject.activeSelf) return;
        Animator animator = t.GetComponent<Animator>();
        // Unity's Animator has no CurrentState method. Unity exposes the state through
        // GetCurrentAnimatorStateInfo, which identifies it by hash or by IsName checks rather than
        // returning a name.
        if (animator != null && animator.CurrentState().StartsWith("Hide")) return;
        if (t.GetComponent<ChoiceButton>() != null && ChoicesShown(t))
        {
            answersOnScreen.Add(t);
            int number = answersOnScreen.Count;
            List<string> answer = new List<string>();
            foreach (Transform child in t) Collect(child, answer);
            lines.Add("  " + number + ") " + string.Join(" ", answer));
            return;
        }
        string text = t.GetComponent<TextMeshProUGUI>() != null && t.GetComponent<TextMeshProUGUI>().enabled ? t.GetComponent<TextMeshProUGUI>().text :
            t.GetComponent<Text>() != null ? t.GetComponent<Text>().text : string.Empty;
        Image image = t.GetComponent<Image>();
        if (image != null && image.enabled && image.sprite != null) text = "[" + image.sprite.name + "]";
        if (image != null && lines.Count > 0 && lines[lines.Count - 1].StartsWith("[") && text.Length > 0)
        {
            lines[lines.Count - 1] += " " + text;
        }
        else if (text.Length > 0)
        {
            lines.Add(text);
        }
        // Answers are listed in the order of the script: the hierarchy holds them reversed.
        IEnumerable<Transform> children = t.Cast<Transform>();
        if (t.name == "TextChoices") children = children.Reverse();
        foreach (Transform child in children) Collect(child, lines);
    }

    static bool ChoicesShown(Transform answer)
    {
        for (Transform t = answer; t != null; t = t.parent)
        {
            if (t.GetComponent<Animator>() != null && t.GetComponent<Animator>().CurrentState() == "ShowChoices") return true;
        }
        return false;
    }

    static List<Button> Buttons(string name)
    {
        return Roots().SelectMany(r => Hierarchy(r)).Select(t => t.GetComponent<Button>())
            .Where(b => b != null && b.name == name && b.interactable && b.gameObject.activeInHierarchy).ToList();
    }

    static IEnumerable<Transform> Hierarchy(Transform t)
    {
        yield return t;
        foreach (Transform child in t.Cast<Transform>().ToList()) foreach (Transform d in Hierarchy(child)) yield return d;
    }

    /// <summary>Taps the first shown, interactable button of that name; false when there is none.</summary>
    public static bool Click(string name)
    {
        Button button = Buttons(name).FirstOrDefault();
        if (button != null) button.onClick.Invoke();
        return button != null;
    }
}
