/// <summary>
/// Whose outfit the customization screen is editing while gifting: a friend (another player, who
/// is gift-wrapped the items) or an NPC contact. GiftingEngine.CustCharType holds one of these;
/// GiftingEngine.CharacterType, CharType and CustomizationEngine.CustomizeCharType name the same
/// values.
/// </summary>
public enum GiftingType
{
	FriendWrap,
	NPC
}
