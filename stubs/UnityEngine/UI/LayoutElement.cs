// Stand-in for Unity's UnityEngine.UI.ILayoutElement and LayoutElement: the sizes a UI element asks of the
// layout group it sits in.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// A component that tells layout groups how big its element wants to be. A negative value
	/// means "no opinion"; among the components of one element the highest layoutPriority speaks.
	/// </summary>
	public interface ILayoutElement
	{
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	/// <summary>
	/// Sizes set by hand; each one starts at -1 (unset), and it outranks the element's other
	/// components, as in Unity.
	/// </summary>
	public class LayoutElement : UIBehaviour, ILayoutElement
	{
		public virtual float minWidth { get; set; } = -1f;
		public virtual float minHeight { get; set; } = -1f;
		public virtual float preferredWidth { get; set; } = -1f;
		public virtual float preferredHeight { get; set; } = -1f;
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 1; } }
	}
}
