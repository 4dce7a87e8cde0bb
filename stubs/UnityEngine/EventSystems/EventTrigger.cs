// Stand-in for Unity's UnityEngine.EventSystems.EventTrigger and EventTriggerType: a component that
// passes the pointer and drag events it receives to the callbacks of its matching entries.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// The event kinds an entry can listen to, with Unity's values.
	/// </summary>
	public enum EventTriggerType
	{
		PointerEnter = 0,
		PointerExit = 1,
		PointerDown = 2,
		PointerUp = 3,
		PointerClick = 4,
		Drag = 5,
		BeginDrag = 13,
		EndDrag = 14,
	}

	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
		IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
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

		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }

		/// <summary>
		/// A disabled trigger, or one on an inactive object, lets the event pass unanswered, as the
		/// event system would not send it there.
		/// </summary>
		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			if (!isActiveAndEnabled)
				return;

			foreach (Entry entry in triggers.ToArray())
			{
				if (entry.eventID == id && entry.callback != null)
					entry.callback.Invoke(eventData);
			}
		}
	}
}
