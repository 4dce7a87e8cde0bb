/// <summary>
/// Names for the player's sex values (Player.SexType).
/// </summary>
public static class PlayerSex
{
	public const Player.SexType MALE = Player.SexType.boy;
}
