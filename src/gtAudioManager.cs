using System;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// The framework's audio component: background music by sound category (a location's
/// soundCatagory), one-shot sounds (button clicks) and the mute switch.
/// </summary>
public class gtAudioManager : gtComponent
{
    protected bool isMuted = false;

    /// <summary>The one-shot sound played last, while it plays.</summary>
    gtAudioController lastSound;

    /// <summary>
    /// Turns all sound off (true) or back on (false).
    /// </summary>
    public virtual void Mute(bool mute)
    {
        isMuted = mute;
        gtLogger.Log("audio", mute ? "Sound off" : "Sound on");
    }

    /// <summary>
    /// Starts the background music of the given sound category.
    /// </summary>
    public virtual void PlayBGM(string soundCategory)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Plays a clip once (a button click). With overlap it plays alongside the sounds already
    /// playing; without, the previous one-shot sound is stopped first.
    /// </summary>
    public virtual void PlaySound(AudioClip clip, bool overlap)
    {
        if (clip == null)
        {
            return;
        }

        if (!overlap && lastSound != null)
        {
            lastSound.Stop();
            Destroy(lastSound.gameObject);
        }

        GameObject soundObject = new GameObject(clip.name);
        soundObject.transform.SetParent(transform);
        soundObject.AddComponent<AudioSource>();
        gtAudioController sound = soundObject.AddComponent<gtAudioController>();
        sound.Clip = clip;
        sound.IsLoop = false;
        sound.IsMuted = isMuted;
        sound.OnFinish = finished => Destroy(finished.gameObject);
        lastSound = sound;
        sound.Play();
    }
}
