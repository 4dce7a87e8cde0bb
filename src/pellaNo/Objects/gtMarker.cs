using UnityEngine;
using pellaNo.Rendering;

namespace pellaNo.Objects
{
	/// <summary>
	/// A named point of a flash scene (a GameObject tagged "Marker"): where characters, tasks,
	/// navigation buttons and scene additions are placed, with the colour, scale, flip and sorting
	/// that what sits on it takes over.
	/// </summary>
	public class gtMarker : MonoBehaviour
	{
		static bool markersVisible;

		public Color markerColour = Color.white;

		/// <summary>Scale of the marker; a negative x means the marker is mirrored.</summary>
		public Vector3 markerScale = Vector3.one;

		/// <summary>Whether what sits on the marker follows the marker's rotation.</summary>
		public bool rotate;

		public string sortingLayer = "Default";

		public int sortOrder;

		/// <summary>
		/// Debug switch (console "markers"): whether markers are drawn.
		/// </summary>
		public static bool MarkersVisible
		{
			get { return markersVisible; }
			set { markersVisible = value; }
		}

		public Vector3 MarkerScale
		{
			get { return markerScale; }
		}

		/// <summary>True when the marker is mirrored horizontally.</summary>
		public bool FlipX
		{
			get { return markerScale.x < 0f; }
		}

		/// <summary>
		/// The flash scene the marker belongs to (the nearest one up the hierarchy), or null.
		/// </summary>
		public gtFlashScene GetParentFlashScene()
		{
			return GetComponentInParent<gtFlashScene>();
		}

		/// <summary>
		/// The marker the given object sits on: the nearest gtMarker on it or up its hierarchy, or
		/// null.
		/// </summary>
		public static gtMarker FindMarkerParent(Transform child)
		{
			Transform current = child;
			while (current != null)
			{
				gtMarker marker = current.GetComponent<gtMarker>();
				if (marker != null)
				{
					return marker;
				}

				current = current.parent;
			}

			return null;
		}
	}
}
