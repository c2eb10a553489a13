using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The chapter list of the main scene. Each chapter item (Chapter01, Chapter02, ...) has a Lock and
/// a TimerText; the list stays hidden until TransitionDepartingAfterChapter reveals it.
/// </summary>
public class MainScene : MonoBehaviour
{
    /// <summary>
    /// Set when a chapter was unlocked, so the main scene plays its unlock once.
    /// </summary>
    public static bool animateChapterUnlock;

    public Transform chaptersHolder;
    public NativeAdChapterController nativeAdChapterController;

    private static MainScene instance;

    public static MainScene Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(MainScene)) as MainScene;
            }
            return instance;
        }
    }

    void Start()
    {
        // Survives a restart between the unlock and its animation.
        if (PlayerPrefs.HasKey("MustAnimateChapterUnlock"))
        {
            animateChapterUnlock = true;
        }
        StoryCharacter.deleteDressUpDueToResetProgress = false;

        for (int i = 1; i <= GlobalVariables.numberOfChaptersInAPK; i++)
        {
            // The chapter that is about to be unlocked keeps its lock until the unlock plays.
            chaptersHolder.Find(ChapterName(i) + "/Lock").gameObject.SetActive(i > GlobalVariables.lastUnlockedChapter ||
                (animateChapterUnlock && i == GlobalVariables.lastUnlockedChapter));
        }

        Transform nextChapter = chaptersHolder.Find(ChapterName(GlobalVariables.lastUnlockedChapter + 1));
        if (nextChapter != null)
        {
            TimerTickChapters.Instance.timerText = nextChapter.Find("TimerText").GetComponent<Text>();
        }

        nativeAdChapterController.PlaceNativeAdInChapter(chaptersHolder);
    }

    public void TransitionDepartingAfterChapter()
    {
        chaptersHolder.gameObject.SetActive(true);

        if (animateChapterUnlock)
        {
            Transform unlockedChapter = chaptersHolder.Find(ChapterName(GlobalVariables.lastUnlockedChapter));
            if (unlockedChapter != null)
            {
                StartCoroutine(PlayChapterUnlock(unlockedChapter.Find("Lock")));
            }
        }

        animateChapterUnlock = false;
        PlayerPrefs.DeleteKey("MustAnimateChapterUnlock");
        PlayerPrefs.Save();
    }

    IEnumerator PlayChapterUnlock(Transform chapterLock)
    {
        chapterLock.GetComponent<Animator>().Play("Unlock", 0, 0f);
        SoundManager.Instance.Play_SuccessSound();
        yield return new WaitForSeconds(0.5f);
        chapterLock.gameObject.SetActive(false);
    }

    public void ChapterClicked(int chapter)
    {
        if (chapter > GlobalVariables.lastUnlockedChapter)
        {
            SoundManager.Instance.Play_FailSound();
            return;
        }

        SoundManager.Instance.Play_ButtonClick();
        GlobalVariables.currentChapterSelected = chapter;
        GlobalVariables.sceneToLoad = ChapterName(chapter);
        SceneManager.LoadScene(GlobalVariables.sceneToLoad);
    }

    /// <summary>
    /// Zero-padded to two digits like the chapter scripts: 1 gives "Chapter01".
    /// </summary>
    string ChapterName(int chapter)
    {
        return chapter >= 10 ? "Chapter" + chapter : "Chapter0" + chapter;
    }
}
