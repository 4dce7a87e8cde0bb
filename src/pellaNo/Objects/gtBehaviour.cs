using UnityEngine;

namespace pellaNo.Objects
{
	/// <summary>
	/// Base of the framework's scene and UI objects: a MonoBehaviour with an alpha and a size that
	/// subclasses map onto what they draw (gtUIObject onto its RectTransform, the transition objects
	/// onto their image and text).
	/// </summary>
	public class gtBehaviour : MonoBehaviour
	{
		float alpha = 1f;
		Vector2 dimensions = Vector2.zero;

		public virtual float Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		public virtual Vector2 Dimensions
		{
			get { return dimensions; }
			set { dimensions = value; }
		}

		protected virtual void OnDestroy() { }
	}
}
