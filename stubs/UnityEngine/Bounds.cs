// Stand-in for Unity's engine types UnityEngine.Bounds (an axis-aligned box) and RectOffset (padding).
namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Bounds, this stub has no (center, size) constructor and no public extents.
	/// </summary>
	public struct Bounds
	{
		Vector3 boundsCenter;
		Vector3 boundsExtents;

		public Vector3 center { get { return boundsCenter; } }
		public Vector3 size { get { return boundsExtents * 2f; } }
		public Vector3 min { get { return boundsCenter - boundsExtents; } }
		public Vector3 max { get { return boundsCenter + boundsExtents; } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			boundsExtents = (max - min) * 0.5f;
			boundsCenter = min + boundsExtents;
		}
	}

	public class RectOffset
	{
		public RectOffset() { }

		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}
}
