// Stand-in for Unity's UnityEngine.Events types UnityAction, UnityAction<T0>, UnityEvent and UnityEvent<T0>:
// a list of runtime listeners, called in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveAllListeners() { listeners.Clear(); }

		/// <summary>
		/// Calls every listener; a listener that adds or removes listeners changes the next
		/// Invoke, not this one.
		/// </summary>
		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}
	}

	/// <summary>
	/// Abstract as in Unity: each event with an argument is a small subclass (SubmitEvent,
	/// ToggleEvent, ScrollRectEvent, TriggerEvent).
	/// </summary>
	public abstract class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}
