// Stand-in for Unity's engine types Canvas, CanvasGroup, CanvasRenderer and RenderMode: data holders that
// draw nothing.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		WorldSpace = 2,
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }

		/// <summary>
		/// The order the canvas is drawn in; the stand-in draws in sorting order.
		/// </summary>
		public int renderOrder { get { return sortingOrder; } }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public sealed class CanvasRenderer : Component
	{
	}
}
