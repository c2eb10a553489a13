/*
 * Shows and hides full-screen moments by activating children of StaticMoments and AnimatedMoments,
 * and plays states on the animated ones. The names of shown moments are saved to PlayerPrefs on
 * each start and end, but animated states are saved only when SaveState_AnimatedMoments is called.
 * Start restores all three without handing anything back to StoryManager. Every show, hide or
 * state play starts a coroutine that, after momentAnimationDuration, clears
 * StoryManager.animationForActionIsActive and calls CheckAndExecuteAction, so the story's action
 * queue waits for the moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Full-screen moments shown over the scene: static ones under StaticMoments/, animated ones under
/// AnimatedMoments/ with an Animator. What is shown is saved (ActiveStaticMoments,
/// ActiveAnimatedMoments, AnimatedMomentStates) and shown again on resume. Each start, end and
/// played state hands the story back once it is shown.
/// </summary>
public class MomentsHandler : MonoBehaviour
{
    /// <summary>
    /// Seconds a moment takes to come in or go out before the story goes on.
    /// </summary>
    private float momentAnimationDuration = 0.5f;

    /// <summary>
    /// Names in the order started, saved joined with '#'; a name started twice is held twice, and
    /// Remove takes out one of them.
    /// </summary>
    private List<string> activeStaticMoments = new List<string>();
    private List<string> activeAnimatedMoments = new List<string>();
    /// <summary>
    /// Moment name to the last state played for it; a later play overwrites the earlier one.
    /// </summary>
    private Dictionary<string, string> animatedMomentStates = new Dictionary<string, string>();

    private static MomentsHandler instance;

    public static MomentsHandler Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(MomentsHandler)) as MomentsHandler;
            }
            return instance;
        }
    }

    void Start()
    {
        activeStaticMoments = LoadList("ActiveStaticMoments");
        activeAnimatedMoments = LoadList("ActiveAnimatedMoments");
        for (int i = 0; i < activeStaticMoments.Count; i++)
        {
            transform.Find("StaticMoments/" + activeStaticMoments[i]).gameObject.SetActive(true);
        }
        for (int i = 0; i < activeAnimatedMoments.Count; i++)
        {
            transform.Find("AnimatedMoments/" + activeAnimatedMoments[i]).gameObject.SetActive(true);
        }
        // Saved as "moment_state" entries.
        List<string> savedStates = LoadList("AnimatedMomentStates");
        for (int i = 0; i < savedStates.Count; i++)
        {
            // An entry "Door_Open" gives moment "Door" and state "Open".
            string[] pair = savedStates[i].Split('_');
            animatedMomentStates[pair[0]] = pair[1];
            // Plays from normalized time 0, the state's start, not from where it was left.
            transform.Find("AnimatedMoments/" + pair[0]).GetComponent<Animator>().Play(pair[1], 0, 0f);
        }
    }

    public void StartMomentStatic(string momentName)
    {
        ShowMoment("StaticMoments/" + momentName, true);
        activeStaticMoments.Add(momentName);
        SaveList("ActiveStaticMoments", activeStaticMoments);
    }

    public void EndMomentStatic(string momentName)
    {
        ShowMoment("StaticMoments/" + momentName, false);
        activeStaticMoments.Remove(momentName);
        SaveList("ActiveStaticMoments", activeStaticMoments);
    }

    public void StartMomentAnimated(string momentName)
    {
        ShowMoment("AnimatedMoments/" + momentName, true);
        activeAnimatedMoments.Add(momentName);
        SaveList("ActiveAnimatedMoments", activeAnimatedMoments);
    }

    public void EndMomentAnimated(string momentName)
    {
        ShowMoment("AnimatedMoments/" + momentName, false);
        activeAnimatedMoments.Remove(momentName);
        // Dropping the state means the next SaveState_AnimatedMoments no longer lists this moment.
        animatedMomentStates.Remove(momentName);
        SaveList("ActiveAnimatedMoments", activeAnimatedMoments);
    }

    public void AnimatedMomentPlayAnimation(string momentName, string stateName)
    {
        transform.Find("AnimatedMoments/" + momentName).GetComponent<Animator>().Play(stateName, 0, 0f);
        animatedMomentStates[momentName] = stateName;
        // Unlike start and end, this changes no visibility, yet it still hands the story back
        // after the delay.
        StartCoroutine(HandBackAfterAnimation());
    }

    /// <summary>
    /// Builds "moment_state" entries from the dictionary; state plays change only memory, so this
    /// must run before they can be restored.
    /// </summary>
    public void SaveState_AnimatedMoments()
    {
        List<string> states = new List<string>();
        List<string> moments = new List<string>(animatedMomentStates.Keys);
        for (int i = 0; i < moments.Count; i++)
        {
            states.Add(moments[i] + "_" + animatedMomentStates[moments[i]]);
        }
        SaveList("AnimatedMomentStates", states);
    }

    void ShowMoment(string path, bool show)
    {
        transform.Find(path).gameObject.SetActive(show);
        if (show)
        {
            // Only on show; hiding leaves the active character as it is.
            StoryManager.Instance.OverrideActiveCharacterForMoment();
        }
        StartCoroutine(HandBackAfterAnimation());
    }

    IEnumerator HandBackAfterAnimation()
    {
        yield return new WaitForSeconds(momentAnimationDuration);
        StoryManager.Instance.animationForActionIsActive = false;
        StoryManager.Instance.CheckAndExecuteAction();
    }

    List<string> LoadList(string key)
    {
        List<string> list = new List<string>();
        if (PlayerPrefs.HasKey(key))
        {
            // A missing key gives an empty list, never one empty name.
            list.AddRange(PlayerPrefs.GetString(key).Split('#'));
        }
        return list;
    }

    void SaveList(string key, List<string> list)
    {
        if (list.Count > 0)
        {
            PlayerPrefs.SetString(key, string.Join("#", list.ToArray()));
        }
        else
        {
            // Deleting the key rather than storing an empty string keeps LoadList from returning
            // one empty name.
            PlayerPrefs.DeleteKey(key);
        }
        PlayerPrefs.Save();
    }
}
