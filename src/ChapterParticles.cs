/*
 * Plays and stops particle systems found by path under this object's ParticlesFront and
 * ParticlesBack children. Looping ones are tracked as "holder/name" entries and written to
 * PlayerPrefs after each change, joined with '#', such as
 * "ParticlesFront/Rain#ParticlesBack/Snow". Start splits that string back and plays each entry
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chapter's particle effects, in front of the characters (ParticlesFront) or behind them
/// (ParticlesBack). Looping ones are saved in ActiveLoopParticles as "holder/name" so a resumed
/// chapter plays them again.
/// </summary>
public class ChapterParticles : MonoBehaviour
{
    private List<string> activeLoopParticles = new List<string>();

    private static ChapterParticles instance;

    public static ChapterParticles Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(ChapterParticles)) as ChapterParticles;
            }
            return instance;
        }
    }

    void Start()
    {
        if (PlayerPrefs.HasKey("ActiveLoopParticles"))
        {
            string[] particles = PlayerPrefs.GetString("ActiveLoopParticles").Split('#');
            for (int i = 0; i < particles.Length; i++)
            {
                // The entry "ParticlesBack/Snow" gives holder "ParticlesBack" and name "Snow"; the
                // list starts empty, so each entry is added back and saved again.
                PlayParticle(particles[i].Split('/')[1], particles[i].Split('/')[0], true);
            }
        }
    }

    public void PlayParticle(string particleName, string holderName, bool loop)
    {
        transform.Find(holderName + "/" + particleName).GetComponent<ParticleSystem>().Play();
        // Contains keeps one entry per loop, however often it is played.
        if (loop && !activeLoopParticles.Contains(holderName + "/" + particleName))
        {
            activeLoopParticles.Add(holderName + "/" + particleName);
            SaveLoopParticles();
        }
    }

    public void StopParticle(string particleName, bool loop)
    {
        // The caller gives no holder, so both are searched; a name present under both holders is
        // stopped in both.
        string[] holders = { "ParticlesFront", "ParticlesBack" };
        for (int i = 0; i < holders.Length; i++)
        {
            Transform particle = transform.Find(holders[i] + "/" + particleName);
            if (particle != null)
            {
                particle.GetComponent<ParticleSystem>().Stop();
                if (loop)
                {
                    activeLoopParticles.Remove(holders[i] + "/" + particleName);
                }
            }
        }
        SaveLoopParticles();
    }

    void SaveLoopParticles()
    {
        if (activeLoopParticles.Count > 0)
        {
            PlayerPrefs.SetString("ActiveLoopParticles", string.Join("#", activeLoopParticles.ToArray()));
        }
        else
        {
            // An empty list removes the key, so Start's HasKey check skips it instead of splitting
            // an empty string.
            PlayerPrefs.DeleteKey("ActiveLoopParticles");
        }
        PlayerPrefs.Save();
    }
}
