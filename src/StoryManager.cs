/*
 * Runs one chapter of a branching story read from an XML document of nested storyItem nodes,
 * drawing the speakers, their text boxes and the answer buttons for choices. Awake loads the
 * chapter for the selected language and restores the saved position and branch path from
 * PlayerPrefs. LoadStoryItem then turns each Background, StoryLine/Narator or Choices node into
 * lines and answers. Each line's '#'-separated action string is sorted by ActionPriorities and
 * either run at once or queued on the parallel actionStack and parameterStack lists.
 * CheckAndExecuteAction drains that queue as blocking actions (background changes, moments,
 * selfies, pop-ups) finish, and SetupCharacter and TypeText then place the speaker and type the
 * text. Player taps go through ShowFullText and answers through HandleResponse; both move along
 * the storyItem lists, enter and leave nested branches, and persist conditions, branch path and
 * position so a reload returns to the same spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Xml;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using System.Linq;

/// <summary>
/// Scene component found through the lazily cached Instance property. Most of its state lives in
/// private fields that the line, action and choice methods below read and write in a fixed order:
/// HandleActions, then SetupCharacter, then TypeText.
/// </summary>
public class StoryManager : MonoBehaviour
{
    //main class variables---------------------------------------------------------------------------
    public ScriptableObjectChapter scriptableObjectChapter;
    /// <summary>
    /// Rebuilt by LoadXML from the chapter number with a two-digit pad: chapter 3 gives "Chapter03"
    /// and chapter 12 gives "Chapter12". In test mode " _en shortened" is appended and the result
    /// names the resource loaded from Resources/shortened.
    /// </summary>
    public static string fileName = "Chapter";
    /// <summary>
    /// Parking parent for every character object, each named "Character_" plus the actor name.
    /// Characters are looked up here by that name and reparented back here when they leave the
    /// stage.
    /// </summary>
    public Transform allCharactersHolder;

    [Space(10)]
    public GameObject leftCharacterHolder;
    public GameObject rightCharacterHolder;
    public GameObject middleCharacterHolder;

    [Space(10)]
    public TextMeshProUGUI leftCharacterText; //text holder position
    public TextMeshProUGUI rightCharacterText; //text holder position
    public TextMeshProUGUI middleCharacterText; //text holder position

    [Space(10)]
    public TextMeshProUGUI leftCharacterNameHolder;
    public TextMeshProUGUI rightCharacterNameHolder;
    public TextMeshProUGUI middleCharacterNameHolder;

    [Space(10)]
    public Transform leftCharacterChoicesHolder;
    public Transform rightCharacterChoicesHolder;
    public Transform middleCharacterChoicesHolder;

    [Space(10)]
    public Transform leftCharacterChoicesHolderImageOnly;
    public Transform rightCharacterChoicesHolderImageOnly;
    public Transform middleCharacterChoicesHolderImageOnly;

    [Space(10)]
    public TextMeshProUGUI leftCharacterCloudText; //text holder position
    public TextMeshProUGUI rightCharacterCloudText;

    [Space(10)]
    [HideInInspector] public int lastMessageType_left = -1;
    [HideInInspector] public int lastMessageType_right = -1;
    /// <summary>
    /// Multiplier on Time.deltaTime for the wait after each visible character, so at 60 fps each
    /// letter takes about 3 × 0.0167 ≈ 0.05 s.
    /// </summary>
    private float typingTextDuration=3.0f;

    //story line variables---------------------------------------------------------------------------
    public XmlDocument xml = new XmlDocument();
    /// <summary>
    /// Position among the sibling storyItem nodes at the deepest nesting level. It always equals
    /// the last entry of currentStoryItemIndexList while the story runs.
    /// </summary>
    [HideInInspector] public int currentStoryItemIndex = 0; //story item index-->starts from 0
    /// <summary>
    /// Index of the next line to show within the current item. TypeText increments it after
    /// finishing a line, so for a Choices item a value of 1 means the question has been typed and
    /// the answers can open.
    /// </summary>
    [HideInInspector] public int currentStoryLineIndex = 0; //lines index-->starts from 0
    [HideInInspector] public string currentStoryItemType; //story line or choices
    /// <summary>
    /// One sibling index per nesting level, outermost first. HandleResponse pushes a 0 when a
    /// branch is entered, and ShowFullText and SkipStoryItem pop an entry when a branch runs out.
    /// </summary>
    [HideInInspector] public List<int> currentStoryItemIndexList = new List<int>(); //story items nested in choices
    /// <summary>
    /// Node at each nesting level, parallel to currentStoryItemIndexList. The last entry is the
    /// current storyItem, and its ParentNode is where the next sibling is looked up by index.
    /// </summary>
    [HideInInspector] public List<XmlNode> currentStoryItemNodeList = new List<XmlNode>(); //story items nested in choices
    public StoryLine currentStoryLineItem;
    public Choices currentChoicesItem;
    /// <summary>
    /// Set by a tap while TypeText is still typing. TypeText then stops revealing letters, writes
    /// the whole line and clears it again.
    /// </summary>
    public bool showFullMessage;
    /// <summary>
    /// Set by TypeText when a line is complete, and by SelfieDone. ShowFullText acts on a tap only
    /// while it is true and clears it at once, so a double tap can't skip two lines.
    /// </summary>
    public bool canTapToContinue;
    private bool shouldAnimateMessageType = true;
    private bool shouldAnimateCharacter = true;
    private bool firstAppearanceOfAnyCharacter = true;
    private bool firstLoad = true;
    /// <summary>
    /// Reused list of lines for the current StoryLine item. currentStoryLineItem keeps a reference
    /// to this same object, so clearing it also empties the current lines.
    /// </summary>
    private List<Line> temporaryStoryLines;
    private List<string> temporaryActions;
    private List<Answer> temporaryAnswers;
    public List<StoryCharacter> listOfCharacters;
    /// <summary>
    /// Character object currently on stage. Besides the story actors it can hold the special SMS,
    /// Call, Clock, Calendar and Narator objects.
    /// </summary>
    [HideInInspector] public Transform activeCharacter = null;
    /// <summary>
    /// Set by the Thinking action, which runs before SetupCharacter, so that line uses the thought
    /// cloud and no talking layer. ShowNextLine clears it at the start of the next line.
    /// </summary>
    private bool activeCharacterIsThinking;
    /// <summary>
    /// Set by actions that pick activeCharacter themselves (SMS, phone, clock, calendar, selfie).
    /// While it is true, SetupCharacter keeps that object instead of looking up the line's actor.
    /// SetupCharacter clears it at its end.
    /// </summary>
    private bool characterSetWithAction;
    /// <summary>
    /// Text shown in place of the speaker's name while the HideName action is active.
    /// </summary>
    string hiddenName = "???????";

    //response variables------------------------------------------------------------------------------
    int prioritiesStackLastValue = -1;
    /// <summary>
    /// Raised by actions that play a blocking animation or pop-up, such as background change,
    /// moments, selfie and the name pop-up. SelfieDone lowers it again in this class.
    /// </summary>
    [HideInInspector] public bool animationForActionIsActive = false;
    /// <summary>
    /// True while the SMS phone object is on stage. HandleActions clears it when a later line has
    /// no Sms or HiddenSms action and no response is being handled.
    /// </summary>
    private bool smsActive = false;
    [HideInInspector] public bool momentActive = false;
    /// <summary>
    /// Set when an SMS first arrives. The next tap in ShowFullText only opens the message and
    /// resumes the queued actions instead of moving the story on.
    /// </summary>
    private bool mustClickToContinueActivity = false;
    private bool textObjectOverridenWithAction;
    private bool animateCharacterSMS;
    /// <summary>
    /// Opening animation still owed by the phone object: 1 plays IncomingSMS (Sms, HiddenSms) and 2
    /// plays WriteSMS (SmsMe). SetupCharacter plays it once and resets the value to 0.
    /// </summary>
    private int firstSMStype = 0;
    /// <summary>
    /// Line or question currently being presented. Queued action delegates take only a string
    /// parameter, so they read the line's actor, emotion and text from here.
    /// </summary>
    private Line temporaryLineForVariousPurposes;
    /// <summary>
    /// In ping-pong mode the first placement uses the position passed to SetupCharacter (the saved
    /// one on first load) instead of flipping sides.
    /// </summary>
    bool dontChangeCharacterPositionFirstTime = true;
    private int phoneCallActive = 0; //0: nothing, 1: ringing or calling, 2: talking
    /// <summary>
    /// Set after the stage was cleared by a background change, moment or selfie. The next
    /// SetupCharacter replays "Show" and turns the character's body back on even if the same actor
    /// keeps speaking.
    /// </summary>
    private bool animateCharacterOverride;
    /// <summary>
    /// Set when a line with empty text showed only the tap button. The next line with text then
    /// plays "ShowText" so the box comes back.
    /// </summary>
    private bool animateMessageOverride;
    public GameObject choiceAnswerPrefab;
    public GameObject choiceAnswerWithThumbPrefab;
    public GameObject choiceQuestionPrefab;
    public GameObject choiceQuestionForThumbsPrefab;
    public Animator transparentBackgroundAnimator;
    public int selectedChoiceResponseID = -1;
    /// <summary>
    /// Static and reset here after each answer. While it is true, HandleActions leaves SMS and
    /// phone mode running even if the answer's action string doesn't mention them.
    /// </summary>
    public static bool responseSelected = false;
    public static bool cannotClickAgainOnResponse = false;
    private List<int> listOfIndexesForNestedChoices = new List<int>();
    /// <summary>
    /// Blocks taps in ShowFullText while a new emotion is being applied. It is cleared through
    /// FinishWaitForEmotion or when no emotion change is needed.
    /// </summary>
    private bool waitForEmotion;
    /// <summary>
    /// Set when another SMS line arrives while the phone is already open. Typing then waits until
    /// SetupSMSparams fills in the name and thumbnail and starts it.
    /// </summary>
    private bool waitForAnimateSMStexting;
    private bool activeCharacterHideName;
    /// <summary>
    /// Set by HiddenSms so that the next Sms or SmsMe action turns the hidden-thumbnail overlay off
    /// again.
    /// </summary>
    private bool hiddenSMSactive;
    /// <summary>
    /// Set when the same speaker gets a line with empty text, so the following line with text for
    /// that speaker plays "ShowText" again.
    /// </summary>
    private bool forceShowTextAfterEmptyLine;
    /// <summary>
    /// Both flags last for one line: SetupCharacter reads them to hide the character's body (or,
    /// for InvisibleActor, show the second child instead) and then clears them.
    /// </summary>
    private bool hideActorActive;
    private bool invisibleActorActive;

    //action variables---------------------------------------------------------------------------------
    private enum ActionPriorities { MomentEnd, StopSound, ParticleStop, Memory, ChangeBg, ChangePlayerName, Selfie, MomentStart, MomentPlayAnimation, HideName, Sms, PhoneCall, NotPriority };
    /// <summary>
    /// Single signature for every queued action, so all of them fit in actionStack with their
    /// argument kept at the same index in parameterStack.
    /// </summary>
    delegate void ActionDelegate(string parameter = "");

    /// <summary>
    /// Holds TypeTextAction when typing must wait for a tap (SMS opening) or for the SMS animation.
    /// ShowNextLineAfterAction sets it to null when typing starts at once.
    /// </summary>
    ActionDelegate doAction;
    /// <summary>
    /// Parallel queues: parameterStack[i] is the argument for actionStack[i]. Every add and every
    /// RemoveAt is paired so the two stay aligned.
    /// </summary>
    List<ActionDelegate> actionStack = new List<ActionDelegate>();
    List<string> parameterStack = new List<string>();

    /// <summary>
    /// Priorities of the blocking actions in the current line, in the order they were recorded. A
    /// non-empty list makes ShowNextLine queue the line display behind them.
    /// </summary>
    private List<int> stackOfPriorities = new List<int>();

    //positioning and text variables------------------------------------------------------------------
    private Positions characterPosition;
    enum Positions { Left, Right, Middle };
    /// <summary>
    /// Slot the active character is parented to. Stage-clearing actions set it to null after
    /// playing "Hide" so the hide animation isn't played twice.
    /// </summary>
    Transform objectForCharacterPosition;
    /// <summary>
    /// Holder the answer buttons are built into. SetupCharacter sets it only for Choices items,
    /// choosing the text or image-only holder of the speaker's side.
    /// </summary>
    Transform activeChoiceHolder;
    TextMeshProUGUI textForActiveCharacter;
    TextMeshProUGUI nameForActiveCharacter;
    /// <summary>
    /// Wait before the first item is loaded. Awake picks 0.25 s for a fresh start at item 0 and 1.0
    /// s when resuming.
    /// </summary>
    private float initialDelay = 0.0f;
    /// <summary>
    /// Conditions from every unlocked chapter minus the cleared ones. Story items and answers are
    /// checked against this list.
    /// </summary>
    public List<string> listOfConditionsGlobal = new List<string>();
    public List<string> listOfConditionsCurrentChapter = new List<string>();
    public List<string> listOfClearedConditions = new List<string>();
    public GameObject tutorialHolder;
    /// <summary>
    /// Player-chosen name. It replaces "****" in typed text and is shown as the name of the actor
    /// "Me".
    /// </summary>
    public static string mainActorCustomName;
    /// <summary>
    /// Raised when a Background item loads and lowered when the next StoryLine or Choices item
    /// loads.
    /// </summary>
    public static bool placeForInterstitial;

    private static StoryManager instance;

    /// <summary>
    /// Returns the cached instance, searching the scene with FindObjectOfType on first use or after
    /// the cached object is gone.
    /// </summary>
    public static StoryManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(StoryManager)) as StoryManager;
            }
            return instance;
        }
    }

    /// <summary>
    /// Resets static and list state, then loads the chapter and saved progress. If LoadXML rejects
    /// the saved position, all chapter progress is deleted and Awake runs again from the start. It
    /// then schedules the first item, restores grayscale for an active memory, caches the pop-ups
    /// and lays out the top bar around the ad banner.
    /// </summary>
    void Awake()
    {
        // Copies the chapter's display flags into GlobalVariables before anything reads them.
        RefreshGlobalVariables();
        // The name the player chose in the name popup; "Me" until then.
        mainActorCustomName = PlayerPrefs.GetString("CustomPlayerName", "Me");
        placeForInterstitial = false;
        // These lists are recreated because Awake can run a second time after a reset, and LoadXML
        // appends to them.
        currentStoryItemIndexList = new List<int>();
        currentStoryItemNodeList = new List<XmlNode>();
        actionStack = new List<ActionDelegate>();
        stackOfPriorities = new List<int>();
        parameterStack = new List<string>();

        if (!LoadXML())
        {
            ResetChapterProgress();
            Awake();
            return;
        }

        showFullMessage = false;
        canTapToContinue = false;
        responseSelected = false;
        cannotClickAgainOnResponse = false;
        lastMessageType_left = lastMessageType_right = -1;
        selectedChoiceResponseID = -1;
        temporaryStoryLines = new List<Line>();
        GlobalVariables.sceneToLoad = string.Empty;
        BackgroundHandler.Instance.TransitionOFFWithoutEffects();

        if (currentStoryItemIndex == 0 && currentStoryLineIndex == 0 && currentStoryItemIndexList.Count < 2)
        {
            initialDelay = 0.25f;
        }
        else
        {
            initialDelay = 1.0f;
        }
        StartCoroutine(LoadFirstStoryItem(initialDelay));
        RefreshTexts();

        // Grayscale for a memory sequence is kept in PlayerPrefs, so a reload in the middle of a
        // memory shows it grey again.
        if (PlayerPrefs.HasKey("MemoryActive") && Camera.main.GetComponent<Grayscale>() != null)
        {
            Camera.main.GetComponent<Grayscale>().enabled = true;
        }

        // Pop-ups and MenuManager are found relative to this object's parent, so the scene must
        // keep the "PopUps/PopUpDialog" and "PopUps/PopUpMessage" paths.
        popupDialog = transform.parent.Find("PopUps/PopUpDialog");
        popupMessage = transform.parent.Find("PopUps/PopUpMessage");
        menuManager = transform.parent.GetComponent<MenuManager>();

        // Moves the top interface below the banner if one is showing now, then asks for the banner
        // again 0.75 s later.
        RegulateInterfaceHeight(AdsManager.bannerShowing);
        StartCoroutine(ShowBannerAgain());
    }

    IEnumerator ShowBannerAgain()
    {
        yield return new WaitForSeconds(0.75f);
        AdsManager.Instance.ShowBanner();
    }

    /// <summary>
    /// Deletes the saved position, background, branch path, memory, moment, loop-sound and
    /// loop-particle state for the chapter. It also deletes the stored conditions of this chapter
    /// and of every later unlocked one, and flags StoryCharacter to drop saved dress-up.
    /// </summary>
    void ResetChapterProgress()
    {
        PlayerPrefs.DeleteKey("CurrentStoryItemIndex");
        PlayerPrefs.DeleteKey("CurrentStoryLineIndex");
        PlayerPrefs.DeleteKey("CurrentCharacterPosition");
        PlayerPrefs.DeleteKey("CurrentBG");

        if (PlayerPrefs.HasKey("ResponseArray"))
        {
            PlayerPrefs.DeleteKey("ResponseArray");
        }
        if (PlayerPrefs.HasKey("NestedChoiceIndexArray"))
        {
            PlayerPrefs.DeleteKey("NestedChoiceIndexArray");
        }
        if (PlayerPrefs.HasKey("MemoryActive"))
        {
            PlayerPrefs.DeleteKey("MemoryActive");
        }

        if (PlayerPrefs.HasKey("ActiveStaticMoments"))
        {
            PlayerPrefs.DeleteKey("ActiveStaticMoments");
        }
        if (PlayerPrefs.HasKey("ActiveAnimatedMoments"))
        {
            PlayerPrefs.DeleteKey("ActiveAnimatedMoments");
        }
        if (PlayerPrefs.HasKey("AnimatedMomentStates"))
        {
            PlayerPrefs.DeleteKey("AnimatedMomentStates");
        }
        if (PlayerPrefs.HasKey("ActiveLoopSounds"))
        {
            PlayerPrefs.DeleteKey("ActiveLoopSounds");
        }
        if (PlayerPrefs.HasKey("ActiveLoopParticles"))
        {
            PlayerPrefs.DeleteKey("ActiveLoopParticles");
        }
        PlayerPrefs.Save();

        // Only chapters from the current one up to the last unlocked are cleared. For example,
        // current 3 and last unlocked 5 deletes Conditions_Chapter3, 4 and 5 but keeps 1 and 2.
        for (int i = GlobalVariables.currentChapterSelected; i <= GlobalVariables.lastUnlockedChapter; ++i)
        {
            if (PlayerPrefs.HasKey("Conditions_Chapter" + i))
            {
                PlayerPrefs.DeleteKey("Conditions_Chapter" + i);
            }
        }
        StoryCharacter.deleteDressUpDueToResetProgress = true;
    }

    /// <summary>
    /// Chapter-specific switches: whether the narrator has a visible body, whether speakers
    /// alternate sides, which character rig is used and whether clothes and hair choices show
    /// thumbnails.
    /// </summary>
    void RefreshGlobalVariables()
    {
        GlobalVariables.naratorHasNoCharacter = scriptableObjectChapter.scriptableObj.naratorHasNoCharacter;
        GlobalVariables.pingPongCharacterPositions = scriptableObjectChapter.scriptableObj.pingPongCharacterPositions;
        GlobalVariables.characterTypeIsAnima2D = scriptableObjectChapter.scriptableObj.characterTypeIsAnima2D;
        GlobalVariables.thumbsForClothesAndHair = scriptableObjectChapter.scriptableObj.thumbsForClothesAndHair;
    }

    /// <summary>
    /// For every actor listed in the chapter's thumbnails, puts outfit 0 and hair 0 on the simple
    /// 2D rig and removes the saved glasses-off flag. LoadFirstStoryItem calls it only when the
    /// chapter starts from the very beginning.
    /// </summary>
    void DressUpAllCharactersToDefault()
    {
        for (int i = 0; i < scriptableObjectChapter.scriptableObj.characterThumbnails.Length; ++i)
        {
            allCharactersHolder.Find("Character_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName).
                GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(0);
            allCharactersHolder.Find("Character_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName).
                GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(0);

            if (PlayerPrefs.HasKey("GlassesOff_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName))
            {
                PlayerPrefs.DeleteKey("GlassesOff_" + scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName);
            }
        }
    }

    /// <summary>
    /// Restores the saved item, line and side, redraws the saved background, and rebuilds the
    /// condition lists from every unlocked chapter's '#'-joined PlayerPrefs string. For example,
    /// Chapter1 "A#B" and Chapter2 "B#C" with ClearedConditions "A" leave the global list as B, C.
    /// </summary>
    void LoadProgress()
    {
        listOfConditionsGlobal = new List<string>();
        listOfConditionsCurrentChapter = new List<string>();

        // Item, line and position are saved together by SavePrefsStoryItem, so the item key is
        // enough to tell whether the other two exist.
        if (PlayerPrefs.HasKey("CurrentStoryItemIndex"))
        {
            currentStoryItemIndex = PlayerPrefs.GetInt("CurrentStoryItemIndex");
            currentStoryLineIndex = PlayerPrefs.GetInt("CurrentStoryLineIndex");
            characterPosition = (Positions)PlayerPrefs.GetInt("CurrentCharacterPosition");
            initialDelay = 0.75f;
        }
        else
        {
            currentStoryItemIndex = 0;
            currentStoryLineIndex = 0;
        }

        if (PlayerPrefs.HasKey("CurrentBG"))
        {
            BackgroundHandler.Instance.currentBgName = PlayerPrefs.GetString("CurrentBG");
            BackgroundHandler.Instance.SetBackground();
        }

        // Duplicates across chapters are added once. The current chapter's own conditions also go
        // to a second list, because AddCondition and RemoveCondition rewrite only that chapter's
        // key.
        for (int i = 1; i <= GlobalVariables.lastUnlockedChapter; ++i)
        {
            if (PlayerPrefs.HasKey("Conditions_Chapter" + i))
            {
                string[] tempConditions = PlayerPrefs.GetString("Conditions_Chapter" + i).Split('#');
                for (int c = 0; c < tempConditions.Length; c++)
                {
                    if (!listOfConditionsGlobal.Contains(tempConditions[c]))
                    {
                        listOfConditionsGlobal.Add(tempConditions[c]);
                    }
                    if (i == GlobalVariables.currentChapterSelected &&
                        !listOfConditionsCurrentChapter.Contains(tempConditions[c]))
                    {
                        listOfConditionsCurrentChapter.Add(tempConditions[c]);
                    }
                }
            }
        }
        // Conditions in ClearedConditions are removed from the global set even if an earlier
        // chapter saved them. The list is kept, as it is saved whole on each change.
        if (PlayerPrefs.HasKey("ClearedConditions"))
        {
            string[] tempConditions = PlayerPrefs.GetString("ClearedConditions").Split('#');
            // The whole cleared list is kept so AddCondition and RemoveCondition can write it back
            // in full.
            listOfClearedConditions = new List<string>(tempConditions);
            for (int i = 0; i < tempConditions.Length; i++)
            {
                if (listOfConditionsGlobal.Contains(tempConditions[i]))
                {
                    listOfConditionsGlobal.Remove(tempConditions[i]);
                }
            }
        }
    }

    /// <summary>
    /// Writes the position at the current nesting level only. The path into nested branches is kept
    /// separately in ResponseArray and NestedChoiceIndexArray.
    /// </summary>
    void SavePrefsStoryItem()
    {
        PlayerPrefs.SetInt("CurrentStoryItemIndex", currentStoryItemIndex);
        PlayerPrefs.SetInt("CurrentStoryLineIndex", currentStoryLineIndex);
        PlayerPrefs.SetInt("CurrentCharacterPosition", (int)characterPosition);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Appends one nesting step to two parallel '#'-joined lists: the chosen response and the outer
    /// item index where the choice was. For example, answer 2 at item 5 stores "2" and "5"; a later
    /// nested answer 1 at item 3 makes them "2#1" and "5#3".
    /// </summary>
    void SaveNestedNodeResponse(int responseID, int majorStoryItemIndex)
    {
        string responseArray;
        string indexArray;
        if (PlayerPrefs.HasKey("ResponseArray"))
        {
            responseArray = PlayerPrefs.GetString("ResponseArray")+ "#" + responseID;
            indexArray = PlayerPrefs.GetString("NestedChoiceIndexArray") + "#" + majorStoryItemIndex;
        }
        else
        {
            responseArray = responseID.ToString();
            indexArray = majorStoryItemIndex.ToString();
        }
        PlayerPrefs.SetString("ResponseArray", responseArray);
        PlayerPrefs.SetString("NestedChoiceIndexArray", indexArray);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Drops the last entry from both lists, for example "2#1" and "5#3" become "2" and "5". When
    /// only one entry is left, both keys are deleted, which marks the top level again.
    /// </summary>
    void RemoveLastNestedNodeResponse()
    {
        if (PlayerPrefs.HasKey("ResponseArray"))
        {
            string[] arrayResponse = PlayerPrefs.GetString("ResponseArray").Split('#');
            string[] arrayIndex = PlayerPrefs.GetString("NestedChoiceIndexArray").Split('#');
            if (arrayResponse.Length == 1)
            {
                PlayerPrefs.DeleteKey("ResponseArray");
                PlayerPrefs.DeleteKey("NestedChoiceIndexArray");
                PlayerPrefs.Save();
            }
            else
            {
                string response = arrayResponse[0];
                string index = arrayIndex[0];
                // The loop stops before the last index, so every entry but the last is joined
                // back.
                for (int i = 1; i < arrayResponse.Length - 1; ++i)
                {
                    response = response + "#" + arrayResponse[i];
                    index = index + "#" + arrayIndex[i];
                }
                PlayerPrefs.SetString("ResponseArray", response);
                PlayerPrefs.SetString("NestedChoiceIndexArray", index);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Looks for the chapter XML by language through the chapter asset first, then through the
    /// fixed per-language fields, and falls back to English when the language is unknown or has no
    /// file.
    /// </summary>
    TextAsset GetChapter()
    {
        TextAsset chapter = scriptableObjectChapter.scriptableObj.FindChapterXML(LanguageManager.selectedLanguage);
        if (chapter != null)
        {
            return chapter;
        }

        switch (LanguageManager.selectedLanguage)
        {
            case "en":chapter = scriptableObjectChapter.scriptableObj.chapter_en; break;
            case "br":chapter = scriptableObjectChapter.scriptableObj.chapter_br;break;
            case "de":chapter = scriptableObjectChapter.scriptableObj.chapter_de;break;
            case "es":chapter = scriptableObjectChapter.scriptableObj.chapter_es;break;
            case "fr":chapter = scriptableObjectChapter.scriptableObj.chapter_fr;break;
            case "id":chapter = scriptableObjectChapter.scriptableObj.chapter_id;break;
            case "it":chapter = scriptableObjectChapter.scriptableObj.chapter_it;break;
            case "pt":chapter = scriptableObjectChapter.scriptableObj.chapter_pt;break;
            case "ru":chapter = scriptableObjectChapter.scriptableObj.chapter_ru;break;
            case "sr":chapter = scriptableObjectChapter.scriptableObj.chapter_sr;break;
            case "tr":chapter = scriptableObjectChapter.scriptableObj.chapter_tr;break;
            default:chapter = scriptableObjectChapter.scriptableObj.chapter_en;break;
        }
        // if the chapter is not present in the current language then we get english version no matter what!
        if (chapter == null)
        {
            chapter = scriptableObjectChapter.scriptableObj.chapter_en;
        }
        return chapter;
    }

    /// <summary>
    /// Chooses the chapter text, parses it, restores progress and rebuilds the nesting path to the
    /// saved item. It returns false when the saved item is missing or has no line at the saved line
    /// index, so Awake can reset progress. On success it also reads the actor names and their
    /// translations.
    /// </summary>
    bool LoadXML()
    {
        TextAsset chapter=null;
        // Test mode prefers a shortened chapter from Resources and falls back to the normal
        // language lookup when it isn't there.
        if (GlobalVariables._TestMode) //testing mode
        {
            fileName = GlobalVariables.currentChapterSelected >= 10 ? "Chapter" + GlobalVariables.currentChapterSelected + "_en shortened" :
                "Chapter0" + GlobalVariables.currentChapterSelected + "_en shortened";

            chapter = Resources.Load("shortened/" + fileName) as TextAsset;
            if (chapter == null)
            {
                chapter = GetChapter();
            }
           
        }
        else //normal mode
        {
            fileName = GlobalVariables.currentChapterSelected >= 10 ? "Chapter" + GlobalVariables.currentChapterSelected :
                 "Chapter0" + GlobalVariables.currentChapterSelected;

            chapter = GetChapter();
        }


        // LoadProgress runs after the XML is parsed because the nesting rebuild below needs both
        // the document and the restored currentStoryItemIndex.
        xml = new XmlDocument();
        xml.LoadXml(chapter.text);
        LoadProgress();

        listOfIndexesForNestedChoices = new List<int>();
        // Rebuilds the node path from the saved branch lists. With NestedChoiceIndexArray "5#3",
        // ResponseArray "2#1" and currentStoryItemIndex 4, the index list becomes 5, 3, 4. The
        // nodes are: root item 5, then storyItem 2 of it and its storyItem 3, then storyItem 1 of
        // that and its storyItem 4.
        if (PlayerPrefs.HasKey("ResponseArray"))
        {
            int startingValue = int.Parse(PlayerPrefs.GetString("NestedChoiceIndexArray").Split('#')[0]);
            currentStoryItemIndexList.Add(startingValue);
            currentStoryItemNodeList.Add(xml.SelectNodes("xml/storyItem").Item(startingValue));
            string[] arrayResponse = PlayerPrefs.GetString("ResponseArray").Split('#');
            string[] arrayIndex = PlayerPrefs.GetString("NestedChoiceIndexArray").Split('#');
            for (int i = 0; i < arrayResponse.Length; i++)
            {
                // Each level starts at the outer index recorded for the next step; the deepest
                // level uses the saved current item index instead.
                int startingIndexValue = i == arrayResponse.Length - 1 ? currentStoryItemIndex : int.Parse(arrayIndex[i + 1]);
                currentStoryItemNodeList.Add(currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].SelectNodes("storyItem").Item(int.Parse(arrayResponse[i])).
                    SelectNodes("storyItem").Item(startingIndexValue));
                currentStoryItemIndexList.Add(startingIndexValue);
            }
        }
        else
        {
            currentStoryItemIndexList.Add(currentStoryItemIndex);
            currentStoryItemNodeList.Add(xml.SelectNodes("xml/storyItem").Item(currentStoryItemIndex));
        }

        // A node is missing when the saved index is past the end of its siblings; too few child
        // lines means the saved line index points past the item's lines.
        if (currentStoryItemNodeList[currentStoryItemNodeList.Count - 1] != null)
        {
            if (currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ChildNodes.Count <= currentStoryLineIndex)
            {
                Debug.Log("MANJE LINEOVA NEGO STO IMA, TREBA RESET");
                return false;
            }
        }
        else
        {
            Debug.Log("JESTE NULL, TREBA RESET");
            return false;
        }

        //load character data from xml----------------------------------------------------------------
        string namesString = xml.SelectSingleNode("xml/characters_en").InnerText;
        // Entries are comma-separated and each may carry '#'-separated extras; only the part
        // before the first '#' is kept. For example "Anna#x,Me" gives the names Anna and Me.
        string[] tempArray = namesString.Split(',');

        actorNames = new string[tempArray.Length];
        for (int i = 0; i < tempArray.Length; ++i)
        {
            actorNames[i] = tempArray[i].Split('#')[0];
        }
        // Translations are matched to actorNames by position, so both XML lists must keep the same
        // order and count.
        string translationsString = xml.SelectSingleNode("xml/characters_Translation").InnerText;
        actorTranslations = translationsString.Split(',');

        return true;
    }

    private string[] actorNames;
    private string[] actorTranslations;

    /// <summary>
    /// Linear search over the English actor names. It returns -1 when absent, and callers then show
    /// the raw actor name instead of a translation.
    /// </summary>
    int GetIndexOfActorName(string actorName)
    {
        for (int i = 0; i < actorNames.Length; ++i)
        {
            if (actorName.Equals(actorNames[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Waits, then loads the saved item. A Background item waits only 0.2 s; other items wait the
    /// delay chosen in Awake.
    /// </summary>
    IEnumerator LoadFirstStoryItem(float initialDelay)
    {
        if (currentStoryItemIndex == 0 && currentStoryLineIndex == 0 && !PlayerPrefs.HasKey("ResponseArray"))
        {
            DressUpAllCharactersToDefault();
        }

        // The current node's parent holds the siblings, so the item is fetched by index at the
        // current nesting level.
        XmlNode currentStoryItemNode = currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").
            Item(currentStoryItemIndex);

        if (currentStoryItemNode.Attributes["type"].Value.Equals("Background"))
        {
            yield return new WaitForSeconds(0.2f);
        }
        else
        {
            yield return new WaitForSeconds(initialDelay);
        }
        LoadStoryItem(currentStoryItemIndex);
    }

    /// <summary>
    /// Loads the sibling at storyItemIndex as the current node and dispatches on its "type"
    /// attribute. A Background item changes the scene, StoryLine and Narator items collect lines
    /// and show the first one, and Choices items build the question and answers and show the
    /// question. Items whose condition isn't met are skipped, and the position is saved at the end.
    /// </summary>
    public void LoadStoryItem(int storyItemIndex)
    {
        if (!firstLoad)
        {
            currentStoryLineIndex = 0;
        }

        // This also empties currentStoryLineItem.lines, which refers to the same list object.
        if (temporaryStoryLines.Count > 0)
        {
            temporaryStoryLines.Clear();
        }

        // The last node entry is replaced, not pushed, so the nesting depth stays the same when
        // moving to a sibling.
        XmlNode currentStoryItemNode = currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").
            Item(storyItemIndex);
        currentStoryItemNodeList[currentStoryItemNodeList.Count - 1] = currentStoryItemNode;
        //-------

        //i ovde vrsiti proveru da li staje potreban uslov iz xml-a
        if (currentStoryItemNode.Attributes["condition"] != null)
        {
            // Several conditions joined with '#' must all be present. The first missing one skips
            // the item through SkipStoryItem, which loads the next sibling, so this method returns
            // without saving.
            if (currentStoryItemNode.Attributes["condition"].Value.Contains("#"))
            {
                string[] tempArray = currentStoryItemNode.Attributes["condition"].Value.Split('#');
                for (int i = 0; i < tempArray.Length; ++i)
                {
                    if (!listOfConditionsGlobal.Contains(tempArray[i]))
                    {
                        SkipStoryItem();
                        return;
                    }
                }
            }
            else
            {
                if (!listOfConditionsGlobal.Contains(currentStoryItemNode.Attributes["condition"].Value))
                {
                    SkipStoryItem();
                    return;
                }
            }
        }
        //-------

        if (currentStoryItemNode.Attributes["type"].Value.Equals("Background"))
        {
            // The background name is the item's first child text. It is saved at once so a reload
            // redraws it.
            BackgroundHandler.Instance.currentBgName = currentStoryItemNode.ChildNodes.Item(0).Value;
            PlayerPrefs.SetString("CurrentBG", BackgroundHandler.Instance.currentBgName);
            PlayerPrefs.Save();
            BackgroundHandler.Instance.bgManager.scriptableObj.backgroundEffects = ChapterManager.BgEffects.LeftToRight; //setup transition effect
            // On the first load the background is set with no transition; later it transitions in
            // and the stage is cleared.
            if (firstLoad)
            {
                placeForInterstitial = true;
                BackgroundHandler.Instance.FindAndSetBackground(0.0f);
            }
            else
            {
                // Clears the stage: hides the text box and the character slot, forgets the slot
                // and text box, and makes the next speaker animate in from scratch.
                placeForInterstitial = true;
                BackgroundHandler.Instance.TransitionON();
                if (textForActiveCharacter != null && !textForActiveCharacter.text.Equals(string.Empty))
                {
                    if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                    {
                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                    }
                }

                if (objectForCharacterPosition != null)
                {
                    objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0f);
                    objectForCharacterPosition = null;
                }

                animateCharacterOverride = true;
                lastMessageType_left = lastMessageType_right = -1;
                textForActiveCharacter = null;
            }
        }
        else if (currentStoryItemNode.Attributes["type"].Value.Equals("StoryLine") ||
            currentStoryItemNode.Attributes["type"].Value.Equals("Narator")) //setup story line
        {
            // A line-bearing item follows the background, so the marker set for Background items
            // is dropped.
            if (placeForInterstitial)
            {
                placeForInterstitial = false;
            }
            currentStoryItemType = "StoryLine";
            int childCount = currentStoryItemNode.ChildNodes.Count;
            for (int i = 0; i < childCount; ++i)
            {
                XmlNode tempNode = currentStoryItemNode.ChildNodes.Item(i);
                Line tempLine;
                if (tempNode.Attributes["action"] != null)
                {
                    // Escaped angle brackets are turned back into '<' and '>' so TextMeshPro
                    // rich-text tags work; TypeText treats everything between them as one
                    // invisible chunk.
                    tempLine = new Line(tempNode.Attributes["actor"].Value, tempNode.Attributes["emotion"].Value,
                        tempNode.InnerXml.Replace("&lt;", "<").Replace("&gt;", ">"), tempNode.Attributes["action"].Value);
                }
                else
                {
                    tempLine = new Line(tempNode.Attributes["actor"].Value, tempNode.Attributes["emotion"].Value,
                        tempNode.InnerXml.Replace("&lt;", "<").Replace("&gt;", ">"));
                }
                temporaryStoryLines.Add(tempLine);
            }

            // The StoryLine wrapper is created once and then only given the list, which is the
            // same temporaryStoryLines object each time.
            if (currentStoryLineItem == null)
            {
                currentStoryLineItem = new StoryLine(temporaryStoryLines);
            }
            else
            {
                currentStoryLineItem.AssignNewList(temporaryStoryLines);
            }
            // Starts from currentStoryLineIndex, which is non-zero only when resuming in the
            // middle of an item.
            temporaryLineForVariousPurposes = currentStoryLineItem.lines[currentStoryLineIndex];
            ShowNextLine(currentStoryLineItem.lines[currentStoryLineIndex]);
        }
        else if (currentStoryItemNode.Attributes["type"].Value.Equals("Choices")) //setup choices
        {
            // As for story lines, a choice following a Background item drops the marker.
            if (placeForInterstitial)
            {
                placeForInterstitial = false;
            }
            // The first child node is the question and the "answer" children are the options. The
            // question's InnerXml is used without the bracket unescaping applied to story lines.
            currentStoryItemType = "Choices";

            //question--------------------------------------------
            XmlNode tempStoryItem = currentStoryItemNode.ChildNodes.Item(0);
            Line question;
            if (tempStoryItem.Attributes["action"] != null)
            {
                question = new Line(tempStoryItem.Attributes["actor"].Value, tempStoryItem.Attributes["emotion"].Value, tempStoryItem.InnerXml,
                    tempStoryItem.Attributes["action"].Value);
            }
            else
            {
                question = new Line(tempStoryItem.Attributes["actor"].Value, tempStoryItem.Attributes["emotion"].Value, tempStoryItem.InnerXml);
            }

            //answers--------------------------------------------
            if (temporaryAnswers == null)
            {
                temporaryAnswers = new List<Answer>();
            }
            else
            {
                temporaryAnswers.Clear();
            }
            // Answers are rebuilt into one reused list and given to currentChoicesItem by
            // reference.
            XmlNodeList tempNodeList = currentStoryItemNode.SelectNodes("answer");
            int tempCount = tempNodeList.Count;
            for (int i = 0; i < tempCount; ++i)
            {
                XmlNode tempAnswerNode = tempNodeList.Item(i);
                Sprite tempThumbnail = null;
                // A thumbnail is looked up only when the attribute is present and not empty.
                if (tempAnswerNode.Attributes["thumbnail"] != null && !tempAnswerNode.Attributes["thumbnail"].Value.Equals(string.Empty))
                {
                    tempThumbnail = scriptableObjectChapter.scriptableObj.FindAnswerThumbnail(tempAnswerNode.Attributes["thumbnail"].Value);
                }
                // lockedType is "type#value", for example "condition#X" gives lockedType
                // "condition" and lockedTypeValue "X". Without the attribute the answer is "free".
                Answer tempAnswer = new Answer(int.Parse(tempAnswerNode.Attributes["idResponse"].Value), tempAnswerNode.InnerXml,
                    tempAnswerNode.Attributes["thumbnail"] == null ? null : tempThumbnail,
                    tempAnswerNode.Attributes["action"] == null ? string.Empty : tempAnswerNode.Attributes["action"].Value,
                    tempAnswerNode.Attributes["lockedType"] == null ? "free" : tempAnswerNode.Attributes["lockedType"].Value.Split('#')[0]);

                // A locked type without a '#' part gets an empty value.
                if (!tempAnswer.lockedType.Equals("free"))
                {
                    tempAnswer.lockedTypeValue = tempAnswerNode.Attributes["lockedType"].Value.Split('#').Length > 1 ? 
                        tempAnswerNode.Attributes["lockedType"].Value.Split('#')[1] : string.Empty;
                }

                temporaryAnswers.Add(tempAnswer);
            }

            //choice final data------------------------------------------
            if (currentChoicesItem == null)
            {
                // The Choices wrapper is created once and then overwritten field by field for each
                // new choice.
                currentChoicesItem = new Choices(question, temporaryAnswers);
            }
            else
            {
                currentChoicesItem.question = question;
                currentChoicesItem.answers = temporaryAnswers;
            }

            //in case it has a different type
            if (tempStoryItem.Attributes["choiceType"] != null)
            {
                // "ImageOnly" selects the image layouts; any other type, or no type, hides a
                // leftover image-only holder from an earlier choice.
                currentChoicesItem.type = tempStoryItem.Attributes["choiceType"].Value;
                if (currentChoicesItem.type.Equals("ImageOnly"))
                {
                    currentChoicesItem.isImageOnly = true;
                }
                else
                {
                    if (activeAnswersHolderImagesOnly != null)
                    {
                        if (activeAnswersHolderImagesOnly.gameObject.activeSelf)
                        {
                            activeAnswersHolderImagesOnly.gameObject.SetActive(false);
                        }
                    }
                    currentChoicesItem.isImageOnly = false;
                }
            }
            else
            {
                // With no choiceType the choice uses text buttons that may carry an image.
                currentChoicesItem.type = "TextWithOptionalImage";
                if (activeAnswersHolderImagesOnly != null)
                {
                    if (activeAnswersHolderImagesOnly.gameObject.activeSelf)
                    {
                        activeAnswersHolderImagesOnly.gameObject.SetActive(false);
                    }
                }
                currentChoicesItem.isImageOnly = false;
            }

            // The question's own lock, for example "time#10", starts a 10-second countdown when
            // the choices open.
            if (tempStoryItem.Attributes["lockedType"] != null)
            {
                currentChoicesItem.lockedType = tempStoryItem.Attributes["lockedType"].Value.Split('#')[0];
                currentChoicesItem.lockedTypeValue = tempStoryItem.Attributes["lockedType"].Value.Split('#').Length > 1 ? 
                    tempStoryItem.Attributes["lockedType"].Value.Split('#')[1] : string.Empty;
            }
            else
            {
                currentChoicesItem.lockedType = "free";
                currentChoicesItem.lockedTypeValue = string.Empty;
            }

            // The question is shown like a story line, so the speaker's side decides where the
            // answers appear.
            temporaryLineForVariousPurposes = question;
            ShowNextLine(question);
        }

        // Background and choice items also save their index here. Skipped items returned earlier
        // without saving.
        SavePrefsStoryItem();

        // From now on LoadStoryItem resets the line index for each item.
        if (firstLoad)
        {
            firstLoad = false;
        }
    }

    /// <summary>
    /// Resets the per-line thinking and hidden-name flags, stops the previous line's sounds and
    /// runs the line's actions. If any blocking action recorded a priority, showing the line is
    /// queued behind it, to run when CheckAndExecuteAction drains the queue.
    /// </summary>
    void ShowNextLine(Line line)
    {
        if (activeCharacterIsThinking)
        {
            activeCharacterIsThinking = false;
        }
        if (activeCharacterHideName)
        {
            activeCharacterHideName = false;
        }

        SoundManager.Instance.CheckAndStopSounds();
        // HandleActions runs before the character is set up, because actions such as Thinking, Sms
        // or HideActor change how SetupCharacter places and labels the speaker.
        HandleActions(line.action);

        // The queued entry gets an empty parameter to keep parameterStack aligned with
        // actionStack.
        if (stackOfPriorities.Count > 0)
        {
            actionStack.Add(ShowNextLineAfterAction);
            parameterStack.Add(string.Empty);
        }
        else
        {
            ShowNextLineAfterAction();
        }
    }

    /// <summary>
    /// Runs the typing step held back for an SMS or phone animation, if one is waiting.
    /// </summary>
    public void DoActionIfHaveAny()
    {
        if (doAction != null)
        {
            doAction();
        }
    }

    /// <summary>
    /// Hides the body of a normal character while a moment shows. The SMS and Call objects are left
    /// alone because their first child is the phone itself.
    /// </summary>
    public void OverrideActiveCharacterForMoment()
    {
        if (activeCharacter && !activeCharacter.name.Contains("SMS") && !activeCharacter.name.Contains("Call"))
        {
            activeCharacter.GetChild(0).GetChild(0).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Places the speaker, then types the line unless typing must wait. It waits either for the tap
    /// that opens a new SMS or for the SMS animation; in that case TypeTextAction is stored in
    /// doAction. The delegate signature lets it sit in the action queue.
    /// </summary>
    void ShowNextLineAfterAction(string temporaryActionValue = "")
    {
        // The first load passes the saved side so a resumed chapter puts the speaker where it was.
        if (firstLoad)
        {
            SetupCharacter(temporaryLineForVariousPurposes, characterPosition);
        }
        else
        {
            SetupCharacter(temporaryLineForVariousPurposes);
        }

        if (!mustClickToContinueActivity && !waitForAnimateSMStexting)
        {
            StartCoroutine(TypeText(temporaryLineForVariousPurposes));
            doAction = null;
        }
        else
        {
            doAction = TypeTextAction;
        }

        SavePrefsStoryItem();
    }

    /// <summary>
    /// Deferred typing step. It does nothing while the SMS animation is still pending, because
    /// SetupSMSparams starts the typing then.
    /// </summary>
    void TypeTextAction(string temporaryActionValue)
    {
        if (!waitForAnimateSMStexting)
        {
            StartCoroutine(TypeText(temporaryLineForVariousPurposes));
        }
    }

    /// <summary>
    /// Places the line's speaker on stage. If the speaker changed, the old actor is reset and
    /// parked; otherwise the Show animation is skipped. It then picks the side and the matching
    /// text, name and choice holders, shows SMS or phone details, and plays the box animations. It
    /// sets the emotion last and clears the one-line flags.
    /// </summary>
    void SetupCharacter(Line line, Positions position = Positions.Left)
    {
        if (activeCharacter != null)
        {
            // A different speaker sends the old one back to the parking holder with its animator
            // reset to DefaultPose; special objects such as the SMS phone skip the animator reset.
            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(line.actor))
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0); //fix for editor recording clip issues
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
                if (!activeCharacter.GetChild(0).GetChild(0).gameObject.activeSelf)
                {
                    activeCharacter.GetChild(0).GetChild(0).gameObject.SetActive(true);
                }
                // When an action already chose activeCharacter, the line's actor isn't looked up,
                // so the special object stays.
                if (!characterSetWithAction)
                {
                    activeCharacter = allCharactersHolder.Find("Character_" + line.actor);
                }

                // For normal actors the second visual child is switched off unless this line asks
                // for an invisible actor.
                if (!invisibleActorActive && activeCharacter.GetChild(0).childCount > 1 && 
                    activeCharacter.GetChild(0).GetChild(1).gameObject.activeSelf &&
                    !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType) //case only with SMS on screen where something is ON
                {
                    activeCharacter.GetChild(0).GetChild(1).gameObject.SetActive(false);
                }

                if (objectForCharacterPosition != null)
                {
                    objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0f);
                    objectForCharacterPosition = null;
                }

                // A new speaker animates in; the same speaker keeps its place and only gets its
                // body shown again if a moment or HideActor had hidden it.
                shouldAnimateCharacter = true;
            }
            else
            {
                shouldAnimateCharacter = false;
                if (!invisibleActorActive && !activeCharacter.GetChild(0).GetChild(0).gameObject.activeSelf)
                {
                    activeCharacter.GetChild(0).GetChild(0).gameObject.SetActive(true);

                    if (activeCharacter.GetChild(0).childCount > 1 && !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType) //case only with SMS on screen where something is ON
                    {
                        activeCharacter.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            // Nothing was on stage yet, so the line's actor is looked up and animates in.
            activeCharacter = allCharactersHolder.Find("Character_" + line.actor);
            shouldAnimateCharacter = true;
        }

        // An actor with no character object falls back to the Narator object, except in SMS or
        // phone mode.
        if (activeCharacter == null && !smsActive && phoneCallActive ==0)
        {
            activeCharacter = allCharactersHolder.Find("Character_Narator");
        }

        // Moments and HideActor keep the body hidden so only text is on screen.
        if (momentActive || hideActorActive)
        {
            if (activeCharacter.GetChild(0).GetChild(0).gameObject.activeSelf)
            {
                activeCharacter.GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
        }
        // InvisibleActor hides the body and shows the second child instead.
        if (invisibleActorActive)
        {
            if (activeCharacter.GetChild(0).GetChild(0).gameObject.activeSelf)
            {
                activeCharacter.GetChild(0).GetChild(0).gameObject.SetActive(false);
            }

            if (activeCharacter.GetChild(0).childCount > 1)
            {
                activeCharacter.GetChild(0).GetChild(1).gameObject.SetActive(true);
            }
        }

        //set character side position
        if (activeCharacter.GetComponent<StoryCharacter>().name.Contains("Narator") || smsActive)
        {
            // Narator and SMS lines are placed in the middle.
            characterPosition = Positions.Middle;
        }
        else if (GlobalVariables.pingPongCharacterPositions)
        {
            // In ping-pong mode a new speaker flips sides: Left goes to Right, Right goes to Left,
            // and Middle goes to Left. For example, A on Left and then B gives Right; B again
            // stays Right; A then goes to Left.
            if (!dontChangeCharacterPositionFirstTime)
            {
                if (characterPosition == Positions.Left && shouldAnimateCharacter)
                {
                    characterPosition = Positions.Right;
                }
                else if (characterPosition == Positions.Right && shouldAnimateCharacter)
                {
                    characterPosition = Positions.Left;
                }
                else if (characterPosition == Positions.Middle)
                {
                    characterPosition = Positions.Left;
                }
            }
            else
            {
                // The first placement in ping-pong mode uses the given position and turns flipping
                // on for later lines.
                dontChangeCharacterPositionFirstTime = false;
                characterPosition = position;
            }
        }
        else
        {
            // Without ping-pong every speaker uses the given position, which is Left unless a
            // saved side is passed on first load.
            characterPosition = position;
        }

        // Each side chooses its choice holder (text or image-only) and name label.
        // SetupMessageType picks the speech box or cloud for the side and sets
        // textForActiveCharacter. The other side's style becomes 0, so its box animates again when
        // a speaker returns there.
        switch (characterPosition)
        {
            case Positions.Left:
                objectForCharacterPosition = leftCharacterHolder.transform;
                if (currentStoryItemType.Equals("Choices"))
                {
                    if (!currentChoicesItem.isImageOnly)
                    {
                        activeChoiceHolder = leftCharacterChoicesHolder;
                    }
                    else
                    {
                        activeChoiceHolder = leftCharacterChoicesHolderImageOnly;
                    }
                }
                nameForActiveCharacter = leftCharacterNameHolder;
                // For example, if left showed speech (1) and this left line is thinking,
                // SetupMessageType hides the speech box, returns 2 and points
                // textForActiveCharacter at the left cloud.
                lastMessageType_left = SetupMessageType(lastMessageType_left, leftCharacterCloudText, leftCharacterText);
                lastMessageType_right = 0;
                break;
            case Positions.Right:
                objectForCharacterPosition = rightCharacterHolder.transform;
                if (currentStoryItemType.Equals("Choices"))
                {
                    if (!currentChoicesItem.isImageOnly)
                    {
                        activeChoiceHolder = rightCharacterChoicesHolder;
                    }
                    else
                    {
                        activeChoiceHolder = rightCharacterChoicesHolderImageOnly;
                    }
                }
                nameForActiveCharacter = rightCharacterNameHolder;
                lastMessageType_right = SetupMessageType(lastMessageType_right, rightCharacterCloudText, rightCharacterText);
                lastMessageType_left = 0;
                break;
            case Positions.Middle:
                objectForCharacterPosition = middleCharacterHolder.transform;
                if (currentStoryItemType.Equals("Choices"))
                {
                    if (!currentChoicesItem.isImageOnly)
                    {
                        activeChoiceHolder = middleCharacterChoicesHolder;
                    }
                    else
                    {
                        activeChoiceHolder = middleCharacterChoicesHolderImageOnly;
                    }
                }
                // With both sides at 0 and the same speaker, the middle box is already showing;
                // otherwise the previous box is hidden and both sides are marked 0.
                if (lastMessageType_left == 0 && lastMessageType_right == 0 && !shouldAnimateCharacter)
                {
                    shouldAnimateMessageType = false;
                }
                else
                {
                    lastMessageType_left = lastMessageType_right = 0;
                    shouldAnimateMessageType = true;
                    if (textForActiveCharacter != null && !textForActiveCharacter.text.Equals(string.Empty))
                    {
                        if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                        {
                            textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                        }
                    }
                }
                nameForActiveCharacter = middleCharacterNameHolder;
                textForActiveCharacter = middleCharacterText;
                break;
        }

        // Parents the character to the chosen slot and resets its scale and position so it fits
        // the slot.
        activeCharacter.SetParent(objectForCharacterPosition);
        activeCharacter.localScale = activeCharacter.GetComponent<StoryCharacter>().scaleOnScene;
        activeCharacter.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        // The Narator object stays hidden when the chapter says the narrator has no character.
        if (!activeCharacter.gameObject.activeSelf)
        {
            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals("Narator") ||
                !GlobalVariables.naratorHasNoCharacter)
            {
                activeCharacter.gameObject.SetActive(true);
            }
        }

        // In SMS mode text and name go into the phone object, not the side boxes.
        if (smsActive)
        {
            textForActiveCharacter = activeCharacter.Find("AnimationHolder/PhoneHolder/IncomingMessageHolder/SMSBackground/Text").GetComponent<TextMeshProUGUI>();
            nameForActiveCharacter = activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").GetComponent<TextMeshProUGUI>();

            // A change of sender on an open phone plays WriteSMS again; otherwise the one-off
            // opening animation from firstSMStype is played.
            if (animateCharacterSMS)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("WriteSMS", 0, 0f);
            }
            else
            {
                if (firstSMStype == 1)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("IncomingSMS", 0, 0f);
                    firstSMStype = 0;
                }
                else if (firstSMStype == 2)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("WriteSMS", 0, 0f);
                    firstSMStype = 0;
                }
                else
                {
                    // With no animation to wait for, typing isn't deferred, so
                    // ShowNextLineAfterAction starts it right after this method returns.
                    waitForAnimateSMStexting = false;
                }
            }
        }
        else if (phoneCallActive > 0)
        {
            // The phone shows the hidden name, the player's name for "Me", or the translated actor
            // name, falling back to the raw name.
            if (activeCharacterHideName)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").
                    GetComponent<TextMeshProUGUI>().text = hiddenName;
            }
            else
            {
                if (line.actor.Equals("Me"))
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").
                        GetComponent<TextMeshProUGUI>().text = mainActorCustomName;
                }
                else
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/Name").
                        GetComponent<TextMeshProUGUI>().text = GetIndexOfActorName(temporaryLineForVariousPurposes.actor) == -1 ?
                            temporaryLineForVariousPurposes.actor : actorTranslations[GetIndexOfActorName(temporaryLineForVariousPurposes.actor)];
                }
            }
            // The Call object takes the actor's name so the next line by the same caller counts as
            // the same speaker.
            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;

            // State 1 plays the ring animation, state 2 plays talking.
            if (phoneCallActive == 1)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("PhoneRingStart", 0, 0f);
            }
            else if (phoneCallActive == 2)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("PhoneTalking", 0, 0f); 
            }
        }

        // While the SMS animation runs, the name is filled in later by SetupSMSparams.
        if (!waitForAnimateSMStexting)
        {
            if (activeCharacterHideName)
            {
                nameForActiveCharacter.text = hiddenName;
            }
            else
            {
                if (line.actor.Equals("Me"))
                {
                    nameForActiveCharacter.text = mainActorCustomName;
                }
                else
                {
                    nameForActiveCharacter.text = GetIndexOfActorName(line.actor) == -1 ? line.actor : actorTranslations[GetIndexOfActorName(line.actor)];
                }
            }
        }
       
        // After a stage clear the character is shown again with Show, even when the speaker didn't
        // change, unless a moment or HideActor still needs the body hidden.
        if (animateCharacterOverride)
        {
            animateCharacterOverride = false;
            shouldAnimateCharacter = true;
            if (!momentActive && !hideActorActive && !activeCharacter.GetChild(0).GetChild(0).gameObject.activeSelf)
            {
                activeCharacter.GetChild(0).GetChild(0).gameObject.SetActive(true);
            }
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Show", 0, 0f);
        }
        else if (shouldAnimateCharacter)
        {
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Show", 0, 0f);
        }

        // After a line that showed only the tap button, the next line with text brings the text
        // box back.
        if (animateMessageOverride && line.text.Length>0)
        {
            animateMessageOverride = false;
            if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
            {
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowText", 0, 0f);
            }
        }
        else
        {
            // A new style or new speaker animates the box in; an empty line shows just the tap
            // button and marks the box to be shown again later.
            if ((shouldAnimateMessageType || shouldAnimateCharacter) && !smsActive)
            {
                if (line.text.Length > 0)
                {
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowText", 0, 0f);
                }
                else
                {
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowOnlyTapButton", 0, 0f);
                    animateMessageOverride = true;
                }
            }
            else
            {
                // The same speaker with an empty line hides the text and shows only the tap
                // button; the flag makes the next line with text show the box again.
                if (!shouldAnimateCharacter && line.text.Length == 0)
                {
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowOnlyTapButton", 0, 0f);
                    forceShowTextAfterEmptyLine = true;
                }
                else
                {
                    if (forceShowTextAfterEmptyLine)
                    {
                        if (!shouldAnimateCharacter)
                        {
                            forceShowTextAfterEmptyLine = false;
                            textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("ShowText", 0, 0f);
                        }
                    }
                }
            }
        }

        // Emotions apply only to real actors, not the narrator, SMS, phone or invisible actors.
        if (!activeCharacter.name.Contains("Narator") && !smsActive && phoneCallActive == 0 && !invisibleActorActive)
        {
            // A changed emotion, or a speaker just animating in, first resets the face to neutral
            // on layer 1 and applies the new emotion 0.45 s later. Unknown emotion names map to
            // neutral.
            if (!currentEmotion.ToString().Equals(line.emotion.ToLowerInvariant()) || shouldAnimateCharacter)
            {
                // Taps are blocked until FinishWaitForEmotion is called.
                waitForEmotion = true;
                activeCharacter.GetChild(0).GetComponent<Animator>().SetInteger("Emotion", 0);
                activeCharacter.GetChild(0).GetComponent<Animator>().Play("neutral", 1, 0f);

                currentEmotion = GetEmotionID(line.emotion.ToLowerInvariant());
                Invoke("SetNewEmotion", 0.45f);
            }
            else
            {
                waitForEmotion = false;
            }
        }
        else
        {
            waitForEmotion = false;
        }

        // These flags last for one line and are cleared here after use.
        if (characterSetWithAction)
        {
            characterSetWithAction = false;
        }
        if (invisibleActorActive)
        {
            invisibleActorActive = false;
        }
        if (hideActorActive)
        {
            hideActorActive = false;
        }
        // The SMS object named "SMS" is the unnamed phone; giving it the sender's name lets the
        // next Sms action tell whether the sender changed.
        if (smsActive && activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
        {
            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;
        }
    }

    /// <summary>
    /// Applies the stored emotion to the animator's "Emotion" integer, using the enum's numeric
    /// value.
    /// </summary>
    void SetNewEmotion()
    {
        activeCharacter.GetChild(0).GetComponent<Animator>().SetInteger("Emotion", (int)currentEmotion);
    }

    /// <summary>
    /// Public entry that lifts the tap block set while an emotion is being applied.
    /// </summary>
    public void FinishWaitForEmotion()
    {
        waitForEmotion = false;
    }

    /// <summary>
    /// Completes an SMS line that was waiting for the texting animation. It clears the wait, fills
    /// the name (hidden, player name, translation or raw actor name) and the sender thumbnail, and
    /// starts typing.
    /// </summary>
    public void SetupSMSparams()
    {
        waitForAnimateSMStexting = false;
        if (activeCharacterHideName)
        {
            nameForActiveCharacter.text = hiddenName;
        }
        else
        {
            if (temporaryLineForVariousPurposes.actor.Equals("Me"))
            {
                nameForActiveCharacter.text = mainActorCustomName;
            }
            else
            {
                nameForActiveCharacter.text = GetIndexOfActorName(temporaryLineForVariousPurposes.actor) == -1 ?
                    temporaryLineForVariousPurposes.actor : actorTranslations[GetIndexOfActorName(temporaryLineForVariousPurposes.actor)];
            }
        }
        // The thumbnail is null when the actor has no entry in the chapter's thumbnails.
        activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
            FindThumbnail(temporaryLineForVariousPurposes.actor);
        StartCoroutine(TypeText(temporaryLineForVariousPurposes));
    }

    /// <summary>
    /// Image-only layout chosen by ResolveImageOnlyChoice. LoadStoryItem hides it again when a
    /// later choice uses text buttons.
    /// </summary>
    Transform activeAnswersHolderImagesOnly;

    /// <summary>
    /// The numeric values, neutral 0 through happy 8, are written to the animator's "Emotion"
    /// parameter, so this order must match the animator setup.
    /// </summary>
    enum ListOfEmotions { neutral, confused, angry, annoyed, sad, smirking, worried, surprised, happy }

    ListOfEmotions currentEmotion = ListOfEmotions.neutral; //used for comparison with emotion of talking actor so that we can decide do we want to change emotion

    /// <summary>
    /// Maps a lowercase emotion name to its enum value; any name not listed gives neutral.
    /// </summary>
    ListOfEmotions GetEmotionID(string emotion)
    {
        ListOfEmotions emotionID = ListOfEmotions.neutral;

        switch (emotion)
        {
            case "confused":emotionID = ListOfEmotions.confused;break;
            case "angry":emotionID = ListOfEmotions.angry;break;
            case "annoyed":emotionID = ListOfEmotions.annoyed;break;
            case "sad":emotionID = ListOfEmotions.sad;break;
            case "smirking":emotionID = ListOfEmotions.smirking;break;
            case "worried":emotionID = ListOfEmotions.worried;break;
            case "surprised":emotionID = ListOfEmotions.surprised;break;
            case "happy":emotionID = ListOfEmotions.happy;break;
        }

        return emotionID;
    }

    /// <summary>
    /// Returns 2 for a thinking line and 1 for speech, and points textForActiveCharacter at the
    /// cloud or speech box. If the side already shows that style the box isn't animated; otherwise
    /// the box that currently holds text is hidden first. A -1 style means nothing was shown yet,
    /// so nothing is hidden.
    /// </summary>
    int SetupMessageType(int lastMessageType, TextMeshProUGUI characterCloudText, TextMeshProUGUI characterText)
    {
        // For example, a side at 1 (speech) getting a thinking line hides the current box, returns
        // 2 and marks the box to animate in.
        if (activeCharacterIsThinking)
        {
            if (lastMessageType == 2)
            {
                shouldAnimateMessageType = false;
            }
            else
            {
                // textForActiveCharacter still points at the previous box here, possibly on the
                // other side, so that box is the one hidden.
                if (lastMessageType != -1 && !textForActiveCharacter.text.Equals(string.Empty))
                {
                    if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                    {
                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                    }
                }
                lastMessageType = 2;
                shouldAnimateMessageType = true;
            }
            textForActiveCharacter = characterCloudText;
        }
        else
        {
            if (lastMessageType == 1)
            {
                shouldAnimateMessageType = false;
            }
            else
            {
                if (lastMessageType != -1 && !textForActiveCharacter.text.Equals(string.Empty))
                {
                    if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                    {
                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                    }
                }
                lastMessageType = 1;
                shouldAnimateMessageType = true;
            }
            textForActiveCharacter = characterText;
        }

        return lastMessageType;
    }

    /// <summary>
    /// Starts a new action set by emptying the priority list and both queues, then ends SMS or
    /// phone mode if this line no longer asks for it. Only one of the SMS, phone and calendar
    /// checks runs per call. The action string is then sorted and executed.
    /// </summary>
    void HandleActions(string action)
    {
        // Anything still queued from the previous line is dropped here.
        if (stackOfPriorities.Count > 0)
        {
            stackOfPriorities.Clear();
        }

        if (actionStack.Count > 0)
        {
            actionStack.Clear();
        }

        if (parameterStack.Count > 0)
        {
            parameterStack.Clear();
        }

        // An empty action string skips sorting and execution and only ends SMS, phone or calendar
        // modes.
        if (!action.Equals(string.Empty))
        {
            if (temporaryActions != null)
            {
                temporaryActions.Clear();
            }
            // Tokens are separated by '#', for example "ChangeBg_Park#PlaySound_door" gives two
            // tokens.
            temporaryActions = action.Split('#').ToList();

            // The phone object is renamed back to its "SMS" placeholder so a later SMS counts as a
            // fresh sender; this is skipped while a chosen answer's actions run.
            if (!temporaryActions.Contains("Sms") && !temporaryActions.Contains("HiddenSms") && smsActive &&
                activeCharacter != null)
            {
                if (!responseSelected)
                {
                    activeCharacter.GetComponent<StoryCharacter>().name = "SMS";
                    smsActive = false;
                }
            }
            else
            if (!temporaryActions.Contains("PhoneCall") && !temporaryActions.Contains("PhoneTalking") && phoneCallActive > 0)
            {
                // Same rule for a phone call: the Call object gets its placeholder name back and
                // the call state returns to 0.
                if (!responseSelected)
                {
                    activeCharacter.GetComponent<StoryCharacter>().name = "Call";
                    phoneCallActive = 0;
                }
            }
            else
                if (!action.Contains("Calendar") && Calendar.animating)
            {
                Calendar.animating = false;
            }
            // Sorting first makes the priorities reach stackOfPriorities in ascending order, which
            // the queueing rule in ExecuteActions relies on.
            SortActionsByPriority();
            ExecuteActions();
        }
        else
        {
            // With no actions, an open SMS or phone call ends unless an answer is being handled;
            // otherwise a calendar animation from an earlier line is stopped.
            if (smsActive && activeCharacter != null)
            {
                if (!responseSelected)
                {
                    activeCharacter.GetComponent<StoryCharacter>().name = "SMS";
                    smsActive = false;
                }
            }
            else
            {
                if (phoneCallActive > 0)
                {
                    if (!responseSelected)
                    {
                        activeCharacter.GetComponent<StoryCharacter>().name = "Call";
                        phoneCallActive = 0;
                    }
                }
                else
                {
                    if (temporaryActions != null)
                    {
                        if (!temporaryActions.Contains("PhoneCall") && Calendar.animating)
                        {
                            Calendar.animating = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Splits each token into a name and a value and runs or queues it. Blocking actions record
    /// their priority; any later action whose priority is higher than the last recorded one is
    /// queued. For example, "ChangeBg_Park#PlaySound_door" runs ChangeBg now and records 4, then
    /// queues PlaySound because 4 &lt; 12. ShowNextLine then queues the line display behind both.
    /// </summary>
    void ExecuteActions()
    {
        string actionName = string.Empty;
        string actionValue = string.Empty;

        #region ActionSortingAndExecution
            for (int i = 0; i < temporaryActions.Count; i++)
            {
                // The name is the text before the first '_' and the value is everything after it.
                // For example "DressUpOutfit_Dress2_Anna" gives the name DressUpOutfit and the
                // value "Dress2_Anna".
                if (temporaryActions[i].Contains("_"))
                {
                    actionName = temporaryActions[i].Split('_')[0];
                    actionValue = temporaryActions[i].Split('_').Length==2?temporaryActions[i].Split('_')[1]:
                        temporaryActions[i].Substring(temporaryActions[i].IndexOf('_')+1);
                }
                else
                {
                    actionName = temporaryActions[i];
                }

                // Condition changes, Thinking and music run immediately whatever is queued.
                switch (actionName)
                {
                    case "SetCondition":
                        AddCondition(actionValue);
                        break;
                    case "ClearConditions":
                        ClearAllConditions();
                        break;
                    case "ClearCondition":
                        RemoveCondition(actionValue);
                        break;

                    //sorted actions by predetermined priority
                    case "ChangeBg":
                        // Blocking action: it records its priority whether it runs now or is
                        // queued, so CheckAndExecuteAction later knows how many groups to step
                        // through.
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.ChangeBg)
                        {
                            actionStack.Add(ChangeBgAction);
                            parameterStack.Add(actionValue);
                            stackOfPriorities.Add((int)ActionPriorities.ChangeBg);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.ChangeBg);
                            ChangeBgAction(actionValue);
                        }
                        break;

                    // Clock and calendar record no priority; they are queued only when a blocking
                    // action came earlier.
                    case "ClockOnly":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(ClockAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            ClockAction();
                        }
                        break;

                    case "ClockWithText":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(ClockAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            ClockAction();
                        }
                        break;

                    case "CalendarOnly":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(CalendarAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            CalendarAction();
                        }
                        break;

                    case "CalendarWithText":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(CalendarAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            CalendarAction();
                        }
                        break;

                    // Sms is queued behind lower priorities; when it runs as the first SMS it
                    // records its own priority inside SmsAction.
                    case "Sms":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Sms)
                        {
                            actionStack.Add(SmsAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            SmsAction();
                        }

                        break;
                    
                    // SmsMe records no priority, so it never holds back later actions.
                    case "SmsMe":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(SmsMeAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            SmsMeAction();
                        }

                        break;

                    // Selfie records its priority and is resumed through SelfieDone when selfie
                    // mode ends.
                    case "Selfie":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Selfie)
                        {
                            actionStack.Add(SelfieAction);
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.Selfie);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.Selfie);
                            SelfieAction();
                        }
                        break;

                    case "PhoneCall":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(PhoneCallAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            PhoneCallAction();
                        }
                        break;

                    case "PhoneCallMe":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(PhoneCallMeAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            PhoneCallMeAction();
                        }
                        break;

                    case "PhoneTalking":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(PhoneTalkingAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            PhoneTalkingAction();
                        }

                        break;

                    // Read by SetupMessageType and TypeText for this line only.
                    case "Thinking":
                        activeCharacterIsThinking = true;
                        break;

                    case "DressUpOutfit":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(DressUpOutfitAction);
                            parameterStack.Add(actionValue);
                        }
                        else
                        {
                            DressUpOutfitAction(actionValue);
                        }
                        break;

                    case "DressUpHair":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(DressUpHairAction);
                            parameterStack.Add(actionValue);
                        }
                        else
                        {
                            DressUpHairAction(actionValue);
                        }
                        break;

                    case "DressUpAll":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add(DressUpAllAction);
                            parameterStack.Add(actionValue);
                        }
                        else
                        {
                            DressUpAllAction(actionValue);
                        }
                        break;

                    // HideName records a priority, then continues the queue itself after 0.05 s,
                    // because it has no animation that would.
                    case "HideName":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.HideName)
                        {
                            actionStack.Add((string a) =>
                            {
                                activeCharacterHideName = true;
                                Invoke("CheckAndExecuteAction", 0.05f);

                            });
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.HideName);
                        }
                        else
                        {
                            activeCharacterHideName = true;
                            stackOfPriorities.Add((int)ActionPriorities.HideName);
                            Invoke("CheckAndExecuteAction", 0.05f);
                        }
                        break;

                    case "MemoryStart":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Memory)
                        {
                            actionStack.Add(MemoryStartAction);
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                            MemoryStartAction();
                        }
                        break;

                    case "MemoryEnd":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Memory)
                        {
                            actionStack.Add(MemoryEndAction);
                            parameterStack.Add(string.Empty);
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.Memory);
                            MemoryEndAction();
                        }
                        break;

                    case "HiddenSms":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.Sms)
                        {
                            actionStack.Add(HiddenSmsAction);
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            HiddenSmsAction();
                        }
                        break;

                    case "ShakeScreen":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) =>
                            {
                                if (transform.parent.GetComponent<Animator>() != null)
                                {
                                    transform.parent.GetComponent<Animator>().Play("ShakeScreen", 0, 0f);
                                }
                            });
                        }
                        else
                        {
                            if (transform.parent.GetComponent<Animator>() != null)
                            {
                                transform.parent.GetComponent<Animator>().Play("ShakeScreen", 0, 0f);
                            }
                        }
                        break;

                    // Opens the name pop-up and waits; PlayerNameChangedCoroutine continues the
                    // queue once a name is entered. The queued form records the priority again
                    // when it runs.
                    case "ChangePlayerName":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.ChangePlayerName)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) =>
                            {
                                if (transform.parent.Find("PopUps/PopUpEnterCharacterName") != null)
                                {
                                    animationForActionIsActive = true;
                                    transform.parent.GetComponent<MenuManager>().ShowPopUpMenu("PopUpEnterCharacterName");
                                    stackOfPriorities.Add((int)ActionPriorities.ChangePlayerName);
                                }
                            });
                            stackOfPriorities.Add((int)ActionPriorities.ChangePlayerName);
                        }
                        else
                        {
                            if (transform.parent.Find("PopUps/PopUpEnterCharacterName") != null)
                            {
                                animationForActionIsActive = true;
                                transform.parent.GetComponent<MenuManager>().ShowPopUpMenu("PopUpEnterCharacterName");
                                stackOfPriorities.Add((int)ActionPriorities.ChangePlayerName);
                            }
                        }
                        break;

                    // Glasses go on or off on "Me", whether "Me" is the speaker on stage or
                    // parked.
                    case "GlassesOff":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) =>
                            {
                                if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me"))
                                {
                                    activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(false);
                                }
                                else
                                {
                                    allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(false);
                                }
                            });
                        }
                        else
                        {
                            if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me"))
                            {
                                activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(false);
                            }
                            else
                            {
                                allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(false);
                            }
                        }
                        break;

                    case "GlassesOn":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) =>
                            {
                                if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me"))
                                {
                                    activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(true);
                                }
                                else
                                {
                                    allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(true);
                                }
                            });
                        }
                        else
                        {
                            if (activeCharacter.GetComponent<StoryCharacter>().name.Equals("Me"))
                            {
                                activeCharacter.GetComponent<StoryCharacter>().ToggleGlasses(true);
                            }
                            else
                            {
                                allCharactersHolder.Find("Character_Me").GetComponent<StoryCharacter>().ToggleGlasses(true);
                            }
                        }
                        break;

                    case "PlaySound":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(PlaySoundAction);
                        }
                        else
                        {
                            PlaySoundAction(actionValue);
                        }
                        break;

                    case "PlaySoundLoop":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(PlaySoundLoopAction);
                        }
                        else
                        {
                            PlaySoundLoopAction(actionValue);
                        }
                        break;

                    case "StopSound":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.StopSound)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(StopSoundAction);
                            stackOfPriorities.Add((int)ActionPriorities.StopSound);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.StopSound);
                            StopSoundAction(actionValue);
                        }
                        break;

                    // Background music is switched at once and never queued.
                    case "StopBackgroundMusic":
                        SoundManagerChapters.Instance.StopBgMusic();
                        break;

                    case "PlayBackgroundMusic":
                        SoundManagerChapters.Instance.PlayBgMusic();
                        break;

                    case "ParticlePlayFront":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(ParticlePlayFrontAction);
                        }
                        else
                        {
                            ParticlePlayFrontAction(actionValue);
                        }
                        break;

                    case "ParticlePlayBack":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(ParticlePlayBackAction);
                        }
                        else
                        {
                            ParticlePlayBackAction(actionValue);
                        }
                        break;

                    case "ParticlePlayLoopFront":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(ParticlePlayLoopFrontAction);
                        }
                        else
                        {
                            ParticlePlayLoopFrontAction(actionValue);
                        }
                        break;

                    case "ParticlePlayLoopBack":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(ParticlePlayLoopBackAction);
                        }
                        else
                        {
                            ParticlePlayLoopBackAction(actionValue);
                        }
                        break;

                    case "ParticleStop":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.ParticleStop)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(ParticleStopAction);
                            stackOfPriorities.Add((int)ActionPriorities.ParticleStop);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.ParticleStop);
                            ParticleStopAction(actionValue);
                        }
                        break;

                    case "ParticleStopLoop":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.ParticleStop)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(ParticleStopLoopAction);
                            stackOfPriorities.Add((int)ActionPriorities.ParticleStop);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.ParticleStop);
                            ParticleStopLoopAction(actionValue);
                        }
                        break;

                    // Moments record the MomentStart priority; MomentsHandler takes over the
                    // screen until the moment is ready.
                    case "MomentStart":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentStart)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(MomentStartAction);
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                            MomentStartAction(actionValue);
                        }
                        break;

                    // Moment ends are never queued. They clear the stage as a background change
                    // does, record priority 0 and hand the moment name to MomentsHandler.
                    case "MomentEnd":
                        animationForActionIsActive = true;
                        momentActive = false;
                        animateCharacterOverride = true;
                        if (textForActiveCharacter != null && !textForActiveCharacter.text.Equals(string.Empty))
                        {
                            if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                            {
                                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                            }
                        }

                        if (objectForCharacterPosition != null)
                        {
                            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0f);
                            objectForCharacterPosition = null;
                        }
                        lastMessageType_left = lastMessageType_right = -1;
                        textForActiveCharacter = null;

                        // 0 is MomentEnd in ActionPriorities.
                        stackOfPriorities.Add(0);
                        MomentsHandler.Instance.EndMomentStatic(actionValue);
                        break;

                    case "AnimatedMomentStart":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentStart)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(AnimatedMomentStartAction);
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                            AnimatedMomentStartAction(actionValue);
                        }
                        break;

                    case "AnimatedMomentEnd":
                        animationForActionIsActive = true;
                        momentActive = false;
                        animateCharacterOverride = true;
                        if (textForActiveCharacter != null && !textForActiveCharacter.text.Equals(string.Empty))
                        {
                            if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                            {
                                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                            }
                        }

                        if (objectForCharacterPosition != null)
                        {
                            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0f);
                            objectForCharacterPosition = null;
                        }
                        lastMessageType_left = lastMessageType_right = -1;
                        textForActiveCharacter = null;

                        stackOfPriorities.Add(0);
                        MomentsHandler.Instance.EndMomentAnimated(actionValue);
                        break;

                    case "AnimatedMomentPlayAnimation":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(AnimatedMomentPlayAnimationAction);
                        }
                        else
                        {
                            AnimatedMomentPlayAnimationAction(actionValue);
                        }
                        break;

                    // The first animation of an animated moment records a priority; later
                    // animation steps are queued like ordinary actions.
                    case "AnimatedMomentPlayAnimationFirst":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentPlayAnimation)
                        {
                            parameterStack.Add(actionValue);
                            actionStack.Add(AnimatedMomentPlayAnimationFirstAction);
                            stackOfPriorities.Add((int)ActionPriorities.MomentPlayAnimation);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.MomentPlayAnimation);
                            AnimatedMomentPlayAnimationFirstAction(actionValue);
                        }
                        break;

                    // Frozen-screen effects share the MomentStart priority.
                    case "FrozenScreenStart":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentStart)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add(FrozenScreenStartAction);
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                            FrozenScreenStartAction(actionValue);
                        }
                        break;

                    case "FrozenScreenEnd":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.MomentStart)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add(FrozenScreenEndAction);
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                        }
                        else
                        {
                            stackOfPriorities.Add((int)ActionPriorities.MomentStart);
                            FrozenScreenEndAction(actionValue);
                        }
                        break;

                    // HideActor and InvisibleActor only set flags that the coming SetupCharacter
                    // reads.
                    case "HideActor":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            parameterStack.Add(string.Empty);
                            actionStack.Add((string a) =>
                            {
                                hideActorActive = true;
                            });
                        }
                        else
                        {
                            hideActorActive = true;
                        }
                        break;

                    case "InvisibleActor":
                        if (stackOfPriorities.Count > 0 && stackOfPriorities[stackOfPriorities.Count - 1] < (int)ActionPriorities.NotPriority)
                        {
                            actionStack.Add((string a) =>
                            {
                                invisibleActorActive = true;
                            });
                            parameterStack.Add(string.Empty);
                        }
                        else
                        {
                            invisibleActorActive = true;
                        }
                        break;
                }
            }
        #endregion
    }

    /// <summary>
    /// Types the line into textForActiveCharacter one visible character at a time, with the talking
    /// animation layer on for normal speaking actors. Rich-text tags are added whole, and the rest
    /// of the line is written at once if the player asks for it. When done it moves the line index
    /// on, allows a tap and schedules the tutorial hint.
    /// </summary>
    IEnumerator TypeText(Line line)
    {
        // The name is substituted into the Line object itself, so later reads of this line already
        // contain the player's name.
        line.text = line.text.Replace("****", mainActorCustomName);
        textForActiveCharacter.text = string.Empty;
        // True while inside a '<...>' tag, whose characters are gathered and not typed.
        bool dontShowCharacter = false;
        //if doesn't exist nothing we play
        if (!activeCharacterIsThinking && activeCharacter.GetChild(0).GetComponent<Animator>() != null &&
            !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType) //speaking
        {
            // Layer 2 is the talking layer; weight 1 plays it while letters appear and weight 0
            // stops it.
            activeCharacter.GetChild(0).GetComponent<Animator>().SetLayerWeight(2, 1.0f);
        }

        string invisibleText = string.Empty;
        for (int i = 0; i < line.text.Length; ++i)
        {
            if (!showFullMessage)
            {
                // For example "Hi <b>you</b>" types H, i and the space, adds "<b>" in one step,
                // types y, o, u and adds "</b>" in one step, so tags never show half-written.
                if (line.text[i] == '<')
                {
                    dontShowCharacter = true;
                }
                else if (line.text[i] == '>')
                {
                    // The closing bracket finishes the hidden chunk, which is appended without a
                    // wait.
                    invisibleText = invisibleText + line.text[i];
                    textForActiveCharacter.text = textForActiveCharacter.text + invisibleText;
                    invisibleText = string.Empty;
                    dontShowCharacter = false;
                    continue;
                }

                if (!dontShowCharacter)
                {
                    textForActiveCharacter.text = textForActiveCharacter.text + line.text[i];
                    // One wait per visible character, roughly three frames.
                    yield return new WaitForSeconds(Time.deltaTime * typingTextDuration);
                }
                else
                {
                    invisibleText = invisibleText + line.text[i];
                }
            }
            else
            {
                // A full-text request stops the talking layer and ends the loop; the full text is
                // written below.
                if (!activeCharacterIsThinking && activeCharacter.GetChild(0).GetComponent<Animator>() != null &&
                    !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.GetChild(0).GetComponent<Animator>().SetLayerWeight(2, 0.0f);
                }
                break;
            }
        }
        if (!activeCharacterIsThinking && activeCharacter.GetChild(0).GetComponent<Animator>() != null &&
            !activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType) //speaking
        {
            activeCharacter.GetChild(0).GetComponent<Animator>().SetLayerWeight(2, 0.0f);
        }

        // Writes the complete text in every case, so the result is the same whether the line was
        // typed or skipped.
        textForActiveCharacter.text = line.text;
        showFullMessage = false;

        // Counts this line as shown. For a Choices item the value 1 lets the next tap open the
        // answers.
        currentStoryLineIndex++;
        canTapToContinue = true;
        // Shows the tutorial hint after 5 s without a tap; ShowFullText cancels it on the next
        // tap.
        Invoke("ShowTutorial", 5.0f);
        yield return null;
    }

    /// <summary>
    /// Handles a tap on the story. A tap that must open an SMS or phone call opens it and resumes
    /// the queue. If the line is finished, it moves to the next line, the next item or out of a
    /// branch, or opens the answers of a choice. If typing is still running, it asks TypeText to
    /// show the rest.
    /// </summary>
    public void ShowFullText()
    {
        // mustClickToContinueActivity takes this tap for opening an SMS or phone call; the story
        // moves on only from the next tap.
        if (!mustClickToContinueActivity)
        {
            // Taps are ignored while a new emotion is still being applied.
            if (canTapToContinue && !waitForEmotion)
            {
                canTapToContinue = false;

                // A visible hint is hidden by this tap; otherwise the pending hint is cancelled.
                if (tutorialHolder.activeSelf)
                {
                    tutorialHolder.SetActive(false);
                }
                else
                {
                    CancelInvoke("ShowTutorial");
                }

                switch (currentStoryItemType)
                {
                    case "StoryLine":
                        // Lines exhausted: go to the next sibling, or leave the branch, or end the
                        // chapter when the top level has no more items.
                        if (currentStoryLineIndex >= currentStoryLineItem.lines.Count)
                        {
                            // The count is taken from the current node's parent, that is the
                            // siblings at this nesting level.
                            if (currentStoryItemIndex < currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").Count - 1)
                            {
                                currentStoryItemIndexList[currentStoryItemIndexList.Count - 1]++;
                                currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
                                LoadStoryItem(currentStoryItemIndex);
                            }
                            else
                            {
                                // Leaving a branch pops one level from both lists and from the
                                // saved path. The method then runs again with taps enabled, and
                                // the exhausted line index makes it advance to the item after the
                                // outer choice. For example, at levels 5, 3 with no more siblings,
                                // the pop leaves level 5 and the repeat loads item 6.
                                if (currentStoryItemNodeList.Count > 1)
                                {
                                    currentStoryItemNodeList.RemoveAt(currentStoryItemNodeList.Count - 1);
                                    currentStoryItemIndexList.RemoveAt(currentStoryItemIndexList.Count - 1);
                                    RemoveLastNestedNodeResponse();
                                    currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
                                    canTapToContinue = true;
                                    ShowFullText();
                                }
                                else
                                {
                                    EndChapter();
                                }
                            }
                        }
                        else
                        {
                            // The next line of the same item is shown and the position saved.
                            temporaryLineForVariousPurposes = currentStoryLineItem.lines[currentStoryLineIndex];
                            ShowNextLine(currentStoryLineItem.lines[currentStoryLineIndex]);
                            SavePrefsStoryItem();
                        }
                        SoundManager.Instance.Play_ButtonClick();
                        break;

                    case "Choices":
                        // Image-only choices open their own layout on any tap after the question.
                        if (currentChoicesItem.isImageOnly)
                        {
                            ResolveImageOnlyChoice();
                        }
                        else
                        {
                            // The answers open only on the tap right after the question was typed.
                            if (currentStoryLineIndex == 1)
                            {
                                if (!activeChoiceHolder.gameObject.activeSelf)
                                {
                                    activeChoiceHolder.gameObject.SetActive(true);
                                }
                                // Old buttons are detached before Destroy, which only removes
                                // objects at the end of the frame. childCount is therefore 0 when
                                // the new buttons are added.
                                if (activeChoiceHolder.childCount > 0)
                                {
                                    Destroy(activeChoiceHolder.GetChild(activeChoiceHolder.childCount - 1).gameObject);
                                }
                                GameObject tempGameObject;
                                for (int i = activeChoiceHolder.childCount - 1; i >= 0; i--)
                                {
                                    tempGameObject = activeChoiceHolder.GetChild(i).gameObject;
                                    tempGameObject.transform.parent = null;
                                    Destroy(tempGameObject);
                                }
                                // Each answer is moved to the first sibling, so the buttons end up
                                // in reverse order with answers[0] just above the question panel,
                                // which is added last.
                                for (int i = 0; i < currentChoicesItem.answers.Count; ++i)
                                {
                                    if (i > activeChoiceHolder.childCount - 2)
                                    {
                                        GameObject tempObject;
                                        // Dress-up answers in text mode use the prefab with a
                                        // thumbnail for the outfit or hair.
                                        if (currentChoicesItem.type.Equals("TextWithOptionalImage") &&
                                            currentChoicesItem.answers[i].action.Contains("DressUp"))
                                        {
                                            tempObject = Instantiate(choiceAnswerWithThumbPrefab, activeChoiceHolder);
                                            SetDressUpThumbnails(tempObject.transform.Find("AnimationHolder/ThumbMask").GetChild(0).GetComponent<Image>(),
                                                currentChoicesItem.answers[i].action);
                                        }
                                        else
                                        {
                                            tempObject = Instantiate(choiceAnswerPrefab, activeChoiceHolder);
                                            //in case that it has a thumb we set it up with the current answer
                                            if (currentChoicesItem.answers[i].thumbnail != null && currentChoicesItem.type.Equals("TextWithOptionalImage"))
                                            {
                                                tempObject.transform.Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().enabled = true;
                                                tempObject.transform.Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().sprite = currentChoicesItem.answers[i].thumbnail;
                                                tempObject.transform.Find("AnimationHolder/ThumbMask").gameObject.SetActive(true);
                                            }
                                            else
                                            {
                                                tempObject.transform.Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().enabled = false;
                                                tempObject.transform.Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().sprite = null;
                                                if (tempObject.transform.Find("AnimationHolder/ThumbMask").gameObject.activeSelf)
                                                {
                                                    tempObject.transform.Find("AnimationHolder/ThumbMask").gameObject.SetActive(false);
                                                }
                                            }
                                        }
                                        tempObject.transform.localScale = Vector3.one;
                                        tempObject.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;

                                        //setup with current answer
                                        tempObject.transform.Find("AnimationHolder/Text").GetComponent<TextMeshProUGUI>().text =
                                            currentChoicesItem.answers[i].text;
                                        // The button keeps the response ID that HandleResponse
                                        // receives; CheckLockedAnswer applies the answer's lock
                                        // type and value.
                                        tempObject.GetComponent<ChoiceButton>().responseID = currentChoicesItem.answers[i].idResponse;
                                        tempObject.GetComponent<ChoiceButton>().CheckLockedAnswer(
                                            currentChoicesItem.answers[i].lockedType, currentChoicesItem.answers[i].lockedTypeValue);
                                        responseSelected = false;
                                        // Moving to the front builds the reverse order described
                                        // above.
                                        tempObject.transform.SetAsFirstSibling();
                                    }
                                    else //in case that's not the first choice of the currently active choices in hierarchy, we just assign 
                                    {
                                        // Reuses a button already at index i and overwrites its
                                        // thumbnail, text, response ID and lock, then makes it
                                        // clickable again.
                                        if (GlobalVariables.thumbsForClothesAndHair && currentChoicesItem.answers[i].action.Contains("DressUp"))
                                        {
                                            SetDressUpThumbnails(activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask").GetChild(0).GetComponent<Image>(),
                                                currentChoicesItem.answers[i].action);
                                        }
                                        else
                                        {
                                            //in case that it has a thumb we set it up with the current answer
                                            if (currentChoicesItem.answers[i].thumbnail != null)
                                            {
                                                activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().enabled = true;
                                                activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().sprite =
                                                    currentChoicesItem.answers[i].thumbnail;
                                                activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask").gameObject.SetActive(true);
                                            }
                                            else
                                            {
                                                activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().enabled = false;
                                                activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask/Thumb").GetComponent<Image>().sprite = null;
                                                if (activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask").gameObject.activeSelf)
                                                {
                                                    activeChoiceHolder.GetChild(i).Find("AnimationHolder/ThumbMask").gameObject.SetActive(false);
                                                }
                                            }
                                        }

                                        activeChoiceHolder.GetChild(i).Find("AnimationHolder/Text").GetComponent<TextMeshProUGUI>().text =
                                            currentChoicesItem.answers[i].text;
                                        activeChoiceHolder.GetChild(i).GetComponent<ChoiceButton>().responseID = currentChoicesItem.answers[i].idResponse;
                                        activeChoiceHolder.GetChild(i).GetComponent<ChoiceButton>().CheckLockedAnswer(
                                            currentChoicesItem.answers[i].lockedType, currentChoicesItem.answers[i].lockedTypeValue);
                                        if (!activeChoiceHolder.GetChild(i).GetComponent<Button>().interactable)
                                        {
                                            activeChoiceHolder.GetChild(i).GetComponent<Button>().interactable = true;
                                        }
                                        responseSelected = false;
                                        activeChoiceHolder.GetChild(i).SetAsFirstSibling();
                                    }
                                }

                                // A question panel is added only when the question had text. A
                                // "time" lock starts the countdown with its value in whole
                                // seconds.
                                if (textForActiveCharacter.text.Length > 0)
                                {
                                    GameObject tempObject;

                                    if (currentChoicesItem.type.Equals("TextWithOptionalImage") &&
                                        currentChoicesItem.answers[0].action.Contains("DressUp"))
                                    {
                                        tempObject = Instantiate(choiceQuestionForThumbsPrefab, activeChoiceHolder);
                                    }
                                    else
                                    {
                                        tempObject = Instantiate(choiceQuestionPrefab, activeChoiceHolder);
                                    }
                                    tempObject.transform.localScale = Vector3.one;
                                    tempObject.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                                    tempObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = currentChoicesItem.question.text.Replace("****", mainActorCustomName);
                                    if (currentChoicesItem.lockedType.Equals("time"))
                                    {
                                        timeForChoiceIsPresent = true;
                                        tempObject.transform.Find("QuestionTime").gameObject.SetActive(true);
                                        StartCoroutine(SetTimeForLockedChoice(tempObject.transform.Find("QuestionTime/QuestionTimeProgress").GetComponent<Image>(),
                                            int.Parse(currentChoicesItem.lockedTypeValue)));
                                    }
                                }

                                // Shows the dimmed background behind the choices and hides the
                                // speaker's box or lone tap button, except in SMS mode where the
                                // phone stays.
                                activeChoiceHolder.parent.parent.Find("ChoicesTransparentBG").GetComponent<Animator>().Play("BGShow", 0, 0f);

                                if (textForActiveCharacter.text.Length > 0)
                                {
                                    if (!smsActive)
                                    {
                                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                                        
                                    }
                                }
                                else
                                {
                                    if (!smsActive)
                                    {
                                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideOnlyTapButton", 0, 0f);
                                        
                                    }
                                }

                                activeChoiceHolder.parent.GetComponent<Animator>().Play("ShowChoices", 0, 0f);
                                cannotClickAgainOnResponse = false;
                            }
                        }
                        break;
                }
            }
            else
            {
                // A tap during typing shows the whole line only if the game allows it and no
                // emotion is being applied.
                if (!showFullMessage && GlobalVariables.showFullMessageOnClick)
                {
                    if (!waitForEmotion)
                    {
                        showFullMessage = true;
                    }
                }
            }
        }
        else
        {
            // The first tap after an SMS arrives plays OpenSMS, resumes the queued actions
            // (including the line display) and then runs deferred typing if any is still waiting.
            // A phone call does the same without the SMS animation.
            mustClickToContinueActivity = false;
            if (smsActive)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Play("OpenSMS", 0, 0f);
                CheckAndExecuteAction();
                if (doAction != null)
                {
                    doAction(string.Empty);
                    doAction = null;
                }
            }
            else
            {
                if (phoneCallActive > 0)
                {
                    CheckAndExecuteAction();
                    if (doAction != null)
                    {
                        doAction(string.Empty);
                        doAction = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Advances past the current item without showing anything: to the next sibling, up out of a
    /// finished branch (repeating the check at the outer level), or to the chapter end. Items with
    /// unmet conditions and answers without a branch come here.
    /// </summary>
    public void SkipStoryItem()
    {
        if (currentStoryItemIndex < currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].ParentNode.SelectNodes("storyItem").Count - 1)
        {
            currentStoryItemIndexList[currentStoryItemIndexList.Count - 1]++;
            currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
            LoadStoryItem(currentStoryItemIndex);
        }
        else
        {
            if (currentStoryItemNodeList.Count > 1)
            {
                currentStoryItemNodeList.RemoveAt(currentStoryItemNodeList.Count - 1);
                currentStoryItemIndexList.RemoveAt(currentStoryItemIndexList.Count - 1);
                RemoveLastNestedNodeResponse();
                currentStoryItemIndex = currentStoryItemIndexList[currentStoryItemIndexList.Count - 1];
                canTapToContinue = true;
                SkipStoryItem();
            }
            else
            {
                EndChapter();
            }
        }
    }

    /// <summary>
    /// Handles the chosen answer. It stops a running countdown, runs the answer's actions and hides
    /// the choices. If the answer has a branch, it enters it; otherwise it skips to the item after
    /// the choice.
    /// </summary>
    public void HandleResponse(int responseID)
    {
        //in case choice with time
        if (timeForChoiceIsPresent)
        {
            timeForChoiceIsPresent = false;
        }

        // Only the first answer with this response ID has its actions run.
        for (int i= 0; i< currentChoicesItem.answers.Count; ++i)
        {
            if (currentChoicesItem.answers[i].idResponse == responseID)
            {
                HandleActions(currentChoicesItem.answers[i].action);
                break;
            }
        }
        activeChoiceHolder.parent.parent.Find("ChoicesTransparentBG").GetComponent<Animator>().Play("BGHide", 0, 0f);
        activeChoiceHolder.parent.GetComponent<Animator>().Play("HideChoices", 0, 0f);

        // The response ID is the position among the choice node's storyItem children, so
        // idResponse 1 means the second storyItem child. A branch exists when that child has
        // storyItem children of its own.
        if (currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].SelectNodes("storyItem").Item(responseID).SelectNodes("storyItem").Count > 0)
        {
            // Saves the branch step and pushes a new level starting at index 0, so the first node
            // inside the answer is loaded next.
            SaveNestedNodeResponse(responseID, currentStoryItemIndex);
            currentStoryItemIndex = 0;
            currentStoryItemIndexList.Add(currentStoryItemIndex);
            XmlNode tempNode = currentStoryItemNodeList[currentStoryItemNodeList.Count - 1].SelectNodes("storyItem").Item(responseID).
                SelectNodes("storyItem").Item(currentStoryItemIndex);
            currentStoryItemNodeList.Add(tempNode);

            responseSelected = false;
            lastMessageType_left = lastMessageType_right = -1;
            LoadStoryItem(currentStoryItemIndex);
        }
        else
        {
            // Resetting both sides to -1 makes the next box animate in from scratch after the
            // choices closed.
            lastMessageType_left = lastMessageType_right = -1;
            responseSelected = false;
            SkipStoryItem();
        }

        SoundManager.Instance.Play_ButtonClick();
    }

    /// <summary>
    /// Adds a new condition to the global and current-chapter lists and takes it off the cleared
    /// list. It rewrites both PlayerPrefs strings with the whole lists joined by '#'. A condition
    /// already present changes nothing.
    /// </summary>
    private void AddCondition(string newCondition)
    {
        if (!listOfConditionsGlobal.Contains(newCondition))
        {
            listOfConditionsGlobal.Add(newCondition);
            listOfConditionsCurrentChapter.Add(newCondition);
            if (listOfClearedConditions.Contains(newCondition))
            {
                listOfClearedConditions.Remove(newCondition);
            }
            PlayerPrefs.SetString("Conditions_Chapter" + GlobalVariables.currentChapterSelected, string.Join("#", listOfConditionsCurrentChapter.ToArray()));
            PlayerPrefs.SetString("ClearedConditions", string.Join("#", listOfClearedConditions.ToArray()));

            // Witch alignment is recomputed only for conditions whose names contain GoodWitch or
            // BadWitch.
            if (newCondition.Contains("GoodWitch") || newCondition.Contains("BadWitch"))
            {
                GameObject.Find("GlobalVariables").GetComponent<GlobalVariables>().CheckWitchAlignment();
            }
        }
    }

    /// <summary>
    /// Removes a present condition from both lists and records it as cleared. A condition set in an
    /// earlier chapter isn't in this chapter's list, but the cleared entry still keeps LoadProgress
    /// from restoring it.
    /// </summary>
    private void RemoveCondition(string conditionToRemove)
    {
        if (listOfConditionsGlobal.Contains(conditionToRemove))
        {
            listOfConditionsGlobal.Remove(conditionToRemove);
            listOfConditionsCurrentChapter.Remove(conditionToRemove);
            if (!listOfClearedConditions.Contains(conditionToRemove))
            {
                listOfClearedConditions.Add(conditionToRemove);
            }

            PlayerPrefs.SetString("Conditions_Chapter" + GlobalVariables.currentChapterSelected, string.Join("#", listOfConditionsCurrentChapter.ToArray()));
            PlayerPrefs.SetString("ClearedConditions", string.Join("#", listOfClearedConditions.ToArray()));

            if (conditionToRemove.Contains("GoodWitch") || conditionToRemove.Contains("BadWitch"))
            {
                GameObject.Find("GlobalVariables").GetComponent<GlobalVariables>().CheckWitchAlignment();
            }
        }
    }

    /// <summary>
    /// Empties both lists and deletes the stored conditions of every unlocked chapter, then resets
    /// witch alignment to 0. The cleared list and its key are left as they are.
    /// </summary>
    private void ClearAllConditions()
    {
        listOfConditionsGlobal.Clear();
        listOfConditionsCurrentChapter.Clear();
        for (int i = 1; i <= GlobalVariables.lastUnlockedChapter; ++i)
        {
            if (PlayerPrefs.HasKey("Conditions_Chapter" + i))
            {
                PlayerPrefs.DeleteKey("Conditions_Chapter" + i);
            }
        }
        GlobalVariables.witchAlignment = 0;
    }
    
    /// <summary>
    /// Public check against the global list, which already excludes cleared conditions.
    /// </summary>
    public bool CheckIfConditionsExists(string conditionToCheck)
    {
        return listOfConditionsGlobal.Contains(conditionToCheck);
    }

    /// <summary>
    /// Returns the sprite of the first thumbnail entry whose actor name matches, or null if none
    /// does.
    /// </summary>
    Sprite FindThumbnail(string nameForSearch)
    {
        for (int i = 0; i < scriptableObjectChapter.scriptableObj.characterThumbnails.Length; i++)
        {
            if (scriptableObjectChapter.scriptableObj.characterThumbnails[i].actorName.Equals(nameForSearch))
            {
                return scriptableObjectChapter.scriptableObj.characterThumbnails[i].thumbnail;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the first '#' token containing "DressUp" and reads the item name after the first '_'
    /// and the actor after the second. For example "DressUpOutfit_Dress2_Anna" looks up Dress2 for
    /// Anna, and "DressUpHair_Bun" looks up Bun for Me. Anima2D chapters keep the current sprite.
    /// </summary>
    void SetDressUpThumbnails(Image image, string actionDetails)
    {
        if (actionDetails.Contains("Outfit"))
        {
            if (scriptableObjectChapter.scriptableObj.characterTypeIsAnima2D)
            {
                //no thumbnails for anima2D characters
            }
            else
            {
                string[] tempArray = actionDetails.Split('#');
                string objectiveString = string.Empty;
                for (int i = 0; i < tempArray.Length; ++i)
                {
                    if (tempArray[i].Contains("DressUp"))
                    {
                        objectiveString = tempArray[i];
                        break;
                    }
                }
                // Without a third part the target actor is "Me".
                string whom = objectiveString.Split('_').Length > 2 ? objectiveString.Split('_')[2] : "Me";
                image.sprite = FindClothesThumbs_Simple2D(objectiveString.Split('_')[1], whom);
            }
        }
        else if (actionDetails.Contains("Hair"))
        {
            if (scriptableObjectChapter.scriptableObj.characterTypeIsAnima2D)
            {
                //no thumbnails for anima2D characters
            }
            else
            {
                string[] tempArray = actionDetails.Split('#');
                string objectiveString = string.Empty;
                for (int i = 0; i < tempArray.Length; ++i)
                {
                    if (tempArray[i].Contains("DressUp"))
                    {
                        objectiveString = tempArray[i];
                        break;
                    }
                }
                string whom = objectiveString.Split('_').Length > 2 ? objectiveString.Split('_')[2] : "Me";
                image.sprite = FindHairstylesThumbs_Simple2D(objectiveString.Split('_')[1], whom);
            }
        }
    }

    /// <summary>
    /// Looks up the actor and then the outfit by name in the chapter asset; null when either is
    /// missing.
    /// </summary>
    Sprite FindClothesThumbs_Simple2D(string nameForSearch, string actorName)
    {
        int indexActor = scriptableObjectChapter.scriptableObj.GetIndexOfActor(actorName);
        if (indexActor >= 0)
        {
            int index = scriptableObjectChapter.scriptableObj.GetIndexOfClothes2D(nameForSearch, indexActor);
            if (index >= 0)
            {
                return scriptableObjectChapter.scriptableObj.characterThumbnails[indexActor].clothesSimple[index].thumbnail;
            }
        }
        return null;
    }

    /// <summary>
    /// Same lookup for a hairstyle.
    /// </summary>
    Sprite FindHairstylesThumbs_Simple2D(string nameForSearch, string actorName)
    {
        int indexActor = scriptableObjectChapter.scriptableObj.GetIndexOfActor(actorName);
        if (indexActor >= 0)
        {
            int index = scriptableObjectChapter.scriptableObj.GetIndexOfHair2D(nameForSearch, indexActor);
            if (index >= 0)
            {
                return scriptableObjectChapter.scriptableObj.characterThumbnails[indexActor].hairstylesSimple[index].thumbnail;
            }
        }
        return null;
    }

    /// <summary>
    /// Eases the character horizontally to the centre, then hides the text and name boxes and
    /// starts selfie mode.
    /// </summary>
    IEnumerator PositionForSelfie()
    {
        float interpolationFactor = 0.2f;

        float x = activeCharacter.GetComponent<RectTransform>().anchoredPosition.x;
        // Each frame x moves toward 0 by a factor that starts at 0.2 and grows by deltaTime, so
        // the motion speeds up. For example x = 300 gives 240 on the first frame.
        while (Mathf.Abs(x) > 1f)
        {
            x = Mathf.Lerp(x, 0, interpolationFactor);
            activeCharacter.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
            interpolationFactor += Time.deltaTime;
            // Yielding a number waits one frame in a Unity coroutine.
            yield return Time.deltaTime;
        }
        if (textForActiveCharacter != null)
        {
            textForActiveCharacter.transform.parent.gameObject.SetActive(false);
        }
        if (nameForActiveCharacter != null)
        {
            nameForActiveCharacter.transform.parent.gameObject.SetActive(false);
        }
        activeCharacter.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        SelfieHandler.Instance.PrepareForSelfieMode();
    }

    //after done with action restore variables to represent normal gameplay state
    public void SelfieDone()
    {
        // Undoes the selfie setup and counts the line as shown. If more blocking priorities follow
        // the selfie's own entry, the queue continues; otherwise the character is hidden and the
        // story advances as on a tap.
        characterSetWithAction = false;

        transform.parent.GetChild(0).gameObject.SetActive(true);

        if (textForActiveCharacter != null)
        {
            textForActiveCharacter.transform.parent.gameObject.SetActive(true);
        }
        if (nameForActiveCharacter != null)
        {
            nameForActiveCharacter.transform.parent.gameObject.SetActive(true);
        }
        animationForActionIsActive = false;
        // Counts the line as shown, as TypeText does after typing.
        currentStoryLineIndex++;
        canTapToContinue = true;
        activeCharacter.gameObject.SetActive(true);
        Instance.activeCharacter.GetChild(0).GetComponent<Animator>().Play("PoseIdle", 0, 0f);
        animateCharacterOverride = true;

        // More than one entry means priorities beyond the selfie's own are still waiting.
        if (stackOfPriorities.Count > 1)
        {
            CheckAndExecuteAction();
        }
        else
        {
            activeCharacter.gameObject.SetActive(false);
            ShowFullText();
        }
    }

    /// <summary>
    /// Invoked 5 s after a line finishes typing unless a tap cancelled it.
    /// </summary>
    void ShowTutorial()
    {
        tutorialHolder.SetActive(true);
    }

    /// <summary>
    /// True while a timed choice is open; HandleResponse clears it, which ends the countdown loop.
    /// </summary>
    bool timeForChoiceIsPresent = false;
    /// <summary>
    /// Waits 0.25 s, then drains the fill from 1 to 0 over questionTimeValue seconds; at 2.5 s of a
    /// 10 s timer the fill is 0.75. If the time runs out with the choice still open, one answer is
    /// picked automatically.
    /// </summary>
    IEnumerator SetTimeForLockedChoice(Image questionTimeImage, int questionTimeValue, int numberOfAnswers=0)
    {
        yield return new WaitForSeconds(0.25f);
        float timeStartClick = Time.time;
        while (Time.time - timeStartClick <= questionTimeValue && timeForChoiceIsPresent)
        {
            float step = (Time.time - timeStartClick) / questionTimeValue;
            questionTimeImage.fillAmount = 1 - step;
            yield return null;
        }
        if (timeForChoiceIsPresent)
        {
            questionTimeImage.fillAmount = 0;
            // Image-only layouts are children 0, 1 and 2 for two, three and four answers, and the
            // first slot of the matching layout is selected.
            if (currentChoicesItem.isImageOnly)
            {
                switch (numberOfAnswers)
                {
                    case 2:
                        activeChoiceHolder.GetChild(0).GetChild(0).GetComponent<ChoiceButton>().SelectChoice();
                        break;
                    case 3:
                        activeChoiceHolder.GetChild(1).GetChild(0).GetComponent<ChoiceButton>().SelectChoice();
                        break;
                    case 4:
                        activeChoiceHolder.GetChild(2).GetChild(0).GetComponent<ChoiceButton>().SelectChoice();
                        break;
                }
            }
            else
            {
                // In text mode the question panel is the last child and answers[0] sits just above
                // it, so the first answer in the XML is chosen.
                activeChoiceHolder.GetChild(activeChoiceHolder.childCount - 2).GetComponent<ChoiceButton>().SelectChoice();
            }
        }
    }

    /// <summary>
    /// Fills the shared dialog with the leave-chapter texts and remembers that YES returns home.
    /// </summary>
    public void ButtonHomeClicked()
    {
        popupDialog.Find("AnimationHolder/Body/HeaderHolder/Header/Title").GetComponent<TextMeshProUGUI>().text = LanguageManager.exitChapter;
        popupDialog.Find("AnimationHolder/Body/TextHolder/TextBody").GetComponent<TextMeshProUGUI>().text = LanguageManager.areYouSureReturnToChapterSelection;
        popupDialog.Find("AnimationHolder/Body/ButtonYES/TextYES").GetComponent<TextMeshProUGUI>().text = LanguageManager.yes;
        popupDialog.Find("AnimationHolder/Body/ButtonNO/TextNO").GetComponent<TextMeshProUGUI>().text = LanguageManager.no;
        menuManager.ShowPopUpMenu(popupDialog.gameObject);
        dialogFunctions = DialogFunctions.ReturnToHome;
    }

    /// <summary>
    /// Reuses the same dialog to offer a video for unlocking an answer; YES then unlocks.
    /// </summary>
    public void AnswerLockedForVideoClicked()
    {
        popupDialog.Find("AnimationHolder/Body/HeaderHolder/Header/Title").GetComponent<TextMeshProUGUI>().text = "";
        popupDialog.Find("AnimationHolder/Body/TextHolder/TextBody").GetComponent<TextMeshProUGUI>().text = LanguageManager.wouldYouLikeToWatchVideoAndUnlockThisChoice;
        popupDialog.Find("AnimationHolder/Body/ButtonYES/TextYES").GetComponent<TextMeshProUGUI>().text = LanguageManager.yes;
        popupDialog.Find("AnimationHolder/Body/ButtonNO/TextNO").GetComponent<TextMeshProUGUI>().text = LanguageManager.no;
        menuManager.ShowPopUpMenu(popupDialog.gameObject);
        dialogFunctions = DialogFunctions.UnlockAnswer;
    }

    private Transform popupDialog, popupMessage;
    private MenuManager menuManager;

    /// <summary>
    /// Tells DoStuffOnDialogYES which action the shared dialog is open for.
    /// </summary>
    enum DialogFunctions { ReturnToHome, UnlockAnswer }

    private DialogFunctions dialogFunctions;

    /// <summary>
    /// Runs the action stored when the dialog was opened.
    /// </summary>
    public void DoStuffOnDialogYES()
    {
        switch (dialogFunctions)
        {
            case DialogFunctions.ReturnToHome:
                ReturnToMainScene();
                break;

            case DialogFunctions.UnlockAnswer:
                menuManager.ClosePopUpMenu(popupDialog.gameObject);
                // With buildApkFromUnity set, the answer is unlocked at once; otherwise a rewarded
                // video is requested.
                if (GlobalVariables.buildApkFromUnity)
                {
                    ChoiceButton.currentAnswerForUnlocking.AnswerUnlocked();
                }
                else
                {
                    AdsManager.Instance.IsVideoRewardAvailable(AdsManager.RewardVideoType.Choice);
                }
                break;
        }
    }

    /// <summary>
    /// Shows the message pop-up saying no video is available and plays the fail sound.
    /// </summary>
    public void VideoNotAvailablePopup()
    {
        popupMessage.Find("AnimationHolder/Body/HeaderHolder/Header/Title").GetComponent<TextMeshProUGUI>().text = LanguageManager.videoNotAvailable;
        popupMessage.Find("AnimationHolder/Body/TextHolder/TextBody").GetComponent<TextMeshProUGUI>().text = LanguageManager.videoIsNotAvailableAtTheMoment;
        menuManager.ShowPopUpMenu(popupMessage.gameObject);
        SoundManager.Instance.Play_FailSound();
    }

    /// <summary>
    /// Counts answers that are not hidden by a missing condition. Fewer than two visible gives -1,
    /// meaning all answers are shown. For example, 4 answers with one unmet gives 3, while 3
    /// answers with two unmet gives -1.
    /// </summary>
    int CheckForUnresolvedConditionsAndReturnAnswersNumber()
    {
        int numberOfAnswers = currentChoicesItem.answers.Count;
        for (int i = 0; i < currentChoicesItem.answers.Count; ++i)
        {
            if (currentChoicesItem.answers[i].lockedType.Equals("condition") && !listOfConditionsGlobal.Contains(currentChoicesItem.answers[i].lockedTypeValue))
            {
                numberOfAnswers--;
            }
        }
        if (numberOfAnswers < 2)
        {
            numberOfAnswers = -1;
        }
        return numberOfAnswers;
    }

    /// <summary>
    /// Shows an image-only choice. It picks the layout for the number of visible answers, fills its
    /// slots in order with thumbnails or dress-up previews, sets the question and optional
    /// countdown, and opens the choices.
    /// </summary>
    void ResolveImageOnlyChoice()
    {
        // Hides the first child of the holder's parent when it has content, so only the image
        // layout shows.
        if (activeChoiceHolder.parent.GetChild(0).childCount > 0)
        {
            activeChoiceHolder.parent.GetChild(0).gameObject.SetActive(false);
        }


        int holderChildIndex = -1;
        int holderChildIndex_secondary = -1;
        int searchIndex = -1;
        // With -1 the condition filter is turned off and every answer is placed.
        int numberOfAnswers = CheckForUnresolvedConditionsAndReturnAnswersNumber();
        bool forceConditions = false;
        if (numberOfAnswers == -1)
        {
            forceConditions = true;
            numberOfAnswers = currentChoicesItem.answers.Count;
        }

        // Layout children exist for two, three and four answers; the other two layouts are
        // switched off.
        switch (numberOfAnswers)
        {
            case 2: //holder 1 is enabled
                holderChildIndex = 1;
                holderChildIndex_secondary = 2;
                searchIndex = 0;
                break;
            case 3: //holder 2 is enabled
                holderChildIndex = 0;
                holderChildIndex_secondary = 2;
                searchIndex = 1;
                break;
            case 4: //holder 3 is enabled
                holderChildIndex = 0;
                holderChildIndex_secondary = 1;
                searchIndex = 2;
                break;
        }

        //enabling proper holder
        if (searchIndex != -1)
        {
            // searchIndex is the layout to show; the two other indexes are the layouts to switch
            // off.
            if (activeChoiceHolder.GetChild(holderChildIndex).gameObject.activeSelf)
            {
                activeChoiceHolder.GetChild(holderChildIndex).gameObject.SetActive(false);
            }
            if (activeChoiceHolder.GetChild(holderChildIndex_secondary).gameObject.activeSelf)
            {
                activeChoiceHolder.GetChild(holderChildIndex_secondary).gameObject.SetActive(false);
            }

            activeChoiceHolder.GetChild(searchIndex).gameObject.SetActive(true);
        }

        activeAnswersHolderImagesOnly = activeChoiceHolder.GetChild(searchIndex);

        //setting up active choices
        int shownAnswerIndex = 0;
        // shownAnswerIndex advances only for answers that are shown, so the slots fill without gaps.
        for (int i = 0; i < currentChoicesItem.answers.Count; ++i)
        {
            // Answers with an unmet condition take no slot unless the filter is off.
            if (!forceConditions)
            {
                if (currentChoicesItem.answers[i].lockedType.Equals("condition") && !listOfConditionsGlobal.Contains(currentChoicesItem.answers[i].lockedTypeValue))
                {
                    continue;
                }
            }

            // Clears the slot's lock markers left from an earlier choice before CheckLockedAnswer
            // sets the current ones.
            ResetLockedObjectsForCurrentAnswer(activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).Find("LockedHolder"));

            // Dress-up answers show child 1, whose image children hold hair (0) and outfit (1);
            // other answers show child 0 with the answer's thumbnail.
            if (currentChoicesItem.answers[i].action.Contains("DressUp"))
            {
                activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(0).gameObject.SetActive(false);
                activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(1).gameObject.SetActive(true);
                if (currentChoicesItem.answers[i].action.Contains("DressUpOutfit") || currentChoicesItem.answers[i].action.Contains("DressUpAll"))
                {
                    activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(1).GetChild(1).GetComponent<Image>().enabled = true;
                    SetDressUpThumbnails(activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(1).GetChild(1).GetComponent<Image>(),
                        currentChoicesItem.answers[i].action);
                }
                if (currentChoicesItem.answers[i].action.Contains("DressUpHair") || currentChoicesItem.answers[i].action.Contains("DressUpAll"))
                {
                    activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(1).GetChild(0).GetComponent<Image>().enabled = true;
                    SetDressUpThumbnails(activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(1).GetChild(0).GetComponent<Image>(),
                        currentChoicesItem.answers[i].action);
                }

                // With hold-to-answer the button gets its fill image; true selects the dress-up
                // variant.
                if (GlobalVariables.holdClickToAnswer)
                {
                    activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetComponent<ChoiceButton>().SetAppropriateFillImage(true);
                }

            }
            else
            {
                if (activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(1).gameObject.activeSelf)
                {
                    activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(0).gameObject.SetActive(true);
                    activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(1).gameObject.SetActive(false);
                }

                activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetChild(0).GetChild(0).GetComponent<Image>().sprite = currentChoicesItem.answers[i].thumbnail;

                if (GlobalVariables.holdClickToAnswer)
                {
                    activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetComponent<ChoiceButton>().SetAppropriateFillImage();
                }
            }
            activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetComponent<ChoiceButton>().responseID = currentChoicesItem.answers[i].idResponse;
            activeAnswersHolderImagesOnly.GetChild(shownAnswerIndex).GetComponent<ChoiceButton>().CheckLockedAnswer(currentChoicesItem.answers[i].lockedType, currentChoicesItem.answers[i].lockedTypeValue);

            shownAnswerIndex++;
        }

        // The last child of the layout is the question panel.
        activeAnswersHolderImagesOnly.GetChild(activeAnswersHolderImagesOnly.childCount - 1).Find("Text").GetComponent<TextMeshProUGUI>().text = currentChoicesItem.question.text;



        //setting up time for locked choice, if there is
        if (currentChoicesItem.lockedType.Equals("time"))
        {
            // The answer count is passed on so the countdown can pick the right layout when time
            // runs out.
            timeForChoiceIsPresent = true;
            activeAnswersHolderImagesOnly.GetChild(activeAnswersHolderImagesOnly.childCount - 1).Find("QuestionTime").gameObject.SetActive(true);
            StartCoroutine(SetTimeForLockedChoice(activeAnswersHolderImagesOnly.GetChild(activeAnswersHolderImagesOnly.childCount - 1).Find("QuestionTime/QuestionTimeProgress").GetComponent<Image>(),
                int.Parse(currentChoicesItem.lockedTypeValue), numberOfAnswers));
        }
        else
        {
            if (activeAnswersHolderImagesOnly.GetChild(activeAnswersHolderImagesOnly.childCount - 1).Find("QuestionTime").gameObject.activeSelf)
            {
                activeAnswersHolderImagesOnly.GetChild(activeAnswersHolderImagesOnly.childCount - 1).Find("QuestionTime").gameObject.SetActive(false);
            }
        }

        //transitioning in
        activeChoiceHolder.parent.parent.Find("ChoicesTransparentBG").GetComponent<Animator>().Play("BGShow", 0, 0f);

        // Hides the speaker's box or lone tap button behind the choices, except in SMS mode.
        if (textForActiveCharacter.text.Length > 0)
        {
            if (!smsActive)
            {
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
            }
        }
        else
        {
            if (!smsActive)
            {
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideOnlyTapButton", 0, 0f);
            }
        }

        activeChoiceHolder.parent.GetComponent<Animator>().Play("ShowChoices", 0, 0f);
        cannotClickAgainOnResponse = false;
    }

    /// <summary>
    /// Switches off the first four children of a slot's LockedHolder.
    /// </summary>
    void ResetLockedObjectsForCurrentAnswer(Transform lockedHolder)
    {
        if (lockedHolder.GetChild(0).gameObject.activeSelf)
        {
            lockedHolder.GetChild(0).gameObject.SetActive(false);
        }
        if (lockedHolder.GetChild(1).gameObject.activeSelf)
        {
            lockedHolder.GetChild(1).gameObject.SetActive(false);
        }
        if (lockedHolder.GetChild(2).gameObject.activeSelf)
        {
            lockedHolder.GetChild(2).gameObject.SetActive(false);
        }
        if (lockedHolder.GetChild(3).gameObject.activeSelf)
        {
            lockedHolder.GetChild(3).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the top bar's world y at the screen top, or lower by the banner height in pixels when a
    /// banner shows. Pixels are converted with the main camera at depth 10.
    /// </summary>
    public void RegulateInterfaceHeight(bool bannerShowing)
    {
        Transform interfaceTop = transform.parent.Find("MainMenu/AnimationHolder/Interface_Top");
        if (interfaceTop != null)
        {
            if (bannerShowing)
            {
                interfaceTop.position = new Vector3(interfaceTop.position.x,
                    Camera.main.ScreenToWorldPoint(new Vector3(0f, Screen.height - AdsManager.Instance.GetBannerHeight(), 10f)).y, interfaceTop.position.z);
            }
            else
            {
                interfaceTop.position = new Vector3(interfaceTop.position.x,
                    Camera.main.ScreenToWorldPoint(new Vector3(0f, Screen.height, 10f)).y, interfaceTop.position.z);
            }
        }
    }

    /// <summary>
    /// Entry point for the name pop-up; the work runs as a coroutine because it waits before
    /// resuming the story.
    /// </summary>
    public void PlayerNameChanged(GameObject inputField)
    {
        StartCoroutine(PlayerNameChangedCoroutine(inputField));
    }

    /// <summary>
    /// An empty name shows the error text, plays the fail sound and leaves the pop-up open. A valid
    /// name is stored and saved, the pop-up closes and the story resumes after a short wait.
    /// </summary>
    IEnumerator PlayerNameChangedCoroutine(GameObject inputField)
    {
        string inputName = inputField.GetComponent<TMP_InputField>().text;

        if (inputName.Length == 0)
        {
            transform.parent.GetComponent<MenuManager>().currentPopUpMenu.transform.Find("AnimationHolder/Body/TextHolder/TextError").GetComponent<TextMeshProUGUI>().enabled = true;
            SoundManager.Instance.Play_FailSound();
        }
        else
        {
            transform.parent.GetComponent<MenuManager>().currentPopUpMenu.transform.Find("AnimationHolder/Body/TextHolder/TextError").GetComponent<TextMeshProUGUI>().enabled = false;
            // The new name is used for "Me" and for "****" in typed text from now on.
            mainActorCustomName = inputField.GetComponent<TMP_InputField>().text;
            transform.parent.GetComponent<MenuManager>().ClosePopUpMenu("PopUpEnterCharacterName");
            PlayerPrefs.SetString("CustomPlayerName", mainActorCustomName);
            PlayerPrefs.Save();

            // More priorities than the ChangePlayerName entry means other blocking actions follow,
            // so the queue continues after 0.35 s.
            if (stackOfPriorities.Count > 1)
            {
                yield return new WaitForSeconds(0.35f);
                CheckAndExecuteAction();
            }
            else
            {
                yield return new WaitForSeconds(0.5f);

                // Otherwise, after 0.5 s, several queued delegates are still drained; with at most
                // one, the line is shown directly.
                if (actionStack.Count > 1)
                {
                    CheckAndExecuteAction();
                }
                else
                {
                    // A line with empty text has nothing to read, so the story also advances as on
                    // a tap.
                    if (!temporaryLineForVariousPurposes.text.Equals(string.Empty))
                    {
                        ShowNextLineAfterAction();
                    }
                    else
                    {
                        ShowNextLineAfterAction();
                        ShowFullText();
                    }
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Only the latest unlocked chapter unlocks the next one; if that has a wait timer, the timer is
    /// started instead of unlocking it. The line position is cleared so replaying starts at the
    /// beginning.
    /// </summary>
    void EndChapter()
    {
        // Records the finished chapter; the next chapter is then unlocked or its wait timer
        // started as described above.
        GlobalVariables.lastCompletedChapter = GlobalVariables.currentChapterSelected;
        PlayerPrefs.SetInt("LastCompletedChapter", GlobalVariables.lastCompletedChapter);
        Debug.Log("THE END...of chapter");

        // Only when the next chapter has a positive wait time is a timer started for it instead of
        // unlocking it.
        if (GlobalVariables.currentChapterSelected == GlobalVariables.lastUnlockedChapter &&
            TimerTickChapters.Instance.totalTimesInSeconds.ContainsKey(GlobalVariables.lastUnlockedChapter + 1) &&
            TimerTickChapters.Instance.totalTimesInSeconds[GlobalVariables.lastUnlockedChapter + 1] > 0)
        {
            TimerTickChapters.Instance.AddTime(TimerTickChapters.Instance.totalTimesInSeconds[GlobalVariables.lastUnlockedChapter + 1],
                GlobalVariables.lastUnlockedChapter + 1, null);
        }
        else if (GlobalVariables.currentChapterSelected == GlobalVariables.lastUnlockedChapter)
        {
            // Without a timer the next chapter unlocks and the main scene is told to animate the
            // unlock.
            GlobalVariables.lastUnlockedChapter++;
            PlayerPrefs.SetInt("LastUnlockedChapter", GlobalVariables.lastUnlockedChapter);
            MainScene.animateChapterUnlock = true;
            PlayerPrefs.SetInt("MustAnimateChapterUnlock", 1);
        }

        //bring chapter index to 0, so it begins from the start if we select it
        PlayerPrefs.DeleteKey("CurrentStoryItemIndex");
        // Only the position keys are removed. Branch path, conditions and background stay in
        // PlayerPrefs.
        PlayerPrefs.DeleteKey("CurrentStoryLineIndex");
        PlayerPrefs.Save();

        // Starts the scene change to the main scene and restores settings and sounds for it.
        GlobalVariables.sceneToLoad = "MainScene";
        BackgroundHandler.Instance.TransitionON_LoadScene();
        AssetBundleManager.Instance.LoadGlobalSettingsAfterGameplay();
        SoundManager.Instance.CheckAndStopSounds();

        // Starts downloading the chapter two ahead if it isn't downloaded and is known. For
        // example, finishing chapter 3 requests "chapter05" and finishing chapter 9 requests
        // "chapter11".
        if (!PlayerPrefs.HasKey("DownloadedChapter" + (GlobalVariables.currentChapterSelected + 2)))
        {
            string tempChapterName = (GlobalVariables.currentChapterSelected + 2) >= 10 ? "chapter" + (GlobalVariables.currentChapterSelected + 2) :
                "chapter0" + (GlobalVariables.currentChapterSelected + 2);
            if (AssetBundleManager.Instance.ChapterData.ContainsKey(tempChapterName))
            {
                AssetBundleManager.Instance.ChapterDownlodOnlyFromGameplay(tempChapterName, GlobalVariables.currentChapterSelected + 2);
            }
        }
    }

    /// <summary>
    /// Leaves to the main scene without clearing progress, so the chapter resumes where it was, and
    /// saves the animated moment states.
    /// </summary>
    public void ReturnToMainScene()
    {
        MainScene.animateChapterUnlock = false;
        GlobalVariables.sceneToLoad = "MainScene";
        BackgroundHandler.Instance.TransitionON_LoadScene();
        AssetBundleManager.Instance.LoadGlobalSettingsAfterGameplay();
        SoundManager.Instance.CheckAndStopSounds();
        MomentsHandler.Instance.SaveState_AnimatedMoments();
    }

    /// <summary>
    /// Writes the current language's texts into the dialog and the tutorial hint.
    /// </summary>
    void RefreshTexts()
    {
        Transform body = transform.parent.Find("PopUps/PopUpDialog/AnimationHolder/Body");
        body.Find("HeaderHolder/Header/Title").GetComponent<TextMeshProUGUI>().text = LanguageManager.exitChapter;
        body.Find("TextHolder/TextBody").GetComponent<TextMeshProUGUI>().text = LanguageManager.areYouSureReturnToChapterSelection;
        body.Find("ButtonYES/TextYES").GetComponent<TextMeshProUGUI>().text = LanguageManager.yes;
        body.Find("ButtonNO/TextNO").GetComponent<TextMeshProUGUI>().text = LanguageManager.no;
        transform.Find("TutorialHolder/AnimationHolder/TapToContinueText").GetComponent<Text>().text = LanguageManager.tapToContinue;
    }

    public void PlaySoundButtonClick()
    {
        SoundManager.Instance.Play_ButtonClick();
    }

    /// <summary>
    /// Starts a static moment: raises the blocking flag, marks the moment active so SetupCharacter
    /// keeps bodies hidden, clears the stage and hands the moment name to MomentsHandler.
    /// </summary>
    public void MomentStartAction(string temporaryActionValue)
    {
        animationForActionIsActive = true;
        momentActive = true;
        if (textForActiveCharacter != null && !textForActiveCharacter.text.Equals(string.Empty))
        {
            if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
            {
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
            }
        }

        if (objectForCharacterPosition != null)
        {
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0f);
            objectForCharacterPosition = null;
        }
        // The next speaker after the moment animates in from scratch.
        animateCharacterOverride = true;
        lastMessageType_left = lastMessageType_right = -1;
        textForActiveCharacter = null;
        
        MomentsHandler.Instance.StartMomentStatic(temporaryActionValue);
    }

    /// <summary>
    /// Same stage clearing as MomentStartAction, then an animated moment is started instead of a
    /// static one.
    /// </summary>
    public void AnimatedMomentStartAction(string temporaryActionValue)
    {
        animationForActionIsActive = true;
        momentActive = true;
        if (textForActiveCharacter != null && !textForActiveCharacter.text.Equals(string.Empty))
        {
            if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
            {
                textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
            }
        }

        if (objectForCharacterPosition != null)
        {
            objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0f);
            objectForCharacterPosition = null;
        }
        animateCharacterOverride = true;
        lastMessageType_left = lastMessageType_right = -1;
        textForActiveCharacter = null;

        MomentsHandler.Instance.StartMomentAnimated(temporaryActionValue);
    }

    /// <summary>
    /// Changes the background with a fade and clears the stage. The name is saved so a reload shows
    /// it.
    /// </summary>
    void ChangeBgAction(string temporaryActionValue)
    {
        // Asking for the background already shown has nothing to animate, so the queue continues
        // at once.
        if (!BackgroundHandler.Instance.currentBgName.Equals(temporaryActionValue))
        {
            animationForActionIsActive = true;
            BackgroundHandler.Instance.bgActionAnimating = true;
            BackgroundHandler.Instance.currentBgName = temporaryActionValue;
            PlayerPrefs.SetString("CurrentBG", BackgroundHandler.Instance.currentBgName);
            PlayerPrefs.Save();
            BackgroundHandler.Instance.bgManager.scriptableObj.backgroundEffects = ChapterManager.BgEffects.FadeOutFadeIn; //setup transition effect
            BackgroundHandler.Instance.FindAndSetBackground(1.0f);
            if (textForActiveCharacter != null && !textForActiveCharacter.text.Equals(string.Empty))
            {
                if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                {
                    textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                }
            }
            if (objectForCharacterPosition != null)
            {
                objectForCharacterPosition.parent.GetComponent<Animator>().Play("Hide", 0, 0f);
                objectForCharacterPosition = null;
            }

            animateCharacterOverride = true;
            lastMessageType_left = lastMessageType_right = -1;
            textForActiveCharacter = null;
        }
        else
        {
            CheckAndExecuteAction();
        }
    }

    /// <summary>
    /// Swaps the speaker for the clock object and plays the ticking sound. The current line's actor
    /// becomes the previous speaker's name, so that name is shown while the clock is on stage.
    /// </summary>
    void ClockAction(string temporaryActionValue = "")
    {
        characterSetWithAction = true;
        if (activeCharacter != null)
        {
            if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
            }
            activeCharacter.gameObject.SetActive(false);
            activeCharacter.SetParent(allCharactersHolder);
            currentStoryLineItem.lines[currentStoryLineIndex].actor = activeCharacter.GetComponent<StoryCharacter>().name;
        }
        activeCharacter = allCharactersHolder.Find("Character_Narator_Clock");
        SoundManager.Instance.Play_ClockTicking();
    }

    /// <summary>
    /// Swaps the speaker for the calendar object like ClockAction. The calendar is randomized only
    /// when it isn't already animating; HandleActions stops it when a later line has no calendar.
    /// </summary>
    void CalendarAction(string temporaryActionValue = "")
    {
        characterSetWithAction = true;
        if (activeCharacter != null)
        {
            if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
            {
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
            }
            activeCharacter.gameObject.SetActive(false);
            activeCharacter.SetParent(allCharactersHolder);
            currentStoryLineItem.lines[currentStoryLineIndex].actor = activeCharacter.GetComponent<StoryCharacter>().name;
        }
        activeCharacter = allCharactersHolder.Find("Character_Narator_Calendar");
        if (!Calendar.animating)
        {
            Calendar.animating = true;
            activeCharacter.GetChild(0).GetChild(0).GetComponent<Calendar>().RandomizeCalendar();
        }
    }

    /// <summary>
    /// The first SMS parks the current actor, puts the phone on stage, sets the sender thumbnail,
    /// requires a tap to open it and records the Sms priority. It then places the phone at once
    /// through ShowNextLineAfterAction. A following SMS on an open phone only notes whether the
    /// sender changed and defers typing to SetupSMSparams.
    /// </summary>
    void SmsAction(string temporaryActionValue = "")
    {
        if (!smsActive)
        {
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
            }
            activeCharacter = allCharactersHolder.Find("Character_SMS");
            // The tap that opens the message is handled in ShowFullText's first branch.
            mustClickToContinueActivity = true;
            smsActive = true;
            characterSetWithAction = true;
            textObjectOverridenWithAction = true;
            animateCharacterSMS = false;
            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
                FindThumbnail(temporaryLineForVariousPurposes.actor);
            firstSMStype = 1;

            SoundManager.Instance.Play_SmsSound();
            // Because a priority now exists, ShowNextLine also queues a line display, which runs
            // when the tap resumes the queue.
            stackOfPriorities.Add((int)ActionPriorities.Sms);
            ShowNextLineAfterAction();
        }
        else
        {
            // Typing for this SMS waits for SetupSMSparams.
            waitForAnimateSMStexting = true;
            characterSetWithAction = true;
            // A change from one real sender to another replays the WriteSMS animation; the "SMS"
            // placeholder counts as no previous sender.
            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(temporaryLineForVariousPurposes.actor) &&
                !activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
            {
                animateCharacterSMS = true;
            }
            else
            {
                animateCharacterSMS = false;
            }
            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;

            if (!waitForAnimateSMStexting)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
                    FindThumbnail(temporaryLineForVariousPurposes.actor);
            }
        }

        // A previous HiddenSms overlay is turned off for this visible sender.
        if (hiddenSMSactive)
        {
            hiddenSMSactive = false;
            if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden") != null)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden").
                    GetComponent<Image>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Opens the phone for a message the player writes: same parking and flags as SmsAction, but
    /// with no tap to open, no priority and the WriteSMS opening animation (firstSMStype 2). Typing
    /// waits for SetupSMSparams.
    /// </summary>
    void SmsMeAction(string temporaryActionValue = "")
    {
        if (!smsActive)
        {
            waitForAnimateSMStexting = true;
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.parent = allCharactersHolder;
            }
            activeCharacter = allCharactersHolder.Find("Character_SMS");
            smsActive = true;
            characterSetWithAction = true;
            textObjectOverridenWithAction = true;
            animateCharacterSMS = false;
            if (!waitForAnimateSMStexting)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
                    FindThumbnail(temporaryLineForVariousPurposes.actor);
            }
            firstSMStype = 2;
        }
        else
        {
            waitForAnimateSMStexting = true;
            characterSetWithAction = true;
            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(temporaryLineForVariousPurposes.actor) &&
                !activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
            {
                animateCharacterSMS = true;
            }
            else
            {
                animateCharacterSMS = false;
            }
            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;

            if (!waitForAnimateSMStexting)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
                    FindThumbnail(temporaryLineForVariousPurposes.actor);
            }
        }

        if (hiddenSMSactive)
        {
            hiddenSMSactive = false;
            if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden") != null)
            {
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden").
                    GetComponent<Image>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Starts selfie mode: hides the first child of the parent, hides the text box, brings the
    /// line's actor forward and applies its emotion after 0.25 s. It then eases the actor to the
    /// centre before SelfieHandler takes over.
    /// </summary>
    void SelfieAction(string temporaryActionValue = "")
    {
        animationForActionIsActive = true;
        transform.parent.GetChild(0).gameObject.SetActive(false);
        if (textForActiveCharacter != null)
        {
            textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
        }

        if (activeCharacter != null)
        {
            activeCharacter.parent = allCharactersHolder;
        }
        lastMessageType_left = lastMessageType_right = -1;
        // The selfie actor comes from the current line, not from activeCharacter.
        activeCharacter = allCharactersHolder.Find("Character_" + temporaryLineForVariousPurposes.actor);
        if (!activeCharacter.gameObject.activeSelf)
        {
            activeCharacter.gameObject.SetActive(true);
        }
        activeCharacter.GetChild(0).GetComponent<Animator>().SetInteger("Emotion", 0);
        activeCharacter.GetChild(0).GetComponent<Animator>().Play("neutral", 1, 0f);
        currentEmotion = GetEmotionID(temporaryLineForVariousPurposes.emotion.ToLowerInvariant());
        Invoke("SetNewEmotion", 0.25f);
        characterSetWithAction = true;
        StartCoroutine(PositionForSelfie());
    }

    /// <summary>
    /// Starts an incoming call when no call is active: parks the actor, puts the Call object on
    /// stage with only the incoming-call panel showing and sets the caller thumbnail. The ring
    /// sound plays on every call of this action.
    /// </summary>
    void PhoneCallAction(string temporaryActionValue = "")
    {
        if (phoneCallActive == 0)
        {
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.parent = allCharactersHolder;
            }
            activeCharacter = allCharactersHolder.Find("Character_Call");
            phoneCallActive = 1;
            if (!activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.activeSelf)
            {
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.SetActive(false);
                }
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.SetActive(false);
                }
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.SetActive(true);
            }
            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
                FindThumbnail(temporaryLineForVariousPurposes.actor);
        }
        characterSetWithAction = true;
        SoundManager.Instance.Play_PhoneRinging();
    }

    /// <summary>
    /// Same as PhoneCallAction but for an outgoing call: the calling panel shows and the dialing
    /// sound plays.
    /// </summary>
    void PhoneCallMeAction(string temporaryActionValue = "")
    {
        if (phoneCallActive == 0)
        {
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
            }
            activeCharacter = allCharactersHolder.Find("Character_Call");
            phoneCallActive = 1;
            if (!activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.activeSelf)
            {
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.SetActive(false);
                }
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.SetActive(false);
                }
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.SetActive(true);
            }
            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
                FindThumbnail(temporaryLineForVariousPurposes.actor);
        }
        characterSetWithAction = true;
        SoundManager.Instance.Play_PhoneDialing();
    }

    /// <summary>
    /// Switches the call to talking. From no call it also parks the actor and hides the text box,
    /// and from ringing or no call it shows only the talking panel. It always sets state 2 and
    /// refreshes the thumbnail.
    /// </summary>
    void PhoneTalkingAction(string temporaryActionValue = "")
    {
        if (phoneCallActive == 1 || phoneCallActive == 0)
        {
            if (phoneCallActive == 0)
            {
                if (activeCharacter != null)
                {
                    if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                    {
                        activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                        activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
                    }
                    activeCharacter.gameObject.SetActive(false);
                    activeCharacter.parent = allCharactersHolder;
                }
                activeCharacter = allCharactersHolder.Find("Character_Call");
                if (textForActiveCharacter != null)
                {
                    if (textForActiveCharacter.transform.parent.parent.GetComponent<Animator>() != null)
                    {
                        textForActiveCharacter.transform.parent.parent.GetComponent<Animator>().Play("HideText", 0, 0f);
                    }
                }
            }

            if (!activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.activeSelf)
            {
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CallingHolder").gameObject.SetActive(false);
                }
                if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.activeSelf)
                {
                    activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/IncomingCallHolder").gameObject.SetActive(false);
                }
                activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/TalkingHolder").gameObject.SetActive(true);
            }
            // Resetting the sides makes the box animate in again once talking starts.
            lastMessageType_left = lastMessageType_right = -1;
        }
        phoneCallActive = 2;
        characterSetWithAction = true;
        activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumb").GetComponent<Image>().sprite =
            FindThumbnail(temporaryLineForVariousPurposes.actor);
    }

    /// <summary>
    /// The value is "Item" or "Item_Actor", for example "Dress2_Anna" dresses Anna and "Dress2"
    /// dresses Me. The rig type chooses the setup method, and the success sound plays only when the
    /// target is the character on stage.
    /// </summary>
    void DressUpOutfitAction(string temporaryActionValue)
    {
        string[] tempDressActionValue = temporaryActionValue.Split('_');
        string characterName = tempDressActionValue.Length == 2 ? tempDressActionValue[1] : "Me";
        if (activeCharacter != null && activeCharacter.GetComponent<StoryCharacter>().name.Equals(characterName))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter(tempDressActionValue[0]);
            }
            else
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(tempDressActionValue[0]);
            }
            SoundManager.Instance.Play_SuccessSound();
        }
        else
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupOutfitForCharacter(tempDressActionValue[0]);
            }
            else
            {
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(tempDressActionValue[0]);
            }
        }
    }

    /// <summary>
    /// Same rules as DressUpOutfitAction, applied to hair.
    /// </summary>
    void DressUpHairAction(string temporaryActionValue)
    {
        string[] tempDressActionValue = temporaryActionValue.Split('_');
        string characterName = tempDressActionValue.Length == 2 ? tempDressActionValue[1] : "Me";
        if (activeCharacter != null && activeCharacter.GetComponent<StoryCharacter>().name.Equals(characterName))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter(tempDressActionValue[0]);
            }
            else
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(tempDressActionValue[0]);
            }
            SoundManager.Instance.Play_SuccessSound();
        }
        else
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupHairForCharacter(tempDressActionValue[0]);
            }
            else
            {
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(tempDressActionValue[0]);
            }
        }
    }

    /// <summary>
    /// Applies the same item name to both outfit and hair.
    /// </summary>
    void DressUpAllAction(string temporaryActionValue)
    {
        string[] tempDressActionValue = temporaryActionValue.Split('_');
        string characterName = tempDressActionValue.Length == 2 ? tempDressActionValue[1] : "Me";
        if (activeCharacter != null && activeCharacter.GetComponent<StoryCharacter>().name.Equals(characterName))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter(tempDressActionValue[0]);
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter(tempDressActionValue[0]);
            }
            else
            {
                activeCharacter.GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(tempDressActionValue[0]);
                activeCharacter.GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(tempDressActionValue[0]);
            }
            SoundManager.Instance.Play_SuccessSound();
        }
        else
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupOutfitForCharacter(tempDressActionValue[0]);
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupHairForCharacter(tempDressActionValue[0]);
            }
            else
            {
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupOutfitForCharacter_simple2D(tempDressActionValue[0]);
                allCharactersHolder.Find("Character_" + characterName).GetComponent<StoryCharacter>().SetupHairForCharacter_simple2D(tempDressActionValue[0]);
            }
        }
    }

    /// <summary>
    /// Turns the grayscale camera effect on and records it so a reload keeps it, then continues the
    /// queue after 0.05 s. Without the effect on the camera the queue isn't continued here.
    /// </summary>
    void MemoryStartAction(string temporaryActionValue = "")
    {
        if (Camera.main.GetComponent<Grayscale>() != null)
        {
            Camera.main.GetComponent<Grayscale>().enabled = true;
            PlayerPrefs.SetInt("MemoryActive", 1);
            PlayerPrefs.Save();
            Invoke("CheckAndExecuteAction", 0.05f);
        }
    }

    /// <summary>
    /// Turns grayscale off, removes the saved flag and continues the queue after 0.05 s.
    /// </summary>
    void MemoryEndAction(string temporaryActionValue = "")
    {
        if (Camera.main.GetComponent<Grayscale>() != null)
        {
            Camera.main.GetComponent<Grayscale>().enabled = false;
            PlayerPrefs.DeleteKey("MemoryActive");
            PlayerPrefs.Save();
            Invoke("CheckAndExecuteAction", 0.05f);
        }
    }

    /// <summary>
    /// Like SmsAction, but the sender's thumbnail is covered by the hidden overlay and the phone
    /// isn't placed here; the queued line display places it after the tap. The flag lets the next
    /// Sms or SmsMe remove the overlay.
    /// </summary>
    void HiddenSmsAction(string temporaryActionValue = "")
    {
        if (!smsActive)
        {
            if (activeCharacter != null)
            {
                if (!activeCharacter.GetComponent<StoryCharacter>().actorIsSpecialType)
                {
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().CrossFade("DefaultPose", 0.0f); //reset animations
                    activeCharacter.Find("AnimationHolder").GetComponent<Animator>().Update(0f); //fix for editor recording clip issues
                }
                activeCharacter.gameObject.SetActive(false);
                activeCharacter.SetParent(allCharactersHolder);
            }
            activeCharacter = allCharactersHolder.Find("Character_SMS");
            mustClickToContinueActivity = true;
            smsActive = true;
            characterSetWithAction = true;
            textObjectOverridenWithAction = true;
            animateCharacterSMS = false;
            firstSMStype = 1;

            SoundManager.Instance.Play_SmsSound();
            stackOfPriorities.Add((int)ActionPriorities.Sms);
        }
        else
        {
            waitForAnimateSMStexting = true;

            characterSetWithAction = true;
            if (!activeCharacter.GetComponent<StoryCharacter>().name.Equals(temporaryLineForVariousPurposes.actor) &&
                !activeCharacter.GetComponent<StoryCharacter>().name.Equals("SMS"))
            {
                animateCharacterSMS = true;
            }
            else
            {
                animateCharacterSMS = false;
            }
            activeCharacter.GetComponent<StoryCharacter>().name = temporaryLineForVariousPurposes.actor;
        }

        if (activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden") != null)
        {
            activeCharacter.Find("AnimationHolder/PhoneHolder/TextHolder/CharacterThumbAndNameHolder/ThumbMask/CharacterThumbHidden").
                GetComponent<Image>().enabled = true;
        }
        hiddenSMSactive = true;
    }

    /// <summary>
    /// Sound and particle play actions record no priority, so they never hold back the queue.
    /// </summary>
    void PlaySoundAction(string temporaryActionValue)
    {
        SoundManagerChapters.Instance.PlaySound(temporaryActionValue);
    }

    void PlaySoundLoopAction(string temporaryActionValue)
    {
        SoundManagerChapters.Instance.PlaySoundLoop(temporaryActionValue);
    }

    /// <summary>
    /// StopSound recorded a priority, so it continues the queue itself.
    /// </summary>
    void StopSoundAction(string temporaryActionValue)
    {
        SoundManagerChapters.Instance.StopSound(temporaryActionValue);
        CheckAndExecuteAction();
    }

    void ParticlePlayFrontAction(string temporaryActionValue)
    {
        ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesFront", false);
    }

    void ParticlePlayBackAction(string temporaryActionValue)
    {
        ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesBack", false);
    }

    void ParticlePlayLoopFrontAction(string temporaryActionValue)
    {
        ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesFront", true);
    }

    void ParticlePlayLoopBackAction(string temporaryActionValue)
    {
        ChapterParticles.Instance.PlayParticle(temporaryActionValue, "ParticlesBack", true);
    }

    /// <summary>
    /// Particle stops also recorded a priority and continue the queue themselves.
    /// </summary>
    void ParticleStopAction(string temporaryActionValue)
    {
        ChapterParticles.Instance.StopParticle(temporaryActionValue, false);
        CheckAndExecuteAction();
    }

    void ParticleStopLoopAction(string temporaryActionValue)
    {
        ChapterParticles.Instance.StopParticle(temporaryActionValue, true);
        CheckAndExecuteAction();
    }

    /// <summary>
    /// The value must have exactly two '_'-separated parts, which are passed to MomentsHandler; any
    /// other shape is ignored.
    /// </summary>
    void AnimatedMomentPlayAnimationAction(string temporaryActionValue)
    {
        string[] tempArray = temporaryActionValue.Split('_');
        if (tempArray.Length == 2)
        {
            MomentsHandler.Instance.AnimatedMomentPlayAnimation(tempArray[0], tempArray[1]);
        }
    }

    void AnimatedMomentPlayAnimationFirstAction(string temporaryActionValue)
    {
        string[] tempArray = temporaryActionValue.Split('_');
        if (tempArray.Length == 2)
        {
            MomentsHandler.Instance.AnimatedMomentPlayAnimation(tempArray[0], tempArray[1]);
        }
    }

    //not used
    void TwistScreenStartAction(string temporaryActionValue = "")
    {
        transform.FindChild("BackgroundHolder/AnimationHolder/TwistScreen").GetComponent<Image>().sprite =
            transform.FindChild("BackgroundHolder/AnimationHolder/BG").GetComponent<Image>().sprite;
        transform.FindChild("BackgroundHolder/AnimationHolder/TwistScreen").GetComponent<Animator>().Play("Arrival");
    }

    void TwistScreenEndAction(string temporaryActionValue = "")
    {
        transform.FindChild("BackgroundHolder/AnimationHolder/TwistScreen").GetComponent<Animator>().Play("Departing");
    }

    /// <summary>
    /// Plays the arrival or departure of the frozen-screen overlay under this object.
    /// </summary>
    void FrozenScreenStartAction(string temporaryActionValue = "")
    {
        transform.FindChild("FrozenScreen/AnimationHolder").GetComponent<Animator>().Play("Arrival");
    }

    void FrozenScreenEndAction(string temporaryActionValue = "")
    {
        transform.FindChild("FrozenScreen/AnimationHolder").GetComponent<Animator>().Play("Departing");
    }

    /// <summary>
    /// Removes the oldest recorded priority and runs the next group of queued delegates. If the
    /// next priority differs, delegates run from the front while equal priorities follow each
    /// other. If no priorities remain, every queued delegate runs. For example, priorities [4, 7]
    /// with queue [MomentStart, PlaySound, ShowLine]: the first call pops 4 and runs MomentStart;
    /// the next call pops 7 and runs PlaySound and ShowLine.
    /// </summary>
    public void CheckAndExecuteAction()
    {
        if (stackOfPriorities.Count > 0)
        {
            prioritiesStackLastValue = stackOfPriorities[0];
            stackOfPriorities.RemoveAt(0);

            // If the next priority equals the removed one, nothing runs now; a later call removes
            // it.
            if (stackOfPriorities.Count > 0 && prioritiesStackLastValue != stackOfPriorities[0]) //don't have end as last element of priority, have NotPriority instead
            {
                int delegatesRun = 0;
                // delegatesRun is incremented before the loop condition reads
                // stackOfPriorities[delegatesRun - 1]. The index therefore never drops below zero,
                // provided a delegate was run in this pass.
                do
                {
                    if (actionStack.Count > 0)
                    {
                        ActionDelegate tempActionDelegate = actionStack[0];
                        actionStack.RemoveAt(0);
                        tempActionDelegate(parameterStack[0]);
                        parameterStack.RemoveAt(0);
                        delegatesRun++;
                    }
                } while (stackOfPriorities.Count > delegatesRun && stackOfPriorities[delegatesRun - 1] == stackOfPriorities[delegatesRun]);
            }
            else if (stackOfPriorities.Count == 0 && actionStack.Count > 0)
            {
                // Delegates run in queue order; both lists are emptied afterwards in pairs.
                for (int i = 0; i < actionStack.Count; ++i)
                {
                    actionStack[i](parameterStack[i]);
                }
                while (actionStack.Count > 0)
                {
                    actionStack.RemoveAt(0);
                    parameterStack.RemoveAt(0);
                }
            }
        }
        else
        {
            // With no priorities recorded, everything queued runs at once.
            if (actionStack.Count > 0)
            {
                for (int i = 0; i < actionStack.Count; ++i)
                {
                    actionStack[i](parameterStack[i]);
                }
                while (actionStack.Count > 0)
                {
                    actionStack.RemoveAt(0);
                    parameterStack.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Moves action tokens to the front in ActionPriorities order. For each priority in turn, every
    /// later token whose lowercase text contains that name is swapped into the next front slot. For
    /// example, "PlaySound_x#Sms#ChangeBg_y" becomes ChangeBg_y, Sms, PlaySound_x.
    /// </summary>
    void SortActionsByPriority()
    {
        System.Array priorities = System.Enum.GetValues(typeof(ActionPriorities));
        int sortedCount = 0;
        for (int priority = 0, len = priorities.Length; priority < len; ++priority)
        {
            for (int i = sortedCount; i < temporaryActions.Count; ++i)
            {
                // The match is a case-insensitive substring of the whole token, value included, so
                // AnimatedMomentStart sorts with MomentStart, HiddenSms and SmsMe with Sms, and
                // MemoryStart with Memory.
                if (temporaryActions[i].ToLowerInvariant().Contains(priorities.GetValue(priority).ToString().ToLowerInvariant()))
                {
                    string temp = temporaryActions[sortedCount];
                    temporaryActions[sortedCount] = temporaryActions[i];
                    temporaryActions[i] = temp;
                    sortedCount++;
                }
            }
        }
    }

    /// <summary>
    /// Holds the lines of one StoryLine item; the list passed in is kept by reference.
    /// </summary>
    public class StoryLine
    {
        public List<Line> lines;

        public StoryLine()
        {
            lines = new List<Line>();
        }

        public StoryLine(List<Line> newLines)
        {
            lines = newLines;
        }

        public void ClearAllLines()
        {
            lines.Clear();
        }

        public void AssignNewList(List<Line> newLines)
        {
            lines = newLines;
        }
    }

    /// <summary>
    /// Question and answers of one Choices item, with its layout type and lock. LoadStoryItem sets
    /// lockedType and type for every choice.
    /// </summary>
    public class Choices
    {
        public Line question;
        public List<Answer> answers;
        public string lockedTypeValue;
        public bool isImageOnly;
        public string lockedType = "normal";
        public string type = "TextWithOptionalImage";

        public Choices(Line newQuestion, List<Answer> newAnswers)
        {
            question = newQuestion;
            answers = newAnswers;
        }

        public void ClearAllAnswers()
        {
            answers.Clear();
        }
    }

    /// <summary>
    /// One line of text with its speaker, emotion and '#'-separated action string; an empty action
    /// means no actions.
    /// </summary>
    public class Line
    {
        public string actor;
        public string emotion;
        public string action;
        public string text;

        public Line(string newActor, string newEmotion, string newText, string newAction = "")
        {
            actor = newActor;
            emotion = newEmotion;
            action = newAction;
            text = newText;
        }
    }

    /// <summary>
    /// One answer of a choice. idResponse also selects the answer's branch among the choice's
    /// storyItem children.
    /// </summary>
    public class Answer
    {
        public int idResponse;
        public string text;
        public Sprite thumbnail;
        public string action;
        public string lockedTypeValue;
        public string lockedType = "free";

        /// <summary>
        /// In this overload the third argument becomes lockedTypeValue; LoadStoryItem uses the
        /// other overload.
        /// </summary>
        public Answer(int newIdResponse, string newText, string newPrice = "", Sprite newThumbnail = null, string newAction = "")
        {
            idResponse = newIdResponse;
            text = newText;
            lockedTypeValue = newPrice;
            thumbnail = newThumbnail;
            action = newAction;
        }

        public Answer(int newIdResponse, string newText, Sprite newThumbnail = null, string newAction = "", string newLockedType = "free", string newLockedTypeValue = "")
        {
            idResponse = newIdResponse;
            text = newText;
            thumbnail = newThumbnail;
            action = newAction;
            lockedType = newLockedType;
            lockedTypeValue = newLockedTypeValue;
        }
    }

    /// <summary>
    /// Name and sprite pair marked Serializable so it can be stored and edited with other
    /// serialized data.
    /// </summary>
    [Serializable]
    public class PhoneThumbnail
    {
        public string name;
        public Sprite thumbnail;
    }
}
