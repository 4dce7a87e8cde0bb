using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Utilities;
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

	private const string SaveDataId = "SocialNetwork";
	private const int currentSaveVersion = 1;
	private const string PostsSaveKey = "player_posts";
	private const string LikesAwardedSaveKey = "likes_awarded";
	private const string GamePostsSaveKey = "game_posts";

	/// <summary>Posts asked for per page of the feed.</summary>
	private const int FeedPageSize = 10;

	readonly List<LocalPostData> playerPosts = new List<LocalPostData>();
	/// <summary>The global feed as the server last gave it, newest first, with the game's own posts.</summary>
	readonly List<SocialPostData> globalPosts = new List<SocialPostData>();
	/// <summary>Posts made on this device in an NPC's name (or a video's), which the server does not keep.</summary>
	readonly List<SocialPostData> gamePosts = new List<SocialPostData>();
	/// <summary>Selfie loads under way: the post, its callback and the coroutine loading it.</summary>
	readonly List<KeyValuePair<KeyValuePair<SocialPostData, Action<Texture2D>>, Coroutine>> selfieLoads = new List<KeyValuePair<KeyValuePair<SocialPostData, Action<Texture2D>>, Coroutine>>();

	/// <summary>
	/// The video posts the game can put in the feed, a header row then one a row: id, skippable,
	/// trigger, post life (seconds), force top, NPC id, body text, notification text, check platform.
	/// </summary>
	[SerializeField] TextAsset videoPostsCsv = null;
	readonly Dictionary<string, VideoPostData> videoPosts = new Dictionary<string, VideoPostData>();

	SaveFile saveData;
	SocialNetworkLayer networkLayer;
	/// <summary>The feed the request under way is for, and whether it asked for older posts.</summary>
	FeedFilter requestedFilter;
	bool requestedOlder;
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

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		// The player's posts are kept on the device, with the likes already counted.
		SaveGameManager sgManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = sgManager.GetSaveData(SaveDataId) as Dictionary<string, object>;
		List<object> savedPosts = loadedData != null && loadedData.ContainsKey(PostsSaveKey) ? loadedData[PostsSaveKey] as List<object> : null;
		if (savedPosts != null)
		{
			foreach (object savedPost in savedPosts)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)savedPost;
				LocalPostData post = new LocalPostData();
				post.Deserialize(data);
				post.LikesAwarded = Convert.ToDouble(data[LikesAwardedSaveKey]);
				playerPosts.Add(post);
			}
		}
		saveData = new SaveFile(new SaveMetaData(SaveDataId, currentSaveVersion));
		saveData.AddToSave(PostsSaveKey, new List<object>());
		saveData.AddToSave(GamePostsSaveKey, new List<object>());
		sgManager.OnGameSaveHighestTriggered += OnSaveTriggered;

		List<List<string>> rows = videoPostsCsv != null ? gtCSV.GetCSVDataFromTextAsset(videoPostsCsv) : null;
		for (int i = 1; rows != null && i < rows.Count; i++)
		{
			List<string> row = rows[i];
			if (row.Count < 9 || string.IsNullOrEmpty(row[0]))
			{
				continue;
			}
			videoPosts[row[0]] = new VideoPostData(row[0], row[1] == "1", row[2], int.Parse(row[3]), row[4] == "1", row[5], row[6], row[7], row[8] == "1");
		}

		// The posts made in an NPC's name (or a video's) are kept on the device too, while they live.
		List<object> savedGamePosts = loadedData != null && loadedData.ContainsKey(GamePostsSaveKey) ? loadedData[GamePostsSaveKey] as List<object> : null;
		if (savedGamePosts != null)
		{
			foreach (object savedPost in savedGamePosts)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)savedPost;
				SocialPostData post = new SocialPostData();
				post.Deserialize(data);
				post.LikesAwarded = Convert.ToDouble(data[LikesAwardedSaveKey]);
				if (post.PostTime + (uint)post.LifeTime > gtTime.SecondsSince1970())
				{
					gamePosts.Add(post);
					globalPosts.Add(post);
				}
			}
		}

		networkLayer = SocialNetworkLayer.GetNetworkLayerGameObject();
		networkLayer.transform.SetParent(transform);
		networkLayer.OnGetGlobalFeed = HandleGlobalFeed;
		networkLayer.OnLikePost = HandleLikedPost;
	}

	/// <summary>
	/// The posts of a feed known now.
	/// </summary>
	public List<SocialPostData> GetCurrentFeedPosts(FeedFilter filter)
	{
		switch (filter)
		{
			case FeedFilter.Me:
				return playerPosts.ConvertAll(post => (SocialPostData)post);
			case FeedFilter.News:
				return new List<SocialPostData>(newsItems);
			default:
				return new List<SocialPostData>(globalPosts);
		}
	}

	/// <summary>
	/// Asks the server for the newest posts of a feed; they arrive through OnGetPosts.
	/// filterNotClean is true when the player dragged the feed down for newer posts.
	/// </summary>
	public void GetLatestPosts(FeedFilter filter, bool filterNotClean)
	{
		if (filter == FeedFilter.News)
		{
			OnGetPosts(GetCurrentFeedPosts(filter));
			return;
		}
		RequestFeed(filter, false);
	}

	/// <summary>
	/// Asks the server for the posts before the oldest one known; they arrive through OnGetPosts.
	/// </summary>
	public void GetOlderPosts(FeedFilter filter)
	{
		if (filter == FeedFilter.News)
		{
			OnGetPosts(GetCurrentFeedPosts(filter));
			return;
		}
		RequestFeed(filter, true);
	}

	/// <summary>
	/// Fetches the newest global posts (after the friends list changed), counting the new ones.
	/// </summary>
	public void RefreshGlobalFeed()
	{
		RequestFeed(FeedFilter.Global, false);
	}

	/// <summary>
	/// The known post with this id, or null.
	/// </summary>
	public SocialPostData GetPostData(string postId)
	{
		SocialPostData post = playerPosts.Find(p => p.Id == postId);
		if (post == null)
		{
			post = globalPosts.Find(p => p.Id == postId) ?? newsItems.Find(p => p.Id == postId);
		}
		return post;
	}

	/// <summary>
	/// The video post with this id (video_posts.csv), or null.
	/// </summary>
	public VideoPostData GetVideoPost(string videoId)
	{
		VideoPostData video;
		videoPosts.TryGetValue(videoId ?? string.Empty, out video);
		return video;
	}

	/// <summary>
	/// Likes the post at the server, in the player's name and with the player's fame.
	/// </summary>
	public void LikePost(SocialPostData post)
	{
		if (post.IsLiked)
		{
			gtLogger.LogWarning("socnet", "Post {0} is already liked.", post.Id);
			return;
		}
		Player player = GameManager.Instance.GetGtComponent<Player>();
		FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
		networkLayer.LikePost(post, fameManager.PlayerFame, player.FriendRecord.Name ?? string.Empty);
	}

	/// <summary>
	/// The global feed (or the posts before the oldest known) is asked of the server; the player's
	/// feed comes from it too, as the server gives the player's posts with their likes.
	/// </summary>
	void RequestFeed(FeedFilter filter, bool older)
	{
		requestedFilter = filter;
		requestedOlder = older && globalPosts.Count > 0;
		if (requestedOlder)
		{
			networkLayer.GetGlobalFeedBefore(FeedPageSize, globalPosts[globalPosts.Count - 1].PostTime);
		}
		else
		{
			networkLayer.GetGlobalFeedAfter(FeedPageSize);
		}
	}

	/// <summary>
	/// The server's posts: the player's own ones bring the likes friends gave since (fame through
	/// FameManager), the others count as new friend posts when not seen before. On a failure the
	/// feed stays as it was.
	/// </summary>
	void HandleGlobalFeed(List<SocialPostData> posts)
	{
		if (posts != null)
		{
			Player player = GameManager.Instance.GetGtComponent<Player>();
			FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
			List<SocialPostData> received = new List<SocialPostData>();
			foreach (SocialPostData post in posts)
			{
				if (post.AuthorId == player.PlayerId)
				{
					received.Add(UpdatePlayerPost(post, fameManager));
				}
				else
				{
					if (globalPosts.Find(p => p.Id == post.Id) == null)
					{
						NumNewFriendPosts++;
					}
					received.Add(post);
				}
			}

			if (!requestedOlder)
			{
				globalPosts.Clear();
				globalPosts.AddRange(gamePosts);
			}
			foreach (SocialPostData post in received)
			{
				globalPosts.RemoveAll(p => p.Id == post.Id);
				globalPosts.Add(post);
			}
			globalPosts.Sort((a, b) => b.PostTime.CompareTo(a.PostTime));
		}

		OnGetPosts(GetCurrentFeedPosts(requestedFilter));
	}

	/// <summary>
	/// The player's post as kept on the device, with the likes the server counted since: each new
	/// friend like gives fame, with the fame of the likers (the server's likes are their sum).
	/// </summary>
	LocalPostData UpdatePlayerPost(SocialPostData post, FameManager fameManager)
	{
		LocalPostData local = playerPosts.Find(p => p.Id == post.Id);
		if (local == null)
		{
			// A post made without SocialNetwork (the socpost command): its likes are all new.
			local = new LocalPostData();
			local.Deserialize(post.Serialize());
			local.FriendLikes = 0;
			local.IsLiked = post.IsLiked;
			playerPosts.Add(local);
			playerPosts.Sort((a, b) => b.PostTime.CompareTo(a.PostTime));
		}

		int newLikes = post.FriendLikes - local.FriendLikes;
		if (newLikes > 0)
		{
			double likerFame = Math.Max(0, post.LikesAwarded - local.LikesAwarded) / newLikes;
			for (int i = 0; i < newLikes; i++)
			{
				fameManager.FriendLikedPost(local, likerFame);
			}
		}
		return local;
	}

	/// <summary>
	/// The server's answer to a like: the post as it is now (liked, its like count), drawn again on
	/// the feed's rows that show it.
	/// </summary>
	void HandleLikedPost(SocialPostData liked)
	{
		SocialPostData known = GetPostData(liked.Id);
		if (known == null)
		{
			return;
		}
		known.IsLiked = liked.IsLiked;
		known.FriendLikes = liked.FriendLikes;
		known.LikesAwarded = liked.LikesAwarded;
		gtLogger.Log("socnet", "Post {0} liked, {1} likes.", liked.Id, liked.FriendLikes);
		foreach (SocialPost row in FindObjectsOfType<SocialPost>())
		{
			if (row.PostData == known)
			{
				row.Initialize(known, GameManager.Instance.GetGtComponent<FameManager>(), FindObjectOfType<FeedUI>());
			}
		}
	}

	bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			List<object> posts = new List<object>();
			foreach (LocalPostData post in playerPosts)
			{
				Dictionary<string, object> data = post.Serialize();
				data[LikesAwardedSaveKey] = post.LikesAwarded;
				posts.Add(data);
			}
			saveData.UpdateInSave(PostsSaveKey, posts);
			List<object> npcPosts = new List<object>();
			foreach (SocialPostData post in gamePosts)
			{
				Dictionary<string, object> data = post.Serialize();
				data[LikesAwardedSaveKey] = post.LikesAwarded;
				npcPosts.Add(data);
			}
			saveData.UpdateInSave(GamePostsSaveKey, npcPosts);
			bool dirty = saveData.Dirty;
			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, dirty);
				return true;
			}
		}
		gtLogger.LogWarning(SaveDataId, "Failed to finalize save data!");
		return false;
	}

	#endregion

	#region Posting

	/// <summary>
	/// Posts the player's selfie with its text for ttl seconds, earning fame. A project's post
	/// names the project and the performance reached (0 to 5).
	/// </summary>
	public void MakePlayerPost(string text, double fame, uint ttl, string selfiePath, bool selfieOnly, string projectName, int performanceLevel = 0)
	{
		LocalPostData post = new LocalPostData();
		post.PostType = SocialPostData.PostTypes.PlayerPost;
		post.PostText = text;
		post.LifeTime = (int)ttl;
		post.IsProjectItem = !string.IsNullOrEmpty(projectName);
		post.ProjectStars = performanceLevel;
		string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;

		Action<SocialPostData> onPosted = posted => AddPlayerPost(post, posted, fame);
		if (!string.IsNullOrEmpty(selfiePath) && !KillSwitchManager.IsKilled("social_post_upload"))
		{
			networkLayer.MakePost_AWSUpload(playerId, post, selfiePath, onPosted);
		}
		else
		{
			networkLayer.MakePost(playerId, post, null, onPosted);
		}
	}

	/// <summary>
	/// Posts in an NPC's name (quest outcomes "feed", "follow", "feed_link"): the post goes to the
	/// player's feed on this device, with amount likes, and the player earns its fame.
	/// </summary>
	public void MakeNPCPost(string npcId, string text, int amount, double fame, bool isFollow, bool photoNeeded, string imageURL, string link)
	{
		SocialPostData post = new SocialPostData();
		post.Id = string.Format("npc_{0}_{1}", npcId, gtTime.SecondsSince1970());
		post.AuthorId = npcId;
		post.PostType = SocialPostData.PostTypes.GamePost;
		post.PostText = text;
		post.PostTime = gtTime.SecondsSince1970();
		post.LifeTime = (int)SocialNetworkLayer.ServerPostTTL;
		post.LikesAwarded = amount;
		post.PostImageURL = photoNeeded && !string.IsNullOrEmpty(imageURL) ? imageURL : null;
		post.ExternalLink = link;
		post.DisplayLink = link;
		AddGamePost(post);

		if (fame != 0)
		{
			FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
			double followersBefore = fameManager.GetPlayerFollowers();
			fameManager.IncrementFame(fame);
			post.FollowersAwarded = fameManager.GetPlayerFollowers() - followersBefore;
		}
		gtLogger.Log("socnet", "{0} {1}: {2}", npcId, isFollow ? "follows the player" : "posted", text);
	}

	/// <summary>
	/// Posts the start of a group gig with its picture (PNG bytes) for ttl seconds.
	/// </summary>
	public void MakeGigPost(string gigId, int ttl, byte[] png)
	{
		LocalPostData post = new LocalPostData();
		post.PostType = SocialPostData.PostTypes.GigPost;
		post.GigId = gigId;
		post.LifeTime = ttl;
		string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;
		networkLayer.MakePost(playerId, post, png, posted => AddPlayerPost(post, posted, 0));
	}

	/// <summary>
	/// Puts the video in the player's feed, in its NPC's name, for its post life.
	/// </summary>
	public void MakeVideoPost(VideoPostData video)
	{
		SocialPostData post = new SocialPostData();
		post.Id = "video_" + video.VideoId;
		post.AuthorId = video.NpcId;
		post.PostType = SocialPostData.PostTypes.GamePost;
		post.PostText = video.BodyText;
		post.PostTime = gtTime.SecondsSince1970();
		post.LifeTime = video.PostLife;
		post.VideoData = video;
		AddGamePost(post);
	}

	/// <summary>
	/// The server took the player's post (posted is its answer, null on a failure): the post is
	/// kept with the server's id and image, and earns its fame.
	/// </summary>
	void AddPlayerPost(LocalPostData post, SocialPostData posted, double fame)
	{
		if (posted == null)
		{
			gtLogger.LogError("socnet", "The post was not made.");
			return;
		}

		post.Id = posted.Id;
		post.AuthorId = posted.AuthorId;
		post.PostTime = posted.PostTime;
		post.PostImageURL = posted.PostImageURL;
		playerPosts.Insert(0, post);
		globalPosts.Insert(0, post);
		GameManager.Instance.GetGtComponent<FameManager>().CreatePlayerPostFameInfo(fame, post.PostTime, post.PostTime + (uint)post.LifeTime, post.IsProjectItem);
	}

	void AddGamePost(SocialPostData post)
	{
		gamePosts.Insert(0, post);
		globalPosts.Insert(0, post);
		NumNewFriendPosts++;
	}

	#endregion

	#region Selfie images

	/// <summary>
	/// Loads the post's selfie image and hands it to onLoaded.
	/// </summary>
	public void LoadSelfie(SocialPostData post, Action<Texture2D> onLoaded)
	{
		KeyValuePair<SocialPostData, Action<Texture2D>> load = new KeyValuePair<SocialPostData, Action<Texture2D>>(post, onLoaded);
		selfieLoads.Add(new KeyValuePair<KeyValuePair<SocialPostData, Action<Texture2D>>, Coroutine>(load, StartCoroutine(LoadSelfieImage(load))));
	}

	/// <summary>
	/// Stops a load started with LoadSelfie for this post and callback.
	/// </summary>
	public void CancelLoad(SocialPostData post, Action<Texture2D> onLoaded)
	{
		foreach (var load in selfieLoads.FindAll(l => l.Key.Key == post && l.Key.Value == onLoaded))
		{
			StopCoroutine(load.Value);
			selfieLoads.Remove(load);
		}
	}

	public void CancelPendingSelfieLoads()
	{
		foreach (var load in selfieLoads)
		{
			StopCoroutine(load.Value);
		}
		selfieLoads.Clear();
	}

	/// <summary>
	/// Frees a selfie image loaded with LoadSelfie.
	/// </summary>
	public void UnloadSelfie(Texture2D selfie)
	{
		Destroy(selfie);
	}

	IEnumerator LoadSelfieImage(KeyValuePair<SocialPostData, Action<Texture2D>> load)
	{
		WWW www = new WWW(load.Key.PostImageURL);
		yield return www;

		selfieLoads.RemoveAll(l => l.Key.Key == load.Key && l.Key.Value == load.Value);
		if (!string.IsNullOrEmpty(www.error))
		{
			gtLogger.LogWarning("socnet", "Selfie of post {0} not loaded: {1}", load.Key.Id, www.error);
			yield break;
		}

		Texture2D selfie = new Texture2D(2, 2);
		selfie.LoadImage(www.bytes);
		load.Value(selfie);
	}

	#endregion
}
