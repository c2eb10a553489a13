using UnityEngine;

/// <summary>
/// Picks the script language from the device once per launch and holds the interface texts that
/// StoryManager shows. Only English texts ship.
/// </summary>
public class LanguageManager : MonoBehaviour
{
    public static string selectedLanguage = "en";

    public static string exitChapter = "Exit chapter";
    public static string areYouSureReturnToChapterSelection = "Are you sure you want to return to chapter selection?";
    public static string yes = "Yes";
    public static string no = "No";
    public static string tapToContinue = "Tap to continue";
    public static string videoNotAvailable = "Video not available";
    public static string videoIsNotAvailableAtTheMoment = "Video is not available at the moment. Please try again later.";
    public static string wouldYouLikeToWatchVideoAndUnlockThisChoice = "Would you like to watch a video and unlock this choice?";

    void Awake()
    {
        // The codes are the ones StoryManager.GetChapter switches on; any other language is English.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.German: selectedLanguage = "de"; break;
            case SystemLanguage.Spanish: selectedLanguage = "es"; break;
            case SystemLanguage.French: selectedLanguage = "fr"; break;
            case SystemLanguage.Indonesian: selectedLanguage = "id"; break;
            case SystemLanguage.Italian: selectedLanguage = "it"; break;
            case SystemLanguage.Portuguese: selectedLanguage = "pt"; break;
            case SystemLanguage.Russian: selectedLanguage = "ru"; break;
            case SystemLanguage.SerboCroatian: selectedLanguage = "sr"; break;
            case SystemLanguage.Turkish: selectedLanguage = "tr"; break;
            default: selectedLanguage = "en"; break;
        }
    }
}
