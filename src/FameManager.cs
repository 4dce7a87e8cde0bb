using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.GameSystems;

/// <summary>
/// The player's fame and what it buys: followers, follower clubs and their stickers, the
/// most-followed leaderboard and rank thresholds, and the likes/followers a post earns
/// (hot / trending / viral thresholds).
/// </summary>
public class FameManager : gtStaticComponent<FameManager>
{
	/// <summary>
	/// What one post earned, shown by the post notification.
	/// </summary>
	public class PostFameInfo
	{
		public int fameAwarded;
		public int followersAwarded;
		public float likesAwarded;
		public float numFriendsLiked;
		/// <summary>Likes already shown by the last notification for this post.</summary>
		public float lastNotifLikeCount;
	}

	private const string SaveDataId = "FameManager";
	private const int currentSaveVersion = 1;
	private const string FameSaveKey = "fame";
	private const string ClubCollectedSaveKey = "club_collected";
	private const string RanksCollectedSaveKey = "ranks_collected";

	/// <summary>The notification tray's item for a post's likes.</summary>
	private const string PostNotificationItem = "social_post";

	/// <summary>Followers per point of fame.</summary>
	private const double FollowersPerFame = 10;

	/// <summary>Likes a post earns per point of fame it awards.</summary>
	private const double LikesPerFame = 5;

	/// <summary>The share of a liking friend's fame that the like gives the post's author (at least 1).</summary>
	private const double FriendLikeFameShare = 0.1;

	private readonly List<Club> clubs = new List<Club>();
	private readonly List<RankThreshold> rankThresholds = new List<RankThreshold>();
	private readonly FameLeaderboard fameLeaderboard = new FameLeaderboard();

	private SaveFile saveData;

	/// <summary>The highest club whose popup (and reward) the player has had; 0 is the starting club.</summary>
	private int clubCollected;

	/// <summary>The club whose popup is open, not yet collected.</summary>
	private Club pendingClub;

	public double PlayerFame { get; private set; }

	/// <summary>The most fame anyone can have.</summary>
	public long FameCap { get; private set; }

	public float HotThreshold { get; private set; }

	public float TrendingThreshold { get; private set; }

	public float ViralThreshold { get; private set; }

	/// <summary>Clubs in ascending order of followers.</summary>
	public List<Club> Clubs
	{
		get { return clubs; }
	}

	public List<RankThreshold> RankThresholds
	{
		get { return rankThresholds; }
	}

	public FameLeaderboard FameLeaderboard
	{
		get { return fameLeaderboard; }
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		FameCap = 100000000;
		HotThreshold = 100;
		TrendingThreshold = 1000;
		ViralThreshold = 10000;

		clubs.Add(new Club { ClubName = "Newbie Club", Followers = 0 });
		clubs.Add(new Club { ClubName = "Rising Star Club", Followers = 100, ShouldReward = true, GemsReward = 5,
			PopupBodyText = "100 people follow you now!", SocialBodyText = "I just joined the Rising Star Club!" });
		clubs.Add(new Club { ClubName = "Hot Shot Club", Followers = 1000, ShouldReward = true, GemsReward = 10, CashReward = 500,
			PopupBodyText = "1,000 people follow you now!", SocialBodyText = "I just joined the Hot Shot Club!" });
		clubs.Add(new Club { ClubName = "Celebrity Club", Followers = 10000, ShouldReward = true, GemsReward = 20, EnergyReward = 10,
			PopupBodyText = "10,000 people follow you now!", SocialBodyText = "I just joined the Celebrity Club!" });
		clubs.Add(new Club { ClubName = "Superstar Club", Followers = 100000, ShouldReward = true, GemsReward = 50,
			PopupBodyText = "100,000 people follow you now!", SocialBodyText = "I just joined the Superstar Club!" });
		clubs.Add(new Club { ClubName = "Icon Club", Followers = 1000000, ShouldReward = true, GemsReward = 100,
			PopupBodyText = "A million people follow you now!", SocialBodyText = "I just joined the Icon Club!" });

		rankThresholds.Add(new RankThreshold { rankToPass = 9, energyReward = 5 });
		rankThresholds.Add(new RankThreshold { rankToPass = 4, cashReward = 500 });
		rankThresholds.Add(new RankThreshold { rankToPass = 0, gemsReward = 10 });
	}

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		SaveGameManager sgManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = sgManager.GetSaveData(SaveDataId) as Dictionary<string, object>;
		if (loadedData != null && loadedData.ContainsKey("META")
			&& new SaveMetaData((Dictionary<string, object>)loadedData["META"]).Version == currentSaveVersion)
		{
			object value;
			if (loadedData.TryGetValue(FameSaveKey, out value))
			{
				PlayerFame = Convert.ToDouble(value);
			}
			if (loadedData.TryGetValue(ClubCollectedSaveKey, out value))
			{
				clubCollected = Convert.ToInt32(value);
			}
			List<object> ranks = loadedData.ContainsKey(RanksCollectedSaveKey) ? loadedData[RanksCollectedSaveKey] as List<object> : null;
			if (ranks != null)
			{
				foreach (object rank in ranks)
				{
					fameLeaderboard.RankCollectedStatus.Add(Convert.ToInt32(rank));
				}
			}
		}

