// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: colour, material and the canvas and
// RectTransform of a drawn UI element; the stand-in draws nothing, so the dirty marks do nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		Color graphicColor = Color.white;
		Material graphicMaterial;

		public virtual Color color
		{
			get { return graphicColor; }
			set { graphicColor = value; }
		}

		public virtual Material material
		{
			get { return graphicMaterial; }
			set { graphicMaterial = value; }
		}

		/// <summary>
		/// The nearest canvas up the hierarchy, or null when the element is not on one.
		/// </summary>
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

		public virtual void SetAllDirty()
		{
			SetLayoutDirty();
			SetVerticesDirty();
		}

		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }

		/// <summary>
		/// Sizes the element to its content; a plain graphic has none, Image uses its sprite.
		/// </summary>
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
