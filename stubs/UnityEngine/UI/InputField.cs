// Stand-in for Unity's UnityEngine.UI.InputField: an editable text. A click or selection starts an edit;
// deselecting, or submitting while editing, ends it and hands the text to the onEndEdit listeners.
// Text is typed by setting text, or on the on-screen keyboard an edit opens (closing it ends the edit).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public class SubmitEvent : UnityEvent<string> { }

		protected string m_Text = string.Empty;

		SubmitEvent endEditEvent = new SubmitEvent();
		bool editing;

		/// <summary>
		/// Null is stored as the empty string.
		/// </summary>
		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public SubmitEvent onEndEdit
		{
			get { return endEditEvent; }
			set { endEditEvent = value; }
		}

		/// <summary>
		/// Whether the last edit ended by being cancelled; the stand-in has no keyboard to cancel
		/// with, so never.
		/// </summary>
		public bool wasCanceled { get { return false; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			ActivateInputField();
		}

		/// <summary>
		/// Submitting ends an edit in progress; on a field that is not being edited it starts one,
		/// as in Unity.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;

			if (editing)
				DeactivateInputField();
			else
				ActivateInputField();
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			editing = true;
			// On a phone the field edits through the on-screen keyboard.
			keyboard = TouchScreenKeyboard.Open(m_Text, TouchScreenKeyboardType.ASCIICapable);
		}

		TouchScreenKeyboard keyboard;

		/// <summary>
		/// While editing, the field shows what is typed on its keyboard; closing the keyboard (done)
		/// ends the edit.
		/// </summary>
		void Update()
		{
			if (!editing || keyboard == null)
				return;
			m_Text = keyboard.text ?? string.Empty;
			if (!keyboard.active)
			{
				keyboard = null;
				DeactivateInputField();
			}
		}

		void DeactivateInputField()
		{
			if (!editing)
				return;
			editing = false;
			onEndEdit.Invoke(m_Text);
		}
	}
}
