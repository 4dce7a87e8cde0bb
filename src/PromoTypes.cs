/// <summary>
/// The kind of a promotion, read from the "type" key of its promo data (Promo.cs).
/// </summary>
public enum PromoTypes
{
	Undefined,
	EventPromo,
	Clothing,
	Giftbox,
	General,
	Offer,
	Featured,
	Crossover,
	Community
}
