// Stand-in for Unity's UnityEngine.UI.Toggle: an on/off control; a change of isOn tells the onValueChanged
// listeners, and a click while active and interactable flips it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool isOnValue;
		ToggleEvent valueChangedEvent = new ToggleEvent();

		/// <summary>
		/// The checkmark shown while the toggle is on; null when something else shows the state.
		/// </summary>
		public Graphic graphic { get; set; }

		public ToggleEvent onValueChanged
		{
			get { return valueChangedEvent; }
			set { valueChangedEvent = value; }
		}

		/// <summary>
		/// Setting a different value tells the listeners; setting the same value does nothing.
		/// </summary>
		public bool isOn
		{
			get { return isOnValue; }
			set
			{
				if (isOnValue == value)
					return;
				isOnValue = value;
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}
	}
}
