// Stand-in helper shared by the ad SDK stand-ins: what an ad network does on its own side when a
// rewarded video was watched to the end, its server-to-server callback to the game's server (the URL
// set in the network's dashboard; here the player sets it to the server stand-in's), which then
// rewards the player whose id the view carries.
using System;
using System.Net.Http;

namespace Plugins
{
	public static class AdNetworks
	{
		static readonly HttpClient client = new HttpClient();

		/// <summary>The game server's callback, "&lt;server&gt;/video_reward"; null: no callback is made.</summary>
		public static string RewardCallbackUrl;

		/// <summary>
		/// Calls back "&lt;RewardCallbackUrl&gt;/&lt;network&gt;?sid=&lt;player id&gt;_&lt;reward type&gt;" for a
		/// video watched to the end.
		/// </summary>
		internal static void VideoWatched(string network, string sid)
		{
			if (RewardCallbackUrl == null)
			{
				return;
			}
			string url = RewardCallbackUrl + "/" + network + "?sid=" + Uri.EscapeDataString(sid);
			HttpResponseMessage response = client.GetAsync(url).Result;
			SdkLog.Call(network + ".RewardCallback", sid, (int)response.StatusCode);
		}
	}
}
