// Stand-in for Unity's engine type UnityEngine.Time: game time advances by a fixed step each frame
// (FrameDriver.Step); realtimeSinceStartup too: the device's clock runs with its frames.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get { return time; } }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return time; } }

		internal static void Advance(float step)
		{
			frameCount++;
			deltaTime = step;
			time += step;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			frameCount = 0;
		}
	}
}
