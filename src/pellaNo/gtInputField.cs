using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI.CoroutineTween;

namespace pellaNo
{
    namespace UI
    {
        /// <summary>
        /// Input field that sends its text to an extra submit event both on a submit action and on
        /// a deselect that was not cancelled.
        /// </summary>
        public class gtInputField : InputField  
        {
            [SerializeField]
            private InputField.SubmitEvent submitEvent = new SubmitEvent();
            public InputField.SubmitEvent OnSubmitEvent { get{ return this.submitEvent; } set{ this.submitEvent = value; } }

            /// <summary>
            /// Handle the specified event.
            /// </summary>
            /// <param name="eventData">Event data.</param>
            public override void OnDeselect(BaseEventData eventData)
            {
                // Fires on any deselect where editing was not
                // cancelled.
                if(!this.wasCanceled)
                    this.InvokeOnSubmitEvent();
                
                base.OnDeselect(eventData);
            }

            /// <summary>
            /// Submits the text.
            /// </summary>
            /// <param name="eventData">Event data.</param>
            public override void OnSubmit(BaseEventData eventData)
            {
                base.OnSubmit(eventData);
                // Runs after the base submit so listeners get the text the base handling has
                // committed.
                this.InvokeOnSubmitEvent();
            }

            /// <summary>
            /// Invokes the On submit event.
            /// </summary>
            private void InvokeOnSubmitEvent()
            {
                if(OnSubmitEvent != null)
                   OnSubmitEvent.Invoke(this.m_Text);
            }
        }
    }
}
