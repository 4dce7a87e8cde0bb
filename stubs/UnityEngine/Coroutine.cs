// Stand-in for Unity's engine yield types (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction) and its coroutine scheduler (internal CoroutineRunner).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Yielded from a coroutine, it is waited on (stepped as a nested routine) until keepWaiting is false.
	/// </summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>
	/// A running routine of a MonoBehaviour; yielding it from another coroutine waits for its end.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;

		// What the routine waits for before its next step.
		internal int resumeFrame;
		internal float resumeTime = -1f;
		internal bool atEndOfFrame;
		internal Coroutine waitFor;
		internal AsyncOperation waitOperation;

		internal Coroutine() { }
	}

	internal static class CoroutineRunner
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.routine = routine;
			c.stack.Push(routine);
			running.Add(c);
			Advance(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.owner == owner && c.routine == routine)
					Finish(c);
			}
		}

		internal static void Stop(MonoBehaviour owner, Coroutine coroutine)
		{
			if (coroutine != null && coroutine.owner == owner)
				Finish(coroutine);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			for (int i = running.Count - 1; i >= 0; i--)
			{
				if (i < running.Count && ReferenceEquals(running[i].owner, owner))
					Finish(running[i]);
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine c in running)
				c.done = true;
			running.Clear();
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			c.stack.Clear();
			running.Remove(c);
		}

		/// <summary>
		/// Steps the coroutines that are due: endOfFrame false for the pass after Update (null,
		/// WaitForSeconds, nested routines, WWW...), true for the WaitForEndOfFrame pass.
		/// </summary>
		internal static void StepDue(bool endOfFrame)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done)
					continue;
				if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
				{
					Finish(c);
					continue;
				}
				if (IsDue(c, endOfFrame))
					Advance(c);
			}
		}

		static bool IsDue(Coroutine c, bool endOfFrame)
		{
			if (c.atEndOfFrame)
				return endOfFrame;
			if (endOfFrame || Time.frameCount < c.resumeFrame)
				return false;
			if (c.waitFor != null)
				return c.waitFor.done;
			if (c.waitOperation != null)
				return c.waitOperation.isDone;
			if (c.resumeTime >= 0f)
				return Time.time >= c.resumeTime;
			return true;
		}

		/// <summary>
		/// Runs the innermost routine to its next yield and records what it waits for; a nested
		/// IEnumerator is pushed and run at once, a finished one hands back to its parent.
		/// </summary>
		static void Advance(Coroutine c)
		{
			c.resumeFrame = Time.frameCount + 1;
			c.resumeTime = -1f;
			c.atEndOfFrame = false;
			c.waitFor = null;
			c.waitOperation = null;
			while (!c.done)
			{
				if (c.stack.Count == 0)
				{
					Finish(c);
					return;
				}
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.done)
					return;
				if (!more)
				{
					c.stack.Pop();
					continue;
				}
				object yielded = top.Current;
				if (yielded is WaitForSeconds)
					c.resumeTime = Time.time + ((WaitForSeconds)yielded).seconds;
				else if (yielded is WaitForEndOfFrame)
					c.atEndOfFrame = true;
				else if (yielded is Coroutine)
					c.waitFor = (Coroutine)yielded;
				else if (yielded is AsyncOperation)
					c.waitOperation = (AsyncOperation)yielded;
				else if (yielded is IEnumerator)
				{
					c.stack.Push((IEnumerator)yielded);
					continue;
				}
				return;
			}
		}
	}
}
