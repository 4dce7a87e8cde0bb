// Stand-in for Unity's UnityEngine.EventSystems.BaseRaycaster: the base of the components that find what a
// pointer is over; the stand-in casts no rays.
namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
	}
}
