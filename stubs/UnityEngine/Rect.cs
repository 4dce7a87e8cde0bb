// Stand-in for Unity's engine type UnityEngine.Rect: position and size.
using System;

namespace UnityEngine
{
	public struct Rect : IEquatable<Rect>
	{
		float xMinValue;
		float yMinValue;
		float widthValue;
		float heightValue;

		public Rect(float x, float y, float width, float height) { xMinValue = x; yMinValue = y; widthValue = width; heightValue = height; }

		public float x { get { return xMinValue; } set { xMinValue = value; } }
		public float y { get { return yMinValue; } set { yMinValue = value; } }
		public float width { get { return widthValue; } set { widthValue = value; } }
		public float height { get { return heightValue; } set { heightValue = value; } }
		public Vector2 size { get { return new Vector2(widthValue, heightValue); } }

		public static bool operator ==(Rect a, Rect b) { return a.Equals(b); }
		public static bool operator !=(Rect a, Rect b) { return !a.Equals(b); }
		public bool Equals(Rect o) { return x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height); }
		public override bool Equals(object other) { return other is Rect && Equals((Rect)other); }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}
}