		saveData = new SaveFile(new SaveMetaData(SaveDataId, currentSaveVersion));
		saveData.AddToSave(FameSaveKey, PlayerFame);
		saveData.AddToSave(ClubCollectedSaveKey, clubCollected);
		saveData.AddToSave(RanksCollectedSaveKey, new List<int>(fameLeaderboard.RankCollectedStatus));
		sgManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	/// <summary>
	/// Adds to the player's fame (kept between 0 and FameCap) and returns the new total. The
	/// player's public record is sent again, the leaderboard refreshed, and a club reached for the
	/// first time offers its popup.
	/// </summary>
	public double IncrementFame(double amount)
	{
		PlayerFame = Math.Max(0, Math.Min(FameCap, PlayerFame + amount));
		gtLogger.Log("fame", "Fame {0:+0.##;-0.##} to {1}.", amount, PlayerFame);

		Player player = GameManager.Instance.GetGtComponent<Player>();
		if (player != null && !string.IsNullOrEmpty(player.PlayerId))
		{
			player.SaveFriendRecord();
		}
		fameLeaderboard.RefreshLeaderboard();
		CheckClubReached();
		return PlayerFame;
	}

	public double GetFollowers(double fame)
	{
		return Math.Floor(fame * FollowersPerFame);
	}

	public double GetPlayerFollowers()
	{
		return GetFollowers(PlayerFame);
	}

	/// <summary>The club a fame amount is in.</summary>
	public Club GetClub(double fame)
	{
		return clubs[GetClubIndex(GetFollowers(fame))];
	}

	/// <summary>The next club above a fame amount, or null at the top.</summary>
	public Club GetNextClub(double fame)
	{
		int next = GetClubIndex(GetFollowers(fame)) + 1;
		return next < clubs.Count ? clubs[next] : null;
	}

	/// <summary>The clubs just below and just above a follower count (both the top club at the top).</summary>
	public void GetMinMaxClubsByFollowers(double followers, out Club minClub, out Club maxClub)
	{
		int index = GetClubIndex(followers);
		minClub = clubs[index];
		maxClub = clubs[Math.Min(index + 1, clubs.Count - 1)];
	}

	/// <summary>The club's sticker (Resources "Clubs/club_&lt;n&gt;", "_large" for the large one).</summary>
	public Sprite GetClubSprite(Club club, bool large)
	{
		return Resources.Load<Sprite>(string.Format("Clubs/club_{0}{1}", clubs.IndexOf(club), large ? "_large" : string.Empty));
	}

	/// <summary>The sticker a contact with this fame shows (Resources "Clubs/contact_club_&lt;n&gt;").</summary>
	public Sprite GetContactClubSprite(double fame)
	{
		return Resources.Load<Sprite>(string.Format("Clubs/contact_club_{0}", clubs.IndexOf(GetClub(fame))));
	}

