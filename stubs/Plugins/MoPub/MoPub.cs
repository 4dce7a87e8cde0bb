// Stand-in for the MoPub ads SDK: the app-open report (conversion tracking) is written to
// standard output.
public static class MoPub
{
	public static void reportApplicationOpen(string iTunesAppId)
	{
		Plugins.SdkLog.Call("MoPub.reportApplicationOpen", iTunesAppId);
	}
}
