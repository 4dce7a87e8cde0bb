// Stand-in for Unity's engine type UnityEngine.MonoBehaviour: the game's scripts. The engine stand-in
// (Engine.cs, FrameDriver.cs) sends the life-cycle messages; coroutines are stepped by CoroutineRunner.
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// Life-cycle bookkeeping of the engine stand-in (never copied by Instantiate).
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool enabledSent;

		public bool useGUILayout { get; set; } = true;

		/// <summary>
		/// Runs the routine up to its first yield now, then steps it once a frame. As in Unity, a
		/// coroutine cannot start on an inactive GameObject (logged, returns null).
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (owner == null || !owner.activeInHierarchy)
			{
				Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", name));
				return null;
			}
			return CoroutineRunner.Start(this, routine);
		}

		public void StopCoroutine(IEnumerator routine) { CoroutineRunner.Stop(this, routine); }
		public void StopCoroutine(Coroutine routine) { CoroutineRunner.Stop(this, routine); }
		public void StopAllCoroutines() { CoroutineRunner.StopAll(this); }
	}
}
