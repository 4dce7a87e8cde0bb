// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: the current event system and the selected
// object; selecting sends OnDeselect to the old object's handlers and OnSelect to the new one's.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static EventSystem currentSystem;

		GameObject selected;

		/// <summary>
		/// The first enabled event system; when the scene holds none, one is created on its own
		/// object at first use.
		/// </summary>
		public static EventSystem current
		{
			get
			{
				if (currentSystem == null)
				{
					currentSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
				}
				return currentSystem;
			}
		}

		public void SetSelectedGameObject(GameObject selectedObject)
		{
			if (selectedObject == selected)
				return;

			BaseEventData eventData = new BaseEventData(this);
			GameObject previous = selected;
			selected = selectedObject;

			if (previous != null)
			{
				foreach (IDeselectHandler handler in previous.GetComponents<IDeselectHandler>())
				{
					if (ShouldSendTo(handler))
						handler.OnDeselect(eventData);
				}
			}
			if (selectedObject != null)
			{
				foreach (ISelectHandler handler in selectedObject.GetComponents<ISelectHandler>())
				{
					if (ShouldSendTo(handler))
						handler.OnSelect(eventData);
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (currentSystem == null)
				currentSystem = this;
		}

		protected override void OnDestroy()
		{
			if (currentSystem == this)
				currentSystem = null;
			base.OnDestroy();
		}

		/// <summary>
		/// As in Unity, a disabled behaviour or one on an inactive object gets no events.
		/// </summary>
		static bool ShouldSendTo(object handler)
		{
			Behaviour behaviour = handler as Behaviour;
			return behaviour == null || behaviour.isActiveAndEnabled;
		}
	}
}
