using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;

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

	private readonly List<Club> clubs = new List<Club>();
	private readonly List<RankThreshold> rankThresholds = new List<RankThreshold>();
	private readonly FameLeaderboard fameLeaderboard = new FameLeaderboard();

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

	/// <summary>
	/// Adds to the player's fame and returns the new total.
	/// </summary>
	public double IncrementFame(double amount)
	{
		throw new NotImplementedException();
	}

	public double GetFollowers(double fame)
	{
		throw new NotImplementedException();
	}

	public double GetPlayerFollowers()
	{
		throw new NotImplementedException();
	}

	/// <summary>The club a fame amount is in.</summary>
	public Club GetClub(double fame)
	{
		throw new NotImplementedException();
	}

	/// <summary>The next club above a fame amount, or null at the top.</summary>
	public Club GetNextClub(double fame)
	{
		throw new NotImplementedException();
	}

	/// <summary>The clubs just below and just above a follower count.</summary>
	public void GetMinMaxClubsByFollowers(double followers, out Club minClub, out Club maxClub)
	{
		throw new NotImplementedException();
	}

	public Sprite GetClubSprite(Club club, bool large)
	{
		throw new NotImplementedException();
	}

	public Sprite GetContactClubSprite(double fame)
	{
		throw new NotImplementedException();
	}

	public void CreatePlayerPostFameInfo(double fame, uint startTime, uint endTime, bool isProject)
	{
		throw new NotImplementedException();
	}

	public void FriendLikedPost(LocalPostData post, double friendFame)
	{
		throw new NotImplementedException();
	}
}
