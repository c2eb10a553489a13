/*
 * Keeps game-wide settings and player progress in public static fields, which an instance of this
 * component fills in and keeps alive across scene loads. Awake stores the bundle identifier and
 * whether the RADSForever key exists in PlayerPrefs. Start then restores chapter progress from
 * PlayerPrefs and derives witchAlignment from the condition lists saved for each chapter.
 */
using UnityEngine;

public class GlobalVariables : MonoBehaviour
{
	[System.Serializable]
	private struct alignment
	{
		public alignment (int newValue, int newChapter, string newConditionName)
		{
			value = newValue; chapter = newChapter; conditionName = newConditionName;
		}
		public int value;
		public int chapter;
		public string conditionName;

	}

	//NATIVE ADS INTEGRATION
	[System.Serializable]
	public struct DualNativeAds
	{
		public string appName;
		public Sprite icon;
		public Sprite cover;
		public string URL;
	}

	//NOT USED BUT ADDED FOR FUTURE UNLOCKING OF LANGUAGES/PACKS/ETC. WHEN OPENING APP
	public enum AddValueType
	{
		unlockLanguage, nestoDrugo
	}


	/// <summary>
	/// Order matters because CheckWitchAlignment scans this array from the last entry backwards, so
	/// entries for later chapters take priority over earlier ones.
	/// </summary>
	private alignment[] alignments = new alignment[] { new alignment(-1, 5, "BadWitch"), new alignment(1, 5, "GoodWitch"), new alignment(-1, 8, "BadWitch2"), new alignment(1, 8, "GoodWitch2"), new alignment(-1, 9, "StayBadWitch"), new alignment(1, 9, "BecomeGoodWitch") };

	//*********PROGRESS************

	public static int lastUnlockedChapter = 1;
	public static int lastCompletedChapter = 0;
	//*********CHAPTERS************
	public static int numberOfChaptersInAPK = 2;
	public static int numberOfChaptersDownloaded = 0; //Music and Illustrations downloaded
	public static int currentChapterSelected = -1;
	//*********TYPE OF CHARACTERS************
	public static bool characterTypeIsAnima2D = false;
	public static int speedUpTimeInSeconds = 120;
	public static bool pingPongCharacterPositions = true;
	public static bool naratorHasNoCharacter = true;
	public static bool enableComingSoonChapter = true;
	public static bool lastChapter = true;
	//*********LOADING************
	public static bool showFullMessageOnClick;
	public static bool holdClickToAnswer;
	public static string sceneToLoad = string.Empty;

	public static bool removeAdsBought = false;

	public static bool allowBannerShowing = true;
	public static bool reduceComponents = true;

	public static float realBannerHeight = 0f;

	public static bool hasMonet;
	public static bool hasIAPS;
	public static string priceRemoveAds;
	public static bool thumbsForClothesAndHair;
	public static bool languagesLockedForVideo = false;
	public static bool selectUnlockedAnswerImmediately = false;
	public static bool buildApkFromUnity = false;
	public static bool allowDualAd = false;
	public static DualNativeAds dualNativeAd;
	public static AddValueType addValueType;

	public static float holdClickToAnswerTime = 0.35f;

	public static int witchAlignment = 0; //-1 bad witch, 0 neutral, 1 good witch

	public static bool _TestMode = false;

	public static bool setupCharacterNameInGameplay;

	public static string applicationID = string.Empty;

	void Awake()
	{
		//package is set in project settings/player under Other settings/package name!
		applicationID = Application.bundleIdentifier;
		// Keeps this object, and so the instance that set the statics, alive when scenes change.
		DontDestroyOnLoad(gameObject);

		// Only the presence of the key counts here; its stored value is never read.
		if (PlayerPrefs.HasKey("RADSForever"))
		{
			removeAdsBought = true;
		}
		else
		{
			removeAdsBought = false;
		}

		Debug.Log("PACKAGE NAME JE: " + Application.bundleIdentifier);
	}

	void Start()
	{
		// Without a saved key the defaults stay, so a new player starts with chapter 1 unlocked
		// and none completed.
		if (PlayerPrefs.HasKey("LastUnlockedChapter"))
		{
			lastUnlockedChapter = PlayerPrefs.GetInt("LastUnlockedChapter");
		}

		if (PlayerPrefs.HasKey("LastCompletedChapter"))
		{
			lastCompletedChapter = PlayerPrefs.GetInt("LastCompletedChapter");
		}

		// Runs after progress is loaded; it reads PlayerPrefs directly, so it can also be called
		// again after new conditions have been saved.
		CheckWitchAlignment();
	}

	public void DisableLog()
	{
		Debug.logger.logEnabled = false;
	}

	public void EnableTestMode()
	{
		_TestMode = true;
		Debug.Log("SETOVAN TEST MODE");
	}

	public void CheckWitchAlignment()
	{
		// Reset first so that a player with no matching condition ends up neutral (0).
		witchAlignment = 0;
		bool newWitchAlignmentFound = false;

		for (int i = alignments.Length - 1; i >= 0; i--)
		{
			if (PlayerPrefs.HasKey("Conditions_Chapter" + alignments[i].chapter))
			{
				// The saved value is a '#'-separated list of condition names, and matching is
				// exact and case-sensitive. Example: with Conditions_Chapter8 = "X#GoodWitch2" and
				// BadWitch saved for chapter 5, the chapter 9 entries find nothing, index 3
				// matches GoodWitch2, alignment becomes 1 and chapter 5 is never checked.
				string[] completedConditions = PlayerPrefs.GetString("Conditions_Chapter" + alignments[i].chapter).Split('#');

				for (int k = 0; k < completedConditions.Length; k++)
				{
					if (completedConditions[k].Equals(alignments[i].conditionName))
					{
						newWitchAlignmentFound = true;
						break;
					}
				}

				if (newWitchAlignmentFound)
				{
					witchAlignment = alignments[i].value;
				}
			}
			// Leaves the outer loop on the first match, so only the latest matching entry sets the
			// result.
			if (newWitchAlignmentFound)
			{
				break;
			}
		}
	}


}
