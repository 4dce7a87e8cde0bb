// Stand-in for the Adjust SDK (attribution and revenue tracking): each tracked event is written
// to standard output.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		internal string eventToken;
		internal double? revenue;
		internal string currency;

		public void setRevenue(double amount, string currency)
		{
			this.revenue = amount;
			this.currency = currency;
		}
	}

	public static class Adjust
	{
		public static void trackEvent(AdjustEvent adjustEvent)
		{
			Plugins.SdkLog.Call("Adjust.trackEvent", adjustEvent.eventToken, adjustEvent.revenue, adjustEvent.currency);
		}
	}
}
