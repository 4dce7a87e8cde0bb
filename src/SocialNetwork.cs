using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// The in-game social feed: the friends' (global), the player's own and the news posts, fetched
/// from the server through a SocialNetworkLayer; posts made by the player, NPCs, gigs and videos;
/// likes; and the selfie images the posts show, loaded on demand.
/// </summary>
public class SocialNetwork : gtComponent
{
	/// <summary>
	/// The feed shown; the values index the feed screen's "no posts" messages.
	/// </summary>
	public enum FeedFilter
	{
		Global,
		Me,
		News
	}

	/// <summary>Raised with the posts a server request brought.</summary>
	public event Action<List<SocialPostData>> OnGetPosts = delegate { };

	readonly List<LocalPostData> playerPosts = new List<LocalPostData>();
	readonly List<SocialPostData> newsItems = new List<SocialPostData>();

	/// <summary>The player's own posts.</summary>
	public List<LocalPostData> PlayerPosts
	{
		get { return playerPosts; }
	}

	/// <summary>The news posts.</summary>
	public List<SocialPostData> NewsItems
	{
		get { return newsItems; }
	}

	/// <summary>Friends' posts the player has not seen yet (the feed button's counter).</summary>
	public int NumNewFriendPosts { get; set; }

	/// <summary>News posts the player has not seen yet.</summary>
	public int NumNewNewsItems { get; set; }

	/// <summary>Whether the feed was opened from the HUD's feed button (it then opens on the news when there is new news).</summary>
	public bool OpenFeedFromHud { get; set; }

	#region Feeds

	/// <summary>
	/// The posts of a feed known now.
	/// </summary>
	public List<SocialPostData> GetCurrentFeedPosts(FeedFilter filter)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Asks the server for the newest posts of a feed; they arrive through OnGetPosts.
	/// filterNotClean is true when the player dragged the feed down for newer posts.
	/// </summary>
	public void GetLatestPosts(FeedFilter filter, bool filterNotClean)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Asks the server for the posts before the oldest one known; they arrive through OnGetPosts.
	/// </summary>
	public void GetOlderPosts(FeedFilter filter)
	{
		throw new NotImplementedException();
	}

	public void RefreshGlobalFeed()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// The known post with this id, or null.
	/// </summary>
	public SocialPostData GetPostData(string postId)
	{
		throw new NotImplementedException();
	}

	public VideoPostData GetVideoPost(string videoId)
	{
		throw new NotImplementedException();
	}

	public void LikePost(SocialPostData post)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Posting

	/// <summary>
	/// Posts the player's selfie with its text for ttl seconds, earning fame. A project's post
	/// names the project and the performance reached (0 to 5).
	/// </summary>
	public void MakePlayerPost(string text, double fame, uint ttl, string selfiePath, bool selfieOnly, string projectName, int performanceLevel = 0)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Posts in an NPC's name (quest outcomes "feed", "follow", "feed_link").
	/// </summary>
	public void MakeNPCPost(string npcId, string text, int amount, double fame, bool isFollow, bool photoNeeded, string imageURL, string link)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Posts the start of a group gig with its picture (PNG bytes) for ttl seconds.
	/// </summary>
	public void MakeGigPost(string gigId, int ttl, byte[] png)
	{
		throw new NotImplementedException();
	}

	public void MakeVideoPost(VideoPostData video)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Selfie images

	/// <summary>
	/// Loads the post's selfie image and hands it to onLoaded.
	/// </summary>
	public void LoadSelfie(SocialPostData post, Action<Texture2D> onLoaded)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Stops a load started with LoadSelfie for this post and callback.
	/// </summary>
	public void CancelLoad(SocialPostData post, Action<Texture2D> onLoaded)
	{
		throw new NotImplementedException();
	}

	public void CancelPendingSelfieLoads()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Frees a selfie image loaded with LoadSelfie.
	/// </summary>
	public void UnloadSelfie(Texture2D selfie)
	{
		throw new NotImplementedException();
	}

	#endregion
}
