// Stand-in for the ACS customer-support plugin wrapper (the support SDK's unread-message count,
// reached through a native wrapper). There is no support service here, so there are never unread
// messages.
public class ACS_Wrapper
{
	private static readonly ACS_Wrapper instance = new ACS_Wrapper();

	public static ACS_Wrapper Instance
	{
		get { return instance; }
	}

	/// <summary>Unread support messages.</summary>
	public int NotificationCount
	{
		get { return 0; }
	}
}
