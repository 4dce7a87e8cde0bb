// Stand-in for Unity's engine type UnityEngine.Camera: an orthographic camera as data. Camera.main is the
// first enabled camera tagged "MainCamera" on an active object; when the scene has none, a blank one is
// made (a "Main Camera" object at the scene root).
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		static Camera fallback;

		public float orthographicSize { get; set; } = 5f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.SceneObjects(true))
				{
					if (go.tag != "MainCamera")
						continue;
					Camera camera = go.GetComponent<Camera>();
					if (camera != null && camera.enabled)
						return camera;
				}
				if (fallback == null)
				{
					GameObject go = new GameObject("Main Camera");
					go.tag = "MainCamera";
					fallback = go.AddComponent<Camera>();
				}
				return fallback;
			}
		}

		internal static void ResetMain() { fallback = null; }

		/// <summary>
		/// Viewport (0..1 across the screen) to world, for an orthographic camera at its position.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			Vector3 center = transform.position;
			return new Vector3(
				center.x + (position.x - 0.5f) * 2f * orthographicSize * aspect,
				center.y + (position.y - 0.5f) * 2f * orthographicSize,
				center.z + position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		internal Vector3 WorldToScreenPoint(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			Vector3 center = transform.position;
			float vx = (position.x - center.x) / (2f * orthographicSize * aspect) + 0.5f;
			float vy = (position.y - center.y) / (2f * orthographicSize) + 0.5f;
			return new Vector3(vx * Screen.width, vy * Screen.height, position.z - center.z);
		}
	}
}
