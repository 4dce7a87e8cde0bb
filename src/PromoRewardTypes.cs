/// <summary>
/// The kind of a promotion reward, read from the type cell of its "reward" row (PromoReward.cs).
/// </summary>
public enum PromoRewardTypes
{
	Undefined,
	Currency,
	Clothing,
	Giftbox,
	Sticker,
	Generic
}
