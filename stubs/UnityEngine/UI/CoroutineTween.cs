// Stand-in for Unity's namespace UnityEngine.UI.CoroutineTween, whose tween types are internal to the UI
// library; this one internal placeholder only makes the namespace exist for `using` lines.
namespace UnityEngine.UI.CoroutineTween
{
	internal static class TweenRunnerPlaceholder
	{
	}
}
