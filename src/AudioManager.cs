using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's audio component: plays sounds by their id (the clip's name in the sound folder)
/// and stops the background music. Mute and PlayBGM come from gtAudioManager.
/// </summary>
public class AudioManager : gtAudioManager
{
	/// <summary>
	/// Folder under Resources (or in a bundle) that holds the sound clips.
	/// </summary>
	[SerializeField]
	private string soundDirectory = string.Empty;

	private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

	/// <summary>
	/// Plays the clip named soundId once. With overlap it plays alongside the sounds already
	/// playing (button clicks); without, the previous one-shot sound stops. An unknown id plays
	/// nothing.
	/// </summary>
	public void PlaySoundById(string soundId, bool overlap = false)
	{
		if (string.IsNullOrEmpty(soundId))
		{
			return;
		}

		AudioClip clip;
		if (!clips.TryGetValue(soundId, out clip) || clip == null)
		{
			clip = gtFileManager.LoadResource<AudioClip>(new AssetPath(soundDirectory, soundId));
			if (clip == null)
			{
				// LoadResource has logged the missing clip.
				return;
			}
			clips[soundId] = clip;
		}

		PlaySound(clip, overlap);
	}

	/// <summary>
	/// Stops the background music (before the air travel sound, for example).
	/// </summary>
	public void StopBGM()
	{
		StopMusic();
	}
}