	/// <summary>
	/// The player's post, live from startTime to endTime, earns its fame: the fame is added, and
	/// the followers and likes it brings are counted.
	/// </summary>
	public void CreatePlayerPostFameInfo(double fame, uint startTime, uint endTime, bool isProject)
	{
		double followersBefore = GetPlayerFollowers();
		IncrementFame(fame);

		PostFameInfo info = new PostFameInfo();
		info.fameAwarded = (int)fame;
		info.followersAwarded = (int)(GetPlayerFollowers() - followersBefore);
		info.likesAwarded = (float)(fame * LikesPerFame);
		gtLogger.Log("fame", "{0} post live {1}s earned {2} fame, {3} followers, {4} likes.", isProject ? "Project" : "Player",
			endTime - startTime, info.fameAwarded, info.followersAwarded, info.likesAwarded);

		SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
		LocalPostData post = socialNetwork != null ? socialNetwork.PlayerPosts.Find(p => p.PostTime == startTime) : null;
		QueuePostNotification(post != null ? post.PostText : string.Empty, 0, info);
	}

	/// <summary>
	/// A friend with friendFame fame liked the player's post: the post counts the like and its
	/// reach, and the player gains a share of the friend's fame (at least 1).
	/// </summary>
	public void FriendLikedPost(LocalPostData post, double friendFame)
	{
		double likesBefore = post.TotalLikes;
		post.FriendLikes += 1;
		post.LikesAwarded += friendFame;

		double followersBefore = GetPlayerFollowers();
		double fame = Math.Max(1, friendFame * FriendLikeFameShare);
		IncrementFame(fame);
		post.FollowersAwarded += GetPlayerFollowers() - followersBefore;

		PostFameInfo info = new PostFameInfo();
		info.fameAwarded = (int)fame;
		info.followersAwarded = (int)post.FollowersAwarded;
		info.likesAwarded = (float)post.LikesAwarded;
		info.numFriendsLiked = post.FriendLikes;
		QueuePostNotification(post.PostText, likesBefore, info);
	}

	/// <summary>
	/// The notification tray shows the player's post (its text, the player's headshot) with its
	/// likes ticking up from oldLikes.
	/// </summary>
	private void QueuePostNotification(string text, double oldLikes, PostFameInfo info)
	{
		NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();
		GameObject item = tray != null ? tray.QueueItem(PostNotificationItem) : null;
		if (item == null)
		{
			return;
		}
		item.GetComponent<SocialPostNotification>().Initialize(GameManager.Instance.GetGtComponent<Player>().PlayerId, text, oldLikes, info);
	}

	/// <summary>The last club whose follower count is reached.</summary>
	private int GetClubIndex(double followers)
	{
		int index = 0;
		for (int i = 1; i < clubs.Count; i++)
		{
			if (followers >= clubs[i].Followers)
			{
				index = i;
			}
		}
		return index;
	}

	/// <summary>Arriving at a location offers a club reached meanwhile (on a UI screen).</summary>
	public override void OnPostFadeIn(gtLocationData sceneData)
	{
		base.OnPostFadeIn(sceneData);
		CheckClubReached();
	}

	/// <summary>
	/// A club above the last one collected offers its popup, once; it is collected when the popup's
	/// button is pressed (which gives its rewards).
	/// </summary>
	private void CheckClubReached()
	{
		int index = GetClubIndex(GetPlayerFollowers());
		if (index <= clubCollected || pendingClub != null || !clubs[index].ShouldReward)
		{
			return;
		}

		// PopupClub shows nothing while the location is a UI screen: the club waits for a check at a location.
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		if (popupManager == null || gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.Data == null || gtLocation.CurrentLocation.Data.isUIScreen)
		{
			return;
		}

		pendingClub = clubs[index];
		popupManager.PopupClub(pendingClub, (popup, club) =>
		{
			clubCollected = Math.Max(clubCollected, clubs.IndexOf(club));
			pendingClub = null;
		});
	}

	private bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			saveData.UpdateInSave(FameSaveKey, PlayerFame);
			saveData.UpdateInSave(ClubCollectedSaveKey, clubCollected);
			saveData.UpdateInSave(RanksCollectedSaveKey, new List<int>(fameLeaderboard.RankCollectedStatus));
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
}
