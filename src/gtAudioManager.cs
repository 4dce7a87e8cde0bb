using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// The framework's audio component: background music by sound category (a location's
/// soundCatagory), one-shot sounds (button clicks) and the mute switch.
/// </summary>
public class gtAudioManager : gtComponent
{
    /// <summary>PlayerPrefs key keeping the mute switch over restarts (1 muted).</summary>
    const string MutedPrefsKey = "audio_muted";

    protected bool isMuted = false;

    /// <summary>Folder under Resources (or in a bundle) that holds the music, one clip per sound category.</summary>
    [SerializeField]
    protected string musicDirectory = string.Empty;

    /// <summary>The one-shot sound played last, while it plays.</summary>
    gtAudioController lastSound;

    /// <summary>The background music playing, and its sound category.</summary>
    protected gtAudioController bgm;
    protected string bgmCategory = string.Empty;

    /// <summary>
    /// Starts muted when the sound was off when the game last ran.
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();
        if (PlayerPrefs.GetInt(MutedPrefsKey) == 1)
        {
            Mute(true);
        }
    }

    /// <summary>
    /// Turns all sound off (true) or back on (false), the music and one-shot sounds playing as
    /// well, and keeps the switch for the next start.
    /// </summary>
    public virtual void Mute(bool mute)
    {
        isMuted = mute;
        PlayerPrefs.SetInt(MutedPrefsKey, mute ? 1 : 0);
        if (lastSound != null)
        {
            lastSound.IsMuted = mute;
        }
        if (bgm != null)
        {
            bgm.IsMuted = mute;
        }
        gtLogger.Log("audio", mute ? "Sound off" : "Sound on");
    }

    /// <summary>
    /// Starts the background music of the given sound category (the clip of that name in the
    /// music folder), looping, in place of the music playing. The category already playing goes
    /// on undisturbed.
    /// </summary>
    public virtual void PlayBGM(string soundCategory)
    {
        if (string.IsNullOrEmpty(soundCategory) || (bgm != null && bgm.IsPlaying && bgmCategory == soundCategory))
        {
            return;
        }

        AudioClip clip = gtFileManager.LoadResource<AudioClip>(new AssetPath(musicDirectory, soundCategory));
        if (clip == null)
        {
            // LoadResource has logged the missing clip.
            return;
        }

        StopMusic();

        GameObject musicObject = new GameObject(clip.name);
        musicObject.transform.SetParent(transform);
        musicObject.AddComponent<AudioSource>();
        bgm = musicObject.AddComponent<gtAudioController>();
        bgm.Clip = clip;
        bgm.IsLoop = true;
        bgm.IsMuted = isMuted;
        bgmCategory = soundCategory;
        bgm.Play();
        gtLogger.Log("audio", "Music: {0}", soundCategory);
    }

    /// <summary>
    /// Stops the background music, if any plays.
    /// </summary>
    protected void StopMusic()
    {
        if (bgm != null)
        {
            bgm.Stop();
            Destroy(bgm.gameObject);
        }

        bgm = null;
        bgmCategory = string.Empty;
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
