using UnityEngine;

/// <summary>
/// The selfie frame over the posing character. Its shutter button hides it and hands the story
/// back.
/// </summary>
public class SelfieHandler : MonoBehaviour
{
    public GameObject selfieFrame;

    private static SelfieHandler instance;

    public static SelfieHandler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(SelfieHandler)) as SelfieHandler;
            }
            return instance;
        }
    }

    public void PrepareForSelfieMode()
    {
        selfieFrame.SetActive(true);
    }

    public void TakeSelfie()
    {
        selfieFrame.SetActive(false);
        SoundManager.Instance.Play_ButtonClick();
        StoryManager.Instance.SelfieDone();
    }
}
