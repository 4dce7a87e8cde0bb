/// <summary>
/// Names for GiftingType values: the character being customized is another player (a friend).
/// </summary>
public static class CharType
{
	public const GiftingType player = GiftingType.FriendWrap;
}
