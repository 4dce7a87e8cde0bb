// Stand-in for Unity's engine type UnityEngine.AnimationCurve: the ease-in-out curve the game builds, two
// keys with flat tangents, evaluated as Unity's Hermite curve does (smooth step between the keys, the end
// values held outside them).
namespace UnityEngine
{
	public sealed class AnimationCurve
	{
		float timeStart, valueStart, timeEnd, valueEnd;

		AnimationCurve() { }

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };
		}

		public float Evaluate(float time)
		{
			if (timeEnd <= timeStart)
				return time < timeStart ? valueStart : valueEnd;
			float t = Mathf.Clamp01((time - timeStart) / (timeEnd - timeStart));
			return valueStart + (valueEnd - valueStart) * t * t * (3f - 2f * t);
		}
	}
}
