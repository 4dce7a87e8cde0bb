// Stand-in for the Kontagent analytics SDK binding: each call is written to standard output.
using System.Collections.Generic;

public static class KontagentBinding
{
	public static void startSession(string apiKey, bool testMode)
	{
		Plugins.SdkLog.Call("KontagentBinding.startSession", apiKey, testMode);
	}

	public static void stopSession()
	{
		Plugins.SdkLog.Call("KontagentBinding.stopSession");
	}

	public static void sendDeviceInformation(Dictionary<string, string> deviceInfo)
	{
		Plugins.SdkLog.Call("KontagentBinding.sendDeviceInformation", deviceInfo);
	}

	public static void customEvent(string eventName, Dictionary<string, string> optionalParams)
	{
		Plugins.SdkLog.Call("KontagentBinding.customEvent", eventName, optionalParams);
	}
}
