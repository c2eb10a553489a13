using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shows the chapter's backgrounds and the transition that covers the screen. A change ends by
/// handing the story back: a ChangeBg action to the action queue, a Background item to the next
/// item.
/// </summary>
public class BackgroundHandler : MonoBehaviour
{
    public string currentBgName = string.Empty;
    public bool bgActionAnimating;
    public ScriptableObjectChapter bgManager;
    public Image background;
    public Animator transitionAnimator;

    /// <summary>
    /// Seconds of each half of a transition: covering, then uncovering.
    /// </summary>
    private float transitionHalfDuration = 0.5f;

    private static BackgroundHandler instance;

    public static BackgroundHandler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(BackgroundHandler)) as BackgroundHandler;
            }
            return instance;
        }
    }

    public void SetBackground()
    {
        background.sprite = bgManager.scriptableObj.FindBackground(currentBgName);
    }

    public void FindAndSetBackground(float delay)
    {
        StartCoroutine(ChangeBackground(delay));
    }

    public void TransitionON()
    {
        StartCoroutine(ChangeBackground(0f));
    }

    public void TransitionOFFWithoutEffects()
    {
        transitionAnimator.gameObject.SetActive(false);
    }

    public void TransitionON_LoadScene()
    {
        StartCoroutine(CoverAndLoadScene());
    }

    IEnumerator ChangeBackground(float delay)
    {
        yield return new WaitForSeconds(delay);
        // LeftToRight slides the new background in, FadeOutFadeIn fades through black.
        transitionAnimator.gameObject.SetActive(true);
        transitionAnimator.Play(bgManager.scriptableObj.backgroundEffects.ToString(), 0, 0f);
        yield return new WaitForSeconds(transitionHalfDuration);
        SetBackground();
        yield return new WaitForSeconds(transitionHalfDuration);
        transitionAnimator.gameObject.SetActive(false);

        if (bgActionAnimating)
        {
            bgActionAnimating = false;
            StoryManager.Instance.animationForActionIsActive = false;
            StoryManager.Instance.CheckAndExecuteAction();
        }
        else
        {
            StoryManager.Instance.SkipStoryItem();
        }
    }

    IEnumerator CoverAndLoadScene()
    {
        transitionAnimator.gameObject.SetActive(true);
        transitionAnimator.Play("FadeOutFadeIn", 0, 0f);
        yield return new WaitForSeconds(transitionHalfDuration);
        SceneManager.LoadScene(GlobalVariables.sceneToLoad);
    }
}
