// Stand-in for Unity's UnityEngine.EventSystems.EventTrigger and EventTriggerType: a component holding
// the entries (event kind and callback) the game adds; the stand-in sends it no pointer events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// The event kinds an entry can listen to, with Unity's values.
	/// </summary>
	public enum EventTriggerType
	{
		PointerClick = 4,
	}

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		List<Entry> entries;

		public List<Entry> triggers
		{
			get
			{
				if (entries == null)
					entries = new List<Entry>();
				return entries;
			}
			set { entries = value; }
		}
	}
}
