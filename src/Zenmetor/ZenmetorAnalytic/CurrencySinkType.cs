namespace Zenmetor.ZenmetorAnalytic
{
	/// <summary>
	/// The currency spent in a logged currency sink: hard (gems), soft (cash) or a third, named one.
	/// </summary>
	public enum CurrencySinkType
	{
		HC_SINK,
		SC_SINK,
		TC_SINK
	}
}
