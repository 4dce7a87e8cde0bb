// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData and PointerEventData: the data an event
// handler receives.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		/// <summary>
		/// Screen position of the pointer.
		/// </summary>
		public Vector2 position { get; set; }
	}
}
