/// <summary>
/// One option the player can put in a selfie (a backdrop, emotion, chat, sticker or Krew VIP),
/// with what it costs and what unlocks it. Implemented by SelfieCustOption, KrewVipOption and
/// KrewVipData.
/// </summary>
public interface ISelfieCustData
{
	SelfieCustDataSource.CustType OptionType { get; }

	string Id { get; }

	int LevelRequirement { get; }

	int SoftCost { get; }

	int HardCost { get; }

	/// <summary>The variable that unlocks this option, if it is locked on one.</summary>
	string LockedOnVariable { get; }

	string AdditionalInfo { get; }

	string GetPurchaseIdentifier();

	string GetIconIdentifier();
}
