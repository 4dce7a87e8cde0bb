// Stand-in for Unity's engine type UnityEngine.AudioSource: plays nothing, but keeps the playing state and
// a play position that runs with game time up to the clip's length (held while paused).
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		bool playing;
		bool paused;
		float position;       // play position when started or paused
		float playStartTime;  // Time.time when position was taken

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1f;

		public float time
		{
			get
			{
				if (!playing || paused)
					return position;
				float t = position + (Time.time - playStartTime);
				float length = clip != null ? clip.length : 0f;
				if (length <= 0f)
					return 0f;
				return loop ? t % length : Mathf.Min(t, length);
			}
			set
			{
				position = value;
				playStartTime = Time.time;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!playing || paused || clip == null)
					return false;
				return loop || position + (Time.time - playStartTime) < clip.length;
			}
		}

		public void Play()
		{
			playing = true;
			paused = false;
			position = 0f;
			playStartTime = Time.time;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			position = 0f;
		}

		public void Pause()
		{
			if (!playing || paused)
				return;
			position = time;
			paused = true;
		}

		public void UnPause()
		{
			if (!paused)
				return;
			paused = false;
			playStartTime = Time.time;
		}
	}
}
