/// <summary>
/// The analytics currency types under the short name the game's screens use
/// (ZenmetorAnalytic.CurrencySinkType.HC_SINK...). Each value is the Zenmetor.ZenmetorAnalytic enum
/// value itself, so it can be handed straight to the analytics calls.
/// </summary>
public static class ZenmetorAnalytic
{
	public static class CurrencySinkType
	{
		public const Zenmetor.ZenmetorAnalytic.CurrencySinkType HC_SINK = Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK;
		public const Zenmetor.ZenmetorAnalytic.CurrencySinkType SC_SINK = Zenmetor.ZenmetorAnalytic.CurrencySinkType.SC_SINK;
	}

	public static class CurrencySourceType
	{
		public const Zenmetor.ZenmetorAnalytic.CurrencySourceType HC_SOURCE = Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE;
		public const Zenmetor.ZenmetorAnalytic.CurrencySourceType SC_SOURCE = Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE;
	}
}
