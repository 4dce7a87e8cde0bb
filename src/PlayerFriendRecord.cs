using System.Collections.Generic;

/// <summary>
/// The player's own public record, in the same form as a friend's (Player.FriendRecord): the name and
/// username the variable table holds, and the look the player's CustomizationHandler holds (equipped
/// pieces, colours, unlocked items), read when asked so the record sent or saved is the current one.
/// </summary>
public class PlayerFriendRecord : Friend
{
	public override string Name { get { return Variables.GetString("player_name"); } }

	public override string Username { get { return Variables.GetString("player_username"); } }

	public override Dictionary<string, string> Customizations { get { return Handler != null ? Handler.EquippedCustomizations : base.Customizations; } }

	public override Dictionary<string, string> CustomizationColours { get { return Handler != null ? Handler.EquippedColours : base.CustomizationColours; } }

	public override List<string> UnlockedItems { get { return Handler != null ? new List<string>(Handler.UnlockedItems) : base.UnlockedItems; } }

	static VariableTable Variables { get { return GameManager.Instance.GetGtComponent<VariableTable>(); } }

	static CustomizationHandler Handler { get { return GameManager.Instance.GetGtComponent<Player>().CustomizationHandler; } }
}
