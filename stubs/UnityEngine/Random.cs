// Stand-in for Unity's engine type UnityEngine.Random: Range with Unity's bounds (int: max excluded,
// float: max included), and the seed.
namespace UnityEngine
{
	public static class Random
	{
		static int currentSeed = System.Environment.TickCount;
		static System.Random generator = new System.Random(currentSeed);

		/// <summary>
		/// Setting it restarts the sequence from that seed.
		/// </summary>
		public static int seed
		{
			get { return currentSeed; }
			set
			{
				currentSeed = value;
				generator = new System.Random(value);
			}
		}

		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}
	}
}
