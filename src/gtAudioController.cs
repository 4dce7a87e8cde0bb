/*
 * Wraps the AudioSource required on the same object, adding pause tracking and a finish callback.
 * Play rewinds and restarts the source, and for a non-looping clip starts a coroutine that polls
 * every frame until the clip is over, then clears its handle and invokes OnFinish with this
 * controller. Disabling the component clears OnFinish and stops any pending wait, so no finish is
 * reported afterwards. Awake must run before any other member, because every property and method
 * reads the cached source.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class gtAudioController : MonoBehaviour
{
    public delegate void AudioCallback(gtAudioController source);

    private AudioSource audioSource;

    private Coroutine waitCoroutine;

    /// <summary>
    /// Set by Pause and cleared by Play, UnPause and Stop; it keeps the wait loop running while the
    /// source is paused, since isPlaying is false during a pause.
    /// </summary>
    private bool isPaused;

    public AudioCallback OnFinish { get; set; }

    public AudioClip Clip
    {
        get { return audioSource.clip; }
        set { audioSource.clip = value; }
    }

    public bool IsLoop
    {
        get { return audioSource.loop; }
        set { audioSource.loop = value; }
    }

    public bool IsMuted
    {
        get { return audioSource.mute; }
        set { audioSource.mute = value; }
    }

    public bool IsPlaying
    {
        get { return audioSource.isPlaying; }
    }

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void OnDisable()
    {
        OnFinish = null;

        if (waitCoroutine != null)
        {
            StopCoroutine(waitCoroutine);
            waitCoroutine = null;
        }
    }

    public void Play()
    {
        audioSource.time = 0f;
        isPaused = false;
        audioSource.Play();

        // A wait from an earlier Play is stopped, so at most one coroutine can fire OnFinish per
        // playback.
        if(waitCoroutine != null)
        {
            StopCoroutine(waitCoroutine);
            waitCoroutine = null;
        }

        // Looping clips never get a finish wait, so OnFinish is not raised for them.
        if (!this.IsLoop)
        {
            waitCoroutine = StartCoroutine(WaitForSourceFinished());
        }
    }

    public void Pause()
    {
        isPaused = true;
        audioSource.Pause();
    }

    public void UnPause()
    {
        isPaused = false;
        audioSource.UnPause();
    }

    public void Stop()
    {
        isPaused = false;
        audioSource.Stop();
    }

    public void DecreaseVolume()
    {
        // Each call halves the current volume: 1.0 becomes 0.5, then 0.25, and so on.
        audioSource.volume = audioSource.volume / 2;
    }

    private IEnumerator WaitForSourceFinished()
    {
        // With no source or no clip the loop is skipped and OnFinish fires on the coroutine's
        // first step.
        if (audioSource != null && audioSource.clip != null)
        {
            var totalDuration = audioSource.clip.length;

            // The loop ends when the source stops without being paused, or when the remaining time
            // is within 0.001 s. For example, with a 3 s clip at time 2.9995 the remainder is
            // 0.0005, so it exits. Stop clears isPaused, so a stopped clip ends the wait next
            // frame and still raises OnFinish.
            while ((audioSource.isPlaying || isPaused) && totalDuration - audioSource.time > 0.001f)
            {
                yield return null;
            }   
        }

        waitCoroutine = null;

        if (OnFinish != null)
        {
            OnFinish(this);
        }
    }
}
