// Stand-in for Unity's engine types Collider2D and BoxCollider2D: data holders (no physics).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
	}
}
