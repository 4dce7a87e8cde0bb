// Stand-in for the AIAP store plugin wrapper (owned-item query and the store's rate-the-app page,
// reached through a native wrapper). There is no store here: the player owns no items, and the
// rating page only writes its line.
using Plugins;

public class AIAP_Wrapper
{
	private static readonly AIAP_Wrapper instance = new AIAP_Wrapper();

	public static AIAP_Wrapper Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Asks the store for items bought earlier but not yet consumed; there are none, so nothing
	/// is reported.
	/// </summary>
	public void QueryOwnedItems()
	{
		SdkLog.Call("AIAP.QueryOwnedItems");
	}

	public void LaunchRateGame()
	{
		SdkLog.Call("AIAP.LaunchRateGame");
	}
}
