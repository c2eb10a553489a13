/*
 * Plays the shared interface sounds, with one AudioSource field for each sound, all assigned from
 * outside this class. Callers reach it through the lazily found Instance. CheckAndStopSounds
 * silences only the ringing, dialing and ticking sources and leaves the click, success, fail and
 * SMS sounds to play out.
 */
using UnityEngine;

/// <summary>
/// The interface sounds. Kept across scene loads with the other persistent objects.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public AudioSource buttonClick;
    public AudioSource successSound;
    public AudioSource failSound;
    public AudioSource smsSound;
    public AudioSource phoneRinging;
    public AudioSource phoneDialing;
    public AudioSource clockTicking;

    private static SoundManager instance;

    /// <summary>
    /// Found with FindObjectOfType on first use and then cached. It stays null while no
    /// SoundManager exists, so the Play_ methods can only be reached once one is in the scene.
    /// </summary>
    public static SoundManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(SoundManager)) as SoundManager;
            }
            return instance;
        }
    }

    public void Play_ButtonClick()
    {
        buttonClick.Play();
    }

    public void Play_SuccessSound()
    {
        successSound.Play();
    }

    public void Play_FailSound()
    {
        failSound.Play();
    }

    public void Play_SmsSound()
    {
        smsSound.Play();
    }

    public void Play_PhoneRinging()
    {
        phoneRinging.Play();
    }

    public void Play_PhoneDialing()
    {
        phoneDialing.Play();
    }

    public void Play_ClockTicking()
    {
        clockTicking.Play();
    }

    /// <summary>
    /// The looping phone and clock sounds stop with the next line.
    /// </summary>
    public void CheckAndStopSounds()
    {
        // The isPlaying checks make the method harmless to call whether or not any of the three is
        // sounding.
        if (phoneRinging.isPlaying)
        {
            phoneRinging.Stop();
        }
        if (phoneDialing.isPlaying)
        {
            phoneDialing.Stop();
        }
        if (clockTicking.isPlaying)
        {
            clockTicking.Stop();
        }
    }
}
