/*
 * A singleton that plays one-shot sound effects through one shared AudioSource and loops the
 * spinner clip on that same source until it is stopped. The first instance to wake becomes
 * SoundManager.instance, and later ones destroy their game object. The named Play methods pass
 * their clip to PlaySound, which logs an error instead of playing when the clip or the source is
 * missing.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    [Header("Audio Source")]
    public AudioSource sfxSource;

    [Header("Game Sounds")]
    public AudioClip click;
    public AudioClip newRound;
    public AudioClip second;
    public AudioClip spinner;
    public AudioClip roundOverWithWin;
    public AudioClip roundOverWithoutWin;
    public AudioClip take;


    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }


    public void PlaySound(AudioClip clip)
    {
        if (clip != null && sfxSource != null)
        {
            sfxSource.PlayOneShot(clip);
        }
        else
        {
            Debug.LogError("AudioSource ya Clip missing!");
        }
    }


    public void PlaySpinner()
    {
        if (spinner != null && sfxSource != null)
        {
            // Looping uses the source's main clip; one-shots played through PlayOneShot can still
            // sound alongside it.
            sfxSource.clip = spinner;
            sfxSource.loop = true;
            sfxSource.Play();
        }
    }

    public void StopSpinner()
    {
        // Only acts when the spinner is the assigned clip and is playing; loop is reset so a later
        // Play does not repeat.
        if (sfxSource != null && sfxSource.clip == spinner && sfxSource.isPlaying)
        {
            sfxSource.Stop();
            sfxSource.loop = false;
        }
    }


    public void PlayClick() { PlaySound(click); }
    public void PlayNewRound() { PlaySound(newRound); }
    public void PlaySecond() { PlaySound(second); }
    public void PlayRoundOverWithWin() { PlaySound(roundOverWithWin); }
    public void PlayRoundOverWithoutWin() { PlaySound(roundOverWithoutWin); }
    public void PlayTake() { PlaySound(take); }


    public void StopAllSounds()
    {
        if (sfxSource != null)
        {
            sfxSource.Stop();
        }

        // Stops every active AudioSource found in the loaded scenes, which includes sfxSource
        // again.
        AudioSource[] allSources = FindObjectsOfType<AudioSource>();

        foreach (AudioSource source in allSources)
        {
            source.Stop();
        }
    }
}
