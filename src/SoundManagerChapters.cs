/*
 * Plays a chapter's sounds by name. Each name is a child object holding an AudioSource, and it is
 * looked up with transform.Find on every call. Every PlaySoundLoop and StopSound rewrites the list
 * of looping names in PlayerPrefs, and Start reads that list back after starting the background
 * music.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chapter's own sounds, one child AudioSource per sound name, and its background music.
/// Looping sounds are saved in ActiveLoopSounds so a resumed chapter plays them again.
/// </summary>
public class SoundManagerChapters : MonoBehaviour
{
    public AudioSource bgMusic;

    private List<string> activeLoopSounds = new List<string>();

    private static SoundManagerChapters instance;

    public static SoundManagerChapters Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(SoundManagerChapters)) as SoundManagerChapters;
            }
            return instance;
        }
    }

    void Start()
    {
        bgMusic.Play();
        if (PlayerPrefs.HasKey("ActiveLoopSounds"))
        {
            // The names are stored joined by '#', so "Rain#Wind" splits back into Rain and Wind,
            // and each one is looped again. PlaySoundLoop saves the list once more for each name,
            // which leaves it unchanged.
            string[] sounds = PlayerPrefs.GetString("ActiveLoopSounds").Split('#');
            for (int i = 0; i < sounds.Length; i++)
            {
                PlaySoundLoop(sounds[i]);
            }
        }
    }

    public void PlaySound(string soundName)
    {
        transform.Find(soundName).GetComponent<AudioSource>().loop = false;
        transform.Find(soundName).GetComponent<AudioSource>().Play();
    }

    public void PlaySoundLoop(string soundName)
    {
        transform.Find(soundName).GetComponent<AudioSource>().loop = true;
        transform.Find(soundName).GetComponent<AudioSource>().Play();
        // A sound that is looped twice is still listed once, so a single StopSound removes it from
        // the saved list.
        if (!activeLoopSounds.Contains(soundName))
        {
            activeLoopSounds.Add(soundName);
        }
        SaveLoopSounds();
    }

    public void StopSound(string soundName)
    {
        transform.Find(soundName).GetComponent<AudioSource>().Stop();
        // Removing a name that is not in the list does nothing, so stopping a one-shot sound only
        // re-saves the list.
        activeLoopSounds.Remove(soundName);
        SaveLoopSounds();
    }

    public void PlayBgMusic()
    {
        bgMusic.Play();
    }

    public void StopBgMusic()
    {
        bgMusic.Stop();
    }

    void SaveLoopSounds()
    {
        // An empty list deletes the key rather than storing it, so the next Start finds no key and
        // replays nothing.
        if (activeLoopSounds.Count > 0)
        {
            PlayerPrefs.SetString("ActiveLoopSounds", string.Join("#", activeLoopSounds.ToArray()));
        }
        else
        {
            PlayerPrefs.DeleteKey("ActiveLoopSounds");
        }
        PlayerPrefs.Save();
    }
}
