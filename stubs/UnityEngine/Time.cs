// Stand-in for Unity's engine type UnityEngine.Time: game time advances by a fixed step each frame
// (FrameDriver.Step); realtimeSinceStartup is the wall clock.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get { return time; } }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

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
			clock.Restart();
		}
	}
}
