/// <summary>
/// What an event promotion counts progress for, read from the "event_type" key of its promo data
/// (Promo.cs).
/// </summary>
public enum PromoEventTypes
{
	Undefined,
	Project,
	Date,
	HouseParty,
	CollaborativeProject,
	Any,
	TierSpender,
	IAP,
	NormalDate
}
