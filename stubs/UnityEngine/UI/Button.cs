// Stand-in for Unity's UnityEngine.UI.Button: a control whose onClick listeners run when it is clicked or
// submitted while active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent clickedEvent = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return clickedEvent; }
			set { clickedEvent = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }

		void Press()
		{
			if (!IsActive() || !IsInteractable())
				return;
			onClick.Invoke();
		}
	}
}
