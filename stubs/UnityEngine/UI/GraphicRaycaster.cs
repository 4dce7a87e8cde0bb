// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster: marks a canvas whose graphics take pointer events;
// the stand-in casts no rays.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : BaseRaycaster
	{
	}
}
