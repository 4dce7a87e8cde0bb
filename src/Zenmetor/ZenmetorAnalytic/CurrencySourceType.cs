namespace Zenmetor.ZenmetorAnalytic
{
	/// <summary>
	/// The currency gained in a logged currency source: hard (gems), soft (cash), a third, named one,
	/// or droplets.
	/// </summary>
	public enum CurrencySourceType
	{
		HC_SOURCE,
		SC_SOURCE,
		TC_SOURCE,
		DP_SOURCE
	}
}
