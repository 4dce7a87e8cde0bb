// Stand-in for Unity's engine type UnityEngine.Rect: position and size.
namespace UnityEngine
{
	public struct Rect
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
		/// <summary>
		/// Only readable here, while Unity's Rect.size also has a setter.
		/// </summary>
		public Vector2 size { get { return new Vector2(widthValue, heightValue); } }
	}
}
