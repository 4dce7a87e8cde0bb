// Stand-in for Unity's engine type UnityEngine.AnimationCurve: the game builds ease-in-out curves and holds
// them, but never evaluates one, so the curve keeps no keys.
namespace UnityEngine
{
	public sealed class AnimationCurve
	{
		AnimationCurve() { }

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve();
		}
	}
}
