// Stand-in for the AAds ad plugin wrapper (rewarded video, interstitials and the offer wall of the
// ad SDKs, reached through one native wrapper). There are no ad networks here: every video counts
// as preloaded and is watched to the end at once, an interstitial requested for a placement is
// loaded at once, and the offer wall only writes its line. A watched video is reported to the game
// server as the video network (AdColony) does, for the player whose id the native side reads from
// the app's preferences (PlayerPrefs "player_id"); the server then sends the reward.
using System;
using Plugins;

public class AAds_Wrapper
{
	private static readonly AAds_Wrapper instance = new AAds_Wrapper();

	public static AAds_Wrapper Instance
	{
		get { return instance; }
	}

	/// <summary>Raised when an interstitial has loaded and can be shown.</summary>
	public static event Action HandleOnInterstitialLoadedEvent;

	/// <summary>Raised when a rewarded video starts playing.</summary>
	public event Action OnVideoStarted;

	/// <summary>Raised when a rewarded video ends; true when it was shown.</summary>
	public event Action<bool> OnVideoFinished;

	public void PreloadVideoAd(string zone)
	{
		SdkLog.Call("AAds.PreloadVideoAd", zone);
	}

	public bool IsVideoAdPreloaded(string zone)
	{
		return true;
	}

	public void ShowVideoAd(string zone)
	{
		SdkLog.Call("AAds.ShowVideoAd", zone);
		if (OnVideoStarted != null)
		{
			OnVideoStarted();
		}
		string playerId = UnityEngine.PlayerPrefs.GetString("player_id");
		if (!string.IsNullOrEmpty(playerId))
		{
			AdNetworks.VideoWatched("adcolony", playerId + "_" + zone);
		}
		if (OnVideoFinished != null)
		{
			OnVideoFinished(true);
		}
	}

	public void SetInterstitialPlacementId(string placementId)
	{
		SdkLog.Call("AAds.SetInterstitialPlacementId", placementId);
		if (HandleOnInterstitialLoadedEvent != null)
		{
			HandleOnInterstitialLoadedEvent();
		}
	}

	public void ShowInterstitialAd()
	{
		SdkLog.Call("AAds.ShowInterstitialAd");
	}

	public void LaunchFreeCredits(string currencyName)
	{
		SdkLog.Call("AAds.LaunchFreeCredits", currencyName);
	}
}
