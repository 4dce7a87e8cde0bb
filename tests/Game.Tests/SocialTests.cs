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
			// The Facebook stand-in stays signed in for the process; the next test's player starts signed out.
			ASocial_Wrapper.Instance.LogoutFB();
			if (server != null)
			{
				server.Dispose();
			}
			GameHost.CleanUp(root);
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

		/// <summary>
		/// The created player past the tutorial: its first quest (to PlayerSelect and home) ends
		/// at home and the tutorial's next ones do not start.
		/// </summary>
		static void PastTheTutorial(StandInPlayer player)
		{
			player.Type("setv player_selected 1");
			player.Type("setv kk_tutorial_done 1");
			GameHost.GoHome(player);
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
				PastTheTutorial(alice);
				alice.Type("famei 2");
				Assert.Equal("MakePost sent!", alice.Type("socpost"));
				alice.RunFrames(30);
				Assert.Equal("GetFeed sent!", alice.Type("socfeed"));
				alice.RunFrames(30);
				postId = GameManager.Instance.GetGtComponent<SocialNetwork>().PlayerPosts[0].Id;

				// A selfie from the selfie screen, captioned and posted: its picture is uploaded.
				foreach (string line in new[] { "setv selfie_menu 1", "tap selfieButton", "tap BottomHUD.HandleOkButtonPressed", "tap textField",
					"type my selfie", "tap BottomHUD.HandleOkButtonPressed", "tap SelfieSharePopup.HandlePostToFeedButtonPressed" })
				{
					alice.RunFrames(30);
					alice.Type(line);
				}
				alice.RunFrames(60);
				Assert.Equal("my selfie", GameManager.Instance.GetGtComponent<SocialNetwork>().PlayerPosts[0].PostText);
				alice.Quit();
			}

			using (StandInPlayer bob = BootAs("bob"))
			{
				PastTheTutorial(bob);
				// Bob's public record (character creation sends it) and his friendship with Alice.
				bob.Type("sfr");
				bob.Type("friends alice");
				bob.RunFrames(30);
				GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Feed");
				bob.RunFrames(120);
				string screen = bob.Type("look");
				Assert.True(screen.Contains("here is my post, it is awesome") && screen.Contains("my selfie"), screen);
				SocialPostData selfie = GameManager.Instance.GetGtComponent<SocialNetwork>().GetCurrentFeedPosts(SocialNetwork.FeedFilter.Global).Find(post => post.PostText == "my selfie");
				Assert.Contains("/upload/posts/", selfie.PostImageURL);
				Assert.NotNull(Array.Find(UnityEngine.Object.FindObjectsOfType<SocialPost>(), row => row.PostData == selfie).PostImage);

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

				// The tray shows the liked post (after the location's banner).
				string tray = alice.Type("look");
				for (int i = 0; i < 4 && !tray.Contains("postContent: here is my post"); i++)
				{
					alice.Type("timeskips 4");
					alice.RunFrames(30);
					tray += alice.Type("look");
				}
				Assert.True(tray.Contains("SocialPostNotification(Clone)/postContent: here is my post, it is awesome"), tray);

				// The running event's promotions open at start; closed.
				GameHost.GoHome(alice);

				// The most-followed screen ranks the players by followers: Alice above her friend Bob.
				GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("MostFollowed");
				alice.RunFrames(30);
				List<FameLeaderboard.LeaderboardItemData> board = Fame.FameLeaderboard.Leaderboard;
				Assert.Equal(new[] { "alice", "bob" }, board.ConvertAll(item => item.npcId));
				string rows = alice.Type("look");
				Assert.True(rows.IndexOf("followersText: 30") >= 0 && rows.IndexOf("followersText: 30") < rows.IndexOf("followersText: 0"), rows);
				// Bob's row shows him.
				alice.Type("tap MFContactUI#2.OnPressed");
				MFContactUI bobRow = Array.Find(UnityEngine.Object.FindObjectsOfType<MFContactUI>(), row => row.FriendId == "bob");
				Assert.NotNull(bobRow.Base.MostFollowedScreen.GetComponentInChildren<PlacedCharacter>().FlashScene);
			}
		}

		[Fact]
		public void ARowsLikeButtonLikesThePostAndTheAuthorsRowCountsIt()
		{
			server = LocalServer.Start();
			using (StandInPlayer alice = BootAs("alice"))
			{
				PastTheTutorial(alice);
				alice.Type("socpost");
				alice.RunFrames(30);
				alice.Quit();
			}

			using (StandInPlayer bob = BootAs("bob"))
			{
				PastTheTutorial(bob);
				bob.Type("friends alice");
				bob.RunFrames(30);
				GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Feed");
				GameHost.Until(bob, () => bob.Type("look").Contains("likesText: 0 Likes"));
				bob.Type("tap gtButton@likeButton");
				// The answer draws the liker's row again: its likes, its like button off.
				GameHost.Until(bob, () => bob.Type("look").Contains("likesText: 1 Likes"));
				Assert.Contains("likesText: 1 Likes", bob.Type("look"));
				Assert.False(UnityEngine.Object.FindObjectOfType<SocialPost>().GetComponentInChildren<gtButton>().interactable);
				bob.Quit();
			}

			using (StandInPlayer alice = BootAs("alice"))
			{
				// The feed fetched at start counts the like: 1 fame, 10 followers, shown on the post's row.
				Assert.Equal(1d, Fame.PlayerFame);
				GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Feed");
				GameHost.Until(alice, () => alice.Type("look").Contains("likesText: 1 Likes"));
				Assert.Contains("followersText: +10 Followers", alice.Type("look"));
			}
		}

		[Fact]
		public void AClubReachedOnTheFeedIsOfferedBackAtALocation()
		{
			server = LocalServer.Start();
			using (StandInPlayer player = BootAs("erin"))
			{
				GameHost.GoHome(player);
				GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Feed");
				player.RunFrames(60);
				player.Type("famei 10");
				Assert.DoesNotContain("Rising Star Club", player.Type("look"));
				player.Type("back");
				GameHost.Until(player, () => player.Type("look").Contains("The Rising Star Club"));
				Assert.Contains("The Rising Star Club", player.Type("look"));
			}
		}

		[Fact]
		public void AQuestsPostsInNpcsNamesStayInTheFeedAndEarnFame()
		{
			server = LocalServer.Start();
			using (StandInPlayer player = BootAs("gail"))
			{
				// "The Buzz" starts at home: the rival follows (2 fame), the agent posts (0.5 of the
				// player's fame, then 1) and the rival's video; its goal, downtown, offers Facebook.
				player.Type("skiptut");
				player.Type("setv social_buzz 1");
				GameHost.GoHome(player);
				Assert.Equal(4d, Fame.PlayerFame);
				player.Type("socpost");
				player.RunFrames(20);
				player.Type("socfeed");
				player.RunFrames(20);
				SocialNetwork social = GameManager.Instance.GetGtComponent<SocialNetwork>();
				List<SocialPostData> feed = social.GetCurrentFeedPosts(SocialNetwork.FeedFilter.Global);
				Assert.Equal(5, feed.Count);
				Assert.Equal("Check out my new music video!", feed.Find(post => post.VideoData != null).PostText);
				Assert.Equal(40d, feed.Find(post => post.PostText == "Vanessa follows you now!").LikesAwarded);
				Assert.Equal("https://example.invalid/news", feed.Find(post => post.AuthorId == "perry_young" && post.ExternalLink != string.Empty).ExternalLink);
				Assert.Single(social.GetCurrentFeedPosts(SocialNetwork.FeedFilter.Me));
				Assert.Null(social.GetVideoPost("no_such_video"));

				player.Type("loc downtown");
				for (int i = 0; i < 5 && !player.Type("look").Contains("FacebookLoginPopup"); i++)
				{
					player.Type("tap GoalCompletePopup#1.HandleButtonPressed");
				}
				Assert.Contains("FacebookLoginPopup", player.Type("look"));
				player.Quit();
			}

			// The NPCs' and the video's posts are kept on the device.
			using (StandInPlayer player = BootAs("gail"))
			{
				Assert.Equal(4, GameManager.Instance.GetGtComponent<SocialNetwork>().GetCurrentFeedPosts(SocialNetwork.FeedFilter.Global).FindAll(post => post.PostType == SocialPostData.PostTypes.GamePost).Count);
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
