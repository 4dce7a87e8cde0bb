// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: the base of the UI components, with its
// life-cycle messages as protected virtual methods that the engine stand-in calls.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDestroy() { }

		/// <summary>
		/// True while the component is enabled and its object active in the hierarchy; the UI
		/// components answer pointer and submit events only then.
		/// </summary>
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}
