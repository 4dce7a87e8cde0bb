// Stand-in for the Upsight analytics and content SDK: each call is written to standard output;
// no content is shown.
using System.Collections.Generic;

public static class Upsight
{
	public static void requestAppOpen()
	{
		Plugins.SdkLog.Call("Upsight.requestAppOpen");
	}

	public static void registerForPushNotifications()
	{
		Plugins.SdkLog.Call("Upsight.registerForPushNotifications");
	}

	public static void sendContentRequest(string placementId, bool showsOverlayImmediately, bool shouldAnimate, Dictionary<string, object> dimensions)
	{
		Plugins.SdkLog.Call("Upsight.sendContentRequest", placementId, showsOverlayImmediately, shouldAnimate, dimensions);
	}
}
