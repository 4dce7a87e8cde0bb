// Stand-in for Unity's engine type UnityEngine.AnimationCurve: the ease-in-out curve, evaluated with zero
// tangents at both ends (smoothstep between the two keys), as Unity's EaseInOut curve.
namespace UnityEngine
{
	public sealed class AnimationCurve
	{
		readonly float timeStart, valueStart, timeEnd, valueEnd;

		AnimationCurve(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			this.timeStart = timeStart;
			this.valueStart = valueStart;
			this.timeEnd = timeEnd;
			this.valueEnd = valueEnd;
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(timeStart, valueStart, timeEnd, valueEnd);
		}

		public float Evaluate(float time)
		{
			if (timeEnd <= timeStart)
				return valueEnd;
			float t = Mathf.Clamp01((time - timeStart) / (timeEnd - timeStart));
			return valueStart + (valueEnd - valueStart) * t * t * (3f - 2f * t);
		}
	}
}
