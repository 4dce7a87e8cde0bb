// Stand-in for Unity's namespace UnityEngine.Serialization, which a game file imports with `using` though
// it uses none of its types; this one internal placeholder only makes the namespace exist.
namespace UnityEngine.Serialization
{
	internal static class SerializationPlaceholder
	{
	}
}
