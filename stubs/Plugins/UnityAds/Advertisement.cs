// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad is always ready, and showing one
// reports at once that it was watched to the end; with a gamer sid the view is reported to the
// game server (the network's server-to-server callback), which then sends the reward.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
		public string gamerSid { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			Plugins.SdkLog.Call("Advertisement.Show", placementId, options != null ? options.gamerSid : null);
			if (options != null && !string.IsNullOrEmpty(options.gamerSid))
			{
				Plugins.AdNetworks.VideoWatched("unity_ads", options.gamerSid);
			}
			if (options != null && options.resultCallback != null)
			{
				options.resultCallback(ShowResult.Finished);
			}
		}
	}
}
