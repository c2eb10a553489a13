using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Downloads the bundles (music and illustrations) of chapters that are not in the APK, and puts the
/// app's own settings back after a chapter changed them. Kept across scene loads with the other
/// persistent objects.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
    /// <summary>
    /// Bundle name, such as "chapter03", to its download address.
    /// </summary>
    public Dictionary<string, string> ChapterData = new Dictionary<string, string>();

    [Tooltip("The app's own settings, which a chapter's settings override while it is played")]
    public ChapterManager globalSettings;

    private static AssetBundleManager instance;

    public static AssetBundleManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(AssetBundleManager)) as AssetBundleManager;
            }
            return instance;
        }
    }

    public void ChapterDownlodOnlyFromGameplay(string chapterName, int chapterNumber)
    {
        StartCoroutine(DownloadChapter(chapterName, chapterNumber));
    }

    IEnumerator DownloadChapter(string chapterName, int chapterNumber)
    {
        WWW www = new WWW(ChapterData[chapterName]);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("DOWNLOAD OF " + chapterName + " FAILED: " + www.error);
            yield break;
        }

        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, chapterName), www.bytes);
        PlayerPrefs.SetInt("DownloadedChapter" + chapterNumber, 1);
        PlayerPrefs.Save();
        GlobalVariables.numberOfChaptersDownloaded++;
        Debug.Log("DOWNLOADED " + chapterName);
    }

    /// <summary>
    /// Undoes StoryManager.RefreshGlobalVariables.
    /// </summary>
    public void LoadGlobalSettingsAfterGameplay()
    {
        GlobalVariables.naratorHasNoCharacter = globalSettings.naratorHasNoCharacter;
        GlobalVariables.pingPongCharacterPositions = globalSettings.pingPongCharacterPositions;
        GlobalVariables.characterTypeIsAnima2D = globalSettings.characterTypeIsAnima2D;
        GlobalVariables.thumbsForClothesAndHair = globalSettings.thumbsForClothesAndHair;
    }
}
