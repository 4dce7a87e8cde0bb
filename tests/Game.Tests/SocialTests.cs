using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using GameServer;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// The feed, likes, fame, the most-followed leaderboard, clubs and the Facebook popup: two
	/// players on one server stand-in, each with its own data folder.
	/// </summary>
	public class SocialTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "social-tests-" + Guid.NewGuid().ToString("N"));
		LocalServer server;

		public void Dispose()
		{
			FrameDriver.Reset();
			// The Facebook stand-in stays signed in for the process; the next test's player starts signed out.
			ASocial_Wrapper.Instance.LogoutFB();
			if (server != null)
			{
				server.Dispose();
			}
			if (Directory.Exists(root))
			{
				Directory.Delete(root, true);
			}
		}

		/// <summary>
		/// A device whose player was already created (its id in PlayerPrefs, as character creation
		/// leaves it), booted against the shared server.
		/// </summary>
		StandInPlayer BootAs(string playerId)
		{
			string folder = Path.Combine(root, playerId);
			GameHost.GivePlayerId(folder, playerId);
			StandInPlayer player = StandInPlayer.Boot(folder, server.BaseUrl);
			player.RunFrames(30);
			return player;
		}

		static FameManager Fame { get { return GameManager.Instance.GetGtComponent<FameManager>(); } }

		static int Gems { get { return GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems"); } }

		/// <summary>Taps every reward pickup on screen.</summary>
		static void CollectPickups(StandInPlayer player)
		{
			while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
			{
				player.Type("tap RewardObject#1");
			}
		}

		[Fact]
		public void APostIsSeenLikedAndRanksItsAuthor()
		{
			server = LocalServer.Start();
			string postId;
			using (StandInPlayer alice = BootAs("alice"))
			{
				alice.Type("famei 2");
				Assert.Equal("MakePost sent!", alice.Type("socpost"));
				alice.RunFrames(30);
				Assert.Equal("GetFeed sent!", alice.Type("socfeed"));
				alice.RunFrames(30);
				postId = GameManager.Instance.GetGtComponent<SocialNetwork>().PlayerPosts[0].Id;
				alice.Quit();
			}

			using (StandInPlayer bob = BootAs("bob"))
			{
				// Bob's public record (character creation sends it) and his friendship with Alice.
				bob.Type("sfr");
				bob.Type("friends alice");
				bob.RunFrames(30);
				GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Feed");
				bob.RunFrames(120);
				string screen = bob.Type("look");
				Assert.True(screen.Contains("here is my post, it is awesome"), screen);

				Assert.Equal("Liking post.", bob.Type("likepost " + postId));
				bob.RunFrames(30);
				Assert.True(GameManager.Instance.GetGtComponent<SocialNetwork>().GetPostData(postId).IsLiked);
				Assert.StartsWith("Unable to find post", bob.Type("likepost nope"));
				bob.Quit();
			}

			using (StandInPlayer alice = BootAs("alice"))
			{
				// Bob (no fame yet) liked: the feed fetched at start brings at least 1 fame, and its
				// followers; a later fetch counts the like no more.
				Assert.Equal(3d, Fame.PlayerFame);
				Assert.Equal(30d, Fame.GetPlayerFollowers());
				alice.Type("socfeed");
				alice.RunFrames(30);
				Assert.Equal(3d, Fame.PlayerFame);

				// The most-followed screen ranks the players by followers: Alice above her friend Bob.
				GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("MostFollowed");
				alice.RunFrames(30);
				List<FameLeaderboard.LeaderboardItemData> board = Fame.FameLeaderboard.Leaderboard;
				Assert.Equal(new[] { "alice", "bob" }, board.ConvertAll(item => item.npcId));
			}
		}

		[Fact]
		public void QuestPostsInAnNpcsNameStayInTheFeedAndEarnFame()
		{
			server = LocalServer.Start();
			using (StandInPlayer player = BootAs("gail"))
			{
				SocialNetwork social = GameManager.Instance.GetGtComponent<SocialNetwork>();
				// What the quest outcomes "follow" and "feed_video" do.
				social.MakeNPCPost("rival", "Rival follows you!", 40, 4, true, false, string.Empty, string.Empty);
				Assert.Null(social.GetVideoPost("no_such_video"));
				social.MakeVideoPost(social.GetVideoPost("intro_video"));
				Assert.Equal(4d, Fame.PlayerFame);

				player.Type("socpost");
				player.RunFrames(20);
				player.Type("socfeed");
				player.RunFrames(20);
				List<SocialPostData> feed = social.GetCurrentFeedPosts(SocialNetwork.FeedFilter.Global);
				Assert.Equal(3, feed.Count);
				Assert.Equal("Check out my new music video!", feed.Find(post => post.VideoData != null).PostText);
				Assert.Equal(40d, feed.Find(post => post.AuthorId == "rival" && post.VideoData == null).LikesAwarded);
				Assert.Single(social.GetCurrentFeedPosts(SocialNetwork.FeedFilter.Me));
			}
		}

		[Fact]
		public void TheFeedComesInPagesAndOlderPostsFollow()
		{
			server = LocalServer.Start();
			using (StandInPlayer player = BootAs("hal"))
			{
				for (int i = 0; i < 12; i++)
				{
					player.Type("socpost");
				}
				player.RunFrames(20);
				SocialNetwork social = GameManager.Instance.GetGtComponent<SocialNetwork>();
				List<SocialPostData> received = null;
				social.OnGetPosts += posts => received = posts;

				social.GetLatestPosts(SocialNetwork.FeedFilter.Global, false);
				player.RunFrames(20);
				Assert.Equal(10, received.Count);
				Assert.Equal("post_12", received[0].Id);

				social.GetOlderPosts(SocialNetwork.FeedFilter.Global);
				player.RunFrames(20);
				Assert.Equal(12, received.Count);
				Assert.Equal("post_1", received[11].Id);
				Assert.Equal(12, social.GetCurrentFeedPosts(SocialNetwork.FeedFilter.Me).Count);
			}
		}

		[Fact]
		public void AClubIsCollectedOnceAndARankRewardOnce()
		{
			server = LocalServer.Start();
			using (StandInPlayer player = BootAs("dana"))
			{
				// The club popup shows in a location, not in the first quest's PlayerSelect.
				GameHost.GoHome(player);
				int gems = Gems;
				player.Type("famei 10");
				Assert.Equal("Rising Star Club", Fame.GetClub(Fame.PlayerFame).ClubName);
				Assert.Contains("The Rising Star Club", player.Type("look"));
				player.Type("tap ClubPopup.HandleButtonPressed false");
				// The share offer that follows is declined.
				Assert.Contains("Tell Your Friends?", player.Type("look"));
				player.Type("tap Alert.HandleNegativeButtonPressed");
				CollectPickups(player);
				Assert.Equal(gems + 5, Gems);

				// Still in the club: no popup again.
				player.Type("famei 1");
				Assert.DoesNotContain("Rising Star Club", player.Type("look"));

				// The top rank's reward: gems, once.
				Fame.FameLeaderboard.RankCollected(0);
				Fame.FameLeaderboard.RankCollected(0);
				CollectPickups(player);
				Assert.Equal(gems + 15, Gems);
			}
		}

		[Fact]
		public void SigningInFromTheFacebookPopupPaysOnce()
		{
			server = LocalServer.Start();
			using (StandInPlayer player = BootAs("finn"))
			{
				int gems = Gems;
				Assert.Equal("Facebook popup displayed", player.Type("fbpop"));
				player.Type("tap FacebookLoginPopup.HandleLoginPressed");
				player.RunFrames(30);
				CollectPickups(player);
				Assert.Equal(gems + 10, Gems);

				player.Type("fbpop");
				player.Type("tap FacebookLoginPopup.HandleLoginPressed");
				player.RunFrames(30);
				CollectPickups(player);
				Assert.Equal(gems + 10, Gems);
			}
		}
	}
}
