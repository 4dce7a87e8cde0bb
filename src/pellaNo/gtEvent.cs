using System;

namespace pellaNo
{
	/// <summary>
	/// An event raised through a gtEventHandler (or handed to a tween or canvas callback): its type,
	/// the data the raiser attached, and the object it concerns.
	/// </summary>
	public class gtEvent
	{
		public gtEvent(Enum eventType, object userData)
		{
			EventType = eventType;
			UserData = userData;
		}

		/// <summary>
		/// The value the event was raised with (ObjectEventType.Destroyed, TouchEventType.Click...);
		/// callbacks are registered per value.
		/// </summary>
		public Enum EventType { get; private set; }

		/// <summary>
		/// Data given by whoever raised the event (or registered the callback).
		/// </summary>
		public object UserData { get; set; }

		/// <summary>
		/// The object the event concerns, when there is one (the tweened or closed object).
		/// </summary>
		public UnityEngine.Object Target { get; set; }
	}
}
