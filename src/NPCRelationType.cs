/// <summary>
/// Values of NPC.RelationshipStatus for a romantic contact.
/// </summary>
public static class NPCRelationType
{
	/// <summary>Dating the player: the NPC can be taken on a date.</summary>
	public const int Date = 1;
}
