using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One answer of a choice. Its LockedHolder shows why it is locked: child 0 for a condition, child 1
/// for a video.
/// </summary>
public class ChoiceButton : MonoBehaviour
{
    public int responseID;
    /// <summary>
    /// The video-locked answer waiting for its rewarded video.
    /// </summary>
    public static ChoiceButton currentAnswerForUnlocking;

    public Image fillImage;
    public Image fillImageDressUp;

    private string lockedType = "free";
    private bool answerLocked;

    public void CheckLockedAnswer(string newLockedType, string lockedTypeValue)
    {
        lockedType = newLockedType;
        switch (lockedType)
        {
            case "condition":
                answerLocked = !StoryManager.Instance.CheckIfConditionsExists(lockedTypeValue);
                break;
            case "video":
                answerLocked = true;
                break;
            default:
                answerLocked = false;
                break;
        }
        ShowLock();
    }

    public void SelectChoice()
    {
        if (answerLocked)
        {
            if (lockedType.Equals("condition"))
            {
                SoundManager.Instance.Play_FailSound();
            }
            else if (lockedType.Equals("video"))
            {
                currentAnswerForUnlocking = this;
                StoryManager.Instance.AnswerLockedForVideoClicked();
            }
            return;
        }

        // One answer per choice: StoryManager clears the flag when it shows the next choice.
        if (StoryManager.cannotClickAgainOnResponse)
        {
            return;
        }
        StoryManager.cannotClickAgainOnResponse = true;
        StoryManager.responseSelected = true;
        StoryManager.Instance.HandleResponse(responseID);
    }

    public void AnswerUnlocked()
    {
        answerLocked = false;
        ShowLock();
        SoundManager.Instance.Play_SuccessSound();

        if (GlobalVariables.selectUnlockedAnswerImmediately)
        {
            SelectChoice();
        }
    }

    /// <summary>
    /// Hold-to-answer fills the image of the layout in use: the dress-up one or the plain one.
    /// </summary>
    public void SetAppropriateFillImage(bool dressUpThumbnails = false)
    {
        fillImage.enabled = !dressUpThumbnails;
        fillImageDressUp.enabled = dressUpThumbnails;
        if (dressUpThumbnails)
        {
            fillImageDressUp.fillAmount = 0f;
        }
        else
        {
            fillImage.fillAmount = 0f;
        }
    }

    void ShowLock()
    {
        Transform lockedHolder = transform.Find("LockedHolder");
        lockedHolder.GetChild(0).gameObject.SetActive(answerLocked && lockedType.Equals("condition"));
        lockedHolder.GetChild(1).gameObject.SetActive(answerLocked && lockedType.Equals("video"));
    }
}
