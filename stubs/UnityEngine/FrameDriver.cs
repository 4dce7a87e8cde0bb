// Stand-in for the player loop of Unity's engine: the console player and the tests call Step() once per
// frame and Reset() between boots.
namespace UnityEngine
{
	public static class FrameDriver
	{
		/// <summary>
		/// Game seconds one frame lasts.
		/// </summary>
		public const float StepSeconds = 1f / 30f;

		static bool focusSent;
		static bool paused;

		/// <summary>
		/// One frame: time advances; Start for scripts not yet started; the first frame sends
		/// OnApplicationFocus(true); Update; coroutines; end-of-frame coroutines; destroys queued by
		/// Destroy; then a level asked for by Application.LoadLevel.
		/// </summary>
		public static void Step()
		{
			// A device runs nothing while the app is left.
			if (paused)
				return;
			Time.Advance(StepSeconds);
			RunStarts();
			if (!focusSent)
			{
				focusSent = true;
				Engine.SendToAll("OnApplicationFocus", true);
			}
			foreach (MonoBehaviour b in Engine.behaviours.ToArray())
			{
				if (b.started && IsLive(b) && Engine.HasMessage(b, "Update"))
					Engine.Send(b, "Update");
			}
			CoroutineRunner.StepDue(false);
			CoroutineRunner.StepDue(true);
			Engine.FlushDestroyQueue();
			Application.LoadPendingLevel();
		}

		/// <summary>
		/// The app loses focus (the home button) or gets it back: OnApplicationFocus to every script;
		/// no frame runs while it is left.
		/// </summary>
		public static void SetFocus(bool focus)
		{
			paused = !focus;
			Engine.SendToAll("OnApplicationFocus", focus);
		}

		/// <summary>
		/// Destroys every object (with OnDisable/OnDestroy), drops coroutines, pending destroys and
		/// levels, registered prefabs, the PlayerPrefs read from disk (unsaved values are lost, as
		/// when a device app is killed), and sets time and frame count back to 0.
		/// </summary>
		public static void Reset()
		{
			Engine.Clear();
			Time.Reset();
			Application.ResetState();
			Resources.ResetState();
			PlayerPrefs.Unload();
			Camera.ResetMain();
			Input.Reset();
			focusSent = false;
			paused = false;
		}

		static bool IsLive(MonoBehaviour b)
		{
			return !b.destroyed && b.isActiveAndEnabled && Engine.IsInScene(b.gameObject);
		}

		static void RunStarts()
		{
			// Scripts woken while others start are started in the same frame.
			for (int pass = 0; pass < 100; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour b in Engine.behaviours.ToArray())
				{
					if (b.started || !b.awoken || !IsLive(b))
						continue;
					b.started = true;
					any = true;
					System.Collections.IEnumerator routine = Engine.Send(b, "Start") as System.Collections.IEnumerator;
					if (routine != null && IsLive(b))
						b.StartCoroutine(routine);
				}
				if (!any)
					break;
			}
		}
	}
}
