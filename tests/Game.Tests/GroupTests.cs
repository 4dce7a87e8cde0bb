using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using Xunit;
using GameServer;
using UnityPlayer;

namespace Game.Tests
{
	/// <summary>
	/// Krews and group gigs with players (data folders) taking turns on one server stand-in: a krew
	/// made on the Contacts screen's group tab, an invite accepted, a full krew, a kick; the server's
	/// gig rules; the gig console commands.
	/// </summary>
	public class GroupTests : IDisposable
	{
		/// <summary>Each request on its own connection, closed after the answer.</summary>
		static readonly HttpClient client = new HttpClient { DefaultRequestHeaders = { ConnectionClose = true } };

		readonly string root = Path.Combine(Path.GetTempPath(), "group-tests-" + Guid.NewGuid().ToString("N"));
		readonly LocalServer server = LocalServer.Start();

		public void Dispose()
		{
			server.Dispose();
			GameHost.CleanUp(root);
		}

		/// <summary>A player already created (its id in PlayerPrefs), booted, who knows the other players as friends.</summary>
		StandInPlayer Boot(string playerId, params Friend[] friends)
		{
			string folder = Path.Combine(root, playerId);
			GameHost.GivePlayerId(folder, playerId);
			// The messages waiting wait until the friends are known (the friends list is not the server's here).
			JsonElement waiting = JsonSerializer.Deserialize<JsonElement>(client.GetStringAsync(server.BaseUrl + "/msg/" + playerId).Result);
			List<string> ids = new List<string>();
			foreach (JsonElement message in waiting.GetProperty("messages").EnumerateArray())
				ids.Add(message.GetProperty("id").GetString());
			Post("/msg_delete/" + playerId, JsonSerializer.Serialize(new { ids }));
			StandInPlayer player;
			try
			{
				player = StandInPlayer.Boot(folder, server.BaseUrl);
			}
			catch (TimeoutException)
			{
				// Now and then a boot's version check is never answered (seen on restarts of a saved
				// game, about one boot in a hundred; not the group code): a second start goes on.
				FrameDriver.Reset();
				player = StandInPlayer.Boot(folder, server.BaseUrl);
			}
			GameManager.Instance.GetGtComponent<SocialManager>().Friends.AddRange(friends);
			foreach (JsonElement message in waiting.GetProperty("messages").EnumerateArray())
				Post("/msg/" + playerId + "?id=" + message.GetProperty("from").GetString() + "&type=" + message.GetProperty("type").GetUInt32(), message.GetProperty("data").GetRawText());
			return player;
		}

		static Friend Friend(string id, string name, string groupName = "")
		{
			return new Friend { Id = id, Name = name, GroupName = groupName };
		}

		static SocialGroup Krew
		{
			get { return GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup; }
		}

		/// <summary>Checks the message box until a popup showing the text is open (a goal's popup in front is
		/// collected); answers look.</summary>
		static string WaitForPopup(StandInPlayer player, string text)
		{
			GameHost.Until(player, () => { player.Type("msgchk"); player.Type("tap GoalCompletePopup.HandleButtonPressed"); return player.Type("look").Contains(text); });
			return player.Type("look");
		}

		/// <summary>The player, with a public record, starts a krew on the Group tab; its id.</summary>
		static string StartKrew(StandInPlayer leader)
		{
			leader.Type("sfr");
			OpenGroupTab(leader);
			leader.Type("tap GroupTab.OnStartButton");
			GameHost.Until(leader, () => Krew != null);
			return Krew.Id;
		}

		static void OpenGroupTab(StandInPlayer player)
		{
			// A goal the start completed shows its popup in front of the ones the krew opens.
			GameHost.Until(player, () => !player.Type("look").Contains("GoalCompletePopup") || player.Type("tap GoalCompletePopup.HandleButtonPressed") == null);
			player.Type("setv contacts_menu 1");
			player.Type("setv show_bot_hud 1");
			player.Type("reload");
			GameHost.Until(player, () => !GameManager.Instance.GetGtComponent<SceneManager>().IsChangingScenes);
			player.RunFrames(30);
			player.Type("tap contactsButton");
			GameHost.Until(player, () => player.Type("look").Contains("screen: Contacts"));
			player.Type("tap ContactsScreen.ShowGroup");
		}

		string Post(string path, string body = "post")
		{
			return client.PostAsync(server.BaseUrl + path, new StringContent(body)).Result.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void KrewMadeOnTheGroupTabTakesAnInvitedFriendRefusesWhenFullAndClearsAKickedMember()
		{
			string groupId;
			using (StandInPlayer ann = Boot("ann", Friend("ben", "Ben")))
			{
				OpenGroupTab(ann);
				ann.Type("tap GroupTab.OnStartButton");
				GameHost.Until(ann, () => Krew != null);
				Assert.Equal("ann", Krew.LeaderId);
				groupId = Krew.Id;

				ann.Type("tap GroupTab.OnInviteButton");
				Assert.Contains("Ben", ann.Type("look"));
				ann.Type("tap GroupInviteUI.OnInviteButton");
				Assert.Contains("Would you like to invite Ben to your group?", ann.Type("look"));
				ann.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ann, () => Krew.Invitations.Count == 1);
				Assert.Equal("ben", Krew.Invitations[0].FriendId);
			}

			using (StandInPlayer ben = Boot("ben", Friend("ann", "Ann"), Friend("zed", "Zed")))
			{
				Assert.Contains("Ann wants to you to be in their group", WaitForPopup(ben, "Group Invitation"));
				ben.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ben, () => Krew != null);
				Assert.Equal(new[] { "ann", "ben" }, Krew.Members.ConvertAll(member => member.FriendId));
				Assert.Empty(Krew.Invitations);

				// Invited to another krew, the member declines: his krew stays.
				string zedKrew = System.Text.RegularExpressions.Regex.Match(Post("/group_create?id=zed&name=Zeds"), "\"id\":\"([^\"]+)\"").Groups[1].Value;
				Post("/group_invite/" + zedKrew + "?id=zed&invitee=ben");
				WaitForPopup(ben, "Zed wants to you to be in their group");
				ben.Type("tap Alert.HandleNegativeButtonPressed");
				GameHost.Until(ben, () => Get("/msg/zed").Contains("\"type\":109"));
				ben.RunFrames(60);
				Assert.Equal(groupId, Krew.Id);
				Assert.DoesNotContain("kicked", ben.Type("look"));
			}

			// A third member fills the krew; a fourth player's accepted invite is refused.
			Post("/group_join/" + groupId + "?id=cat");
			Post("/group_invite/" + groupId + "?id=ann&invitee=dan");
			using (StandInPlayer dan = Boot("dan", Friend("ann", "Ann", "Rooftop Crew")))
			{
				WaitForPopup(dan, "Group Invitation");
				dan.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Contains("You cannot join Ann's krew because Rooftop Crew is full.", WaitForPopup(dan, "is full"));
				Assert.Null(Krew);
			}

			using (StandInPlayer ann = Boot("ann", Friend("ben", "Ben")))
			{
				Assert.Contains("Ben has joined your group.", WaitForPopup(ann, "has joined"));
				GameHost.Until(ann, () => Krew != null && Krew.Members.Count == 3);
				ann.Type("tap Alert.HandlePositiveButtonPressed");
				OpenGroupTab(ann);
				ann.Type("tap GroupTab.RemoveGroupMember cat Cat");
				Assert.Contains("Are you sure you want to remove Cat from your group?", ann.Type("look"));
				ann.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ann, () => Krew.Members.Count == 2);
				Assert.Equal(new[] { "ann", "ben" }, Krew.Members.ConvertAll(member => member.FriendId));
			}

			// The leader kicks the member while the member plays.
			using (StandInPlayer ben = Boot("ben", Friend("ann", "Ann")))
			{
				GameHost.Until(ben, () => Krew != null);
				Post("/group_kick/" + groupId + "/ben?id=ann");
				Assert.Contains("Ann has kicked you from", WaitForPopup(ben, "kicked"));
				Assert.Null(Krew);
			}
		}

		string Get(string path)
		{
			return client.GetStringAsync(server.BaseUrl + path).Result;
		}

		static GroupGig Gig
		{
			get { return GameManager.Instance.GetGtComponent<GigManager>().ActiveGroupGig; }
		}

		static int Value(string name)
		{
			return GameManager.Instance.GetGtComponent<Player>().Data.GetValue(name);
		}

		/// <summary>Opens the task's options and taps the option card showing the text.</summary>
		static void TapOption(StandInPlayer player, string taskId, string text)
		{
			player.Type("tap TaskUIObject@" + taskId + ".OpenTaskOptions");
			List<string> options = new List<string>();
			foreach (string line in player.Type("look").Split('\n'))
			{
				if (line.Contains("TaskOption(Clone)/optionText: "))
					options.Add(line.Substring(line.IndexOf(": ") + 2).Trim());
			}
			player.Type("tap TaskOptionUIObject#" + (options.IndexOf(text) + 1) + ".ClickOption");
		}

		/// <summary>A first tap on an option claims it through the server.</summary>
		static void ClaimOption(StandInPlayer player, string playerId, string taskId, string text)
		{
			TapOption(player, taskId, text);
			GameHost.Until(player, () => Gig.AssignedTasks.Exists(task => task.TaskId == taskId && task.Member == playerId));
		}

		/// <summary>A tap on the player's claimed option works it; its pickups are collected.</summary>
		static void WorkOption(StandInPlayer player, string playerId, string taskId, string text)
		{
			TapOption(player, taskId, text);
			GameHost.Until(player, () => Gig == null || Gig.AssignedTasks.Exists(task => task.TaskId == taskId && task.Member == playerId && task.Complete));
			while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
				player.Type("tap RewardObject#1");
		}

		/// <summary>The project's end: its popup's cash is paid once when it is closed and its pickups collected.</summary>
		static void CollectGigEnd(StandInPlayer player)
		{
			string look = WaitFor(player, "ProjectNoPostPopup");
			int reward = int.Parse(System.Text.RegularExpressions.Regex.Match(look, "rewardContainer/cash/amount: \\+(\\d+)").Groups[1].Value);
			int cash = Value("cash");
			player.Type("tap ProjectNoPostPopup.HandleButtonPressed");
			player.RunFrames(60);
			while (UnityEngine.Object.FindObjectsOfType<RewardObject>().Length > 0)
				player.Type("tap RewardObject#1");
			Assert.Equal(cash + reward, Value("cash"));
			player.RunFrames(200);
			Assert.DoesNotContain("ProjectNoPostPopup", player.Type("look"));
			Assert.Equal(cash + reward, Value("cash"));
		}

		static string WaitFor(StandInPlayer player, string text)
		{
			GameHost.Until(player, () => player.Type("look").Contains(text));
			return player.Type("look");
		}

		/// <summary>
		/// The leader starts a gig of the krew; in the gig's scene each member claims and works an
		/// option of each task (another's option asks for a poke); the gig complete, each member is
		/// paid the project's rewards once, and the leader's next gig waits a day.
		/// </summary>
		[Fact]
		public void GigStartedByTheLeaderIsWorkedByBothMembersWhoAreEachPaidOnce()
		{
			string groupId, gigId;
			using (StandInPlayer ann = Boot("ann", Friend("ben", "Ben")))
			{
				OpenGroupTab(ann);
				ann.Type("tap GroupTab.OnStartButton");
				GameHost.Until(ann, () => Krew != null);
				groupId = Krew.Id;
				Post("/group_join/" + groupId + "?id=ben");
				// The Contacts screen's gig button: its explanation once, then the start popup, whose gig post opens the feed.
				ann.Type("tap ContactsScreen.GigButtonClicked");
				Assert.Contains("You can do a gig with", ann.Type("look"));
				ann.Type("tap SimplePopup.HandleButtonPressed");
				ann.Type("tap GigStartPopup.OnOkButtonClicked");
				GameHost.Until(ann, () => Gig != null && Gig.GigId != "" && ann.Type("look").Contains("scene: Feed"));
				gigId = Gig.GigId;
				GameHost.Until(ann, () => Get("/feed_global/ann?count=10").Contains("\"gig_id\":\"" + gigId + "\""));
				Assert.Contains("\"gig_id\":\"" + gigId + "\"", Get("/feed_global/ann?count=10"));
				Assert.Equal("Going to gig space", ann.Type("gotogig"));
				WaitFor(ann, "TaskUIObject@gig_host");
				ClaimOption(ann, "ann", "gig_set_up", "Hang the lights");
				WorkOption(ann, "ann", "gig_set_up", "Hang the lights");
				ClaimOption(ann, "ann", "gig_host", "Spin the music");
				Assert.Contains("Progress: 3", ann.Type("pgig"));
			}

			using (StandInPlayer ben = Boot("ben", Friend("ann", "Ann")))
			{
				Assert.Equal("Request to join gig has been sent", ben.Type("jgig " + gigId));
				WaitFor(ben, "TaskUIObject@gig_host");
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<PlacedCharacter>(), placed => placed.name == "member_1_marker" && placed.FlashScene != null);
				TapOption(ben, "gig_host", "Spin the music");
				Assert.Contains("A different member of your krew must complete this task.", ben.Type("look"));
				ben.Type("tap Alert.HandleNegativeButtonPressed");
				ClaimOption(ben, "ben", "gig_set_up", "Set up the speakers");
				WorkOption(ben, "ben", "gig_set_up", "Set up the speakers");
				ClaimOption(ben, "ben", "gig_host", "Greet the guests");
				WorkOption(ben, "ben", "gig_host", "Greet the guests");
				Assert.Contains("Progress: 8", ben.Type("pgig"));
			}

			// The leader works the option left; the gig complete, the leader is paid and the next gig waits a day.
			using (StandInPlayer ann = Boot("ann", Friend("ben", "Ben")))
			{
				GameHost.Until(ann, () => Gig != null && Gig.AssignedTasks.Count == 4);
				// Ben's join, while the leader was away, shows at its start.
				Assert.Contains("Ben has joined your group.", WaitFor(ann, "has joined"));
				ann.Type("tap SimplePopup.HandleButtonPressed");
				ann.Type("gotogig");
				WaitFor(ann, "TaskUIObject@gig_host");
				WorkOption(ann, "ann", "gig_host", "Spin the music");
				Assert.Null(Gig);
				CollectGigEnd(ann);
				ann.Type("sgig " + groupId + " gig_beach_party");
				Assert.Contains("You can ask for another gig in", WaitFor(ann, "another gig"));
				Assert.Equal("No active gig.", ann.Type("pgig"));
			}
			Assert.Contains("\"gigs\":1", Get("/group/" + groupId + "?id=ann"));

			// The member learns of the end at the next start.
			using (StandInPlayer ben = Boot("ben", Friend("ann", "Ann")))
			{
				GameHost.Until(ben, () => Gig == null);
				CollectGigEnd(ben);
			}
		}

		/// <summary>
		/// The gig console's usage answers; with server calls failing (fgig) a join is dropped with a
		/// popup; the server refuses a taken option and another's completion.
		/// </summary>
		[Fact]
		public void GigConsoleAndFailedCallsAndTheServersOptionRules()
		{
			string groupId = System.Text.RegularExpressions.Regex.Match(Post("/group_create?id=eve&name=Crew"), "\"id\":\"(g\\d+)\"").Groups[1].Value;
			Post("/group_join/" + groupId + "?id=fay");
			Post("/gig_create?id=eve", "{\"gig_def\":{\"group_id\":\"" + groupId + "\",\"project_name\":\"gig_beach_party\",\"target\":10,\"duration\":3600,\"max_active_tasks\":1,\"capacity\":3,\"tasks\":{\"t1\":{\"option_rewards\":[1,2,3],\"cooldown\":0}}}}");
			using (StandInPlayer fay = Boot("fay"))
			{
				Assert.Equal("No active gig.", fay.Type("pgig"));
				Assert.Equal("Usage: jgig <gig_id>", fay.Type("jgig"));
				Assert.Equal("Usage: sgig <group_id> <project_name>", fay.Type("sgig " + groupId));
				Assert.Equal("No active gig", fay.Type("gotogig"));
				Assert.Equal("failServerCalls: True", fay.Type("fgig"));
				fay.Type("jgig gig1");
				Assert.Contains("Something happened and your project wan unable to be started.", WaitFor(fay, "Whoops!"));
				Assert.Equal("No active gig.", fay.Type("pgig"));
				Assert.Equal("failServerCalls: False", fay.Type("laggig"));
			}

			Assert.Contains("\"owner\":\"eve\"", Post("/gig_claim_task/gig1/t1/0?id=eve", "{}"));
			Assert.Contains("The option is taken", Post("/gig_claim_task/gig1/t1/0?id=fay", "{}"));
			Assert.Contains("Not the owner", Post("/gig_complete_task/gig1/t1/0?id=fay", "{}"));
		}

		/// <summary>
		/// A claimed single-click option with a first-time cost besides its per-click cost is worked
		/// while server calls fail (fgig): both costs are given back.
		/// </summary>
		[Fact]
		public void GigOptionWithFirstTimeAndPerClickCostsGivesBothBackWhenItsCompletionFails()
		{
			using (StandInPlayer ann = Boot("ann"))
			{
				ann.Type("sgig " + StartKrew(ann) + " gig_beach_party");
				GameHost.Until(ann, () => Gig != null && Gig.GigId != "");
				ann.Type("gotogig");
				WaitFor(ann, "TaskUIObject@gig_set_up");
				GameManager.Instance.GetGtComponent<TaskManager>().GetGigTask("gig_set_up").Definition.TaskOptions[2].FirstTimeCosts = new List<pellaNo.GameSystems.TaskCurrency> { new pellaNo.GameSystems.TaskCurrency("cash", 5) };
				ClaimOption(ann, "ann", "gig_set_up", "Lay out the snacks");
				int cash = Value("cash"), energy = Value("energy");
				Assert.Equal("failServerCalls: True", ann.Type("fgig"));
				TapOption(ann, "gig_set_up", "Lay out the snacks");
				Assert.Equal(cash - 5, Value("cash"));
				Assert.Equal(energy - 1, Value("energy"));
				WaitFor(ann, "We couldn't sync your group's project.");
				Assert.Equal(cash, Value("cash"));
				Assert.Equal(energy, Value("energy"));
			}
		}

		/// <summary>
		/// The NPC krew offered (join_npc_group) to the leader of a krew is joined, which leaves the
		/// other, then left from the Group tab.
		/// </summary>
		[Fact]
		public void NpcKrewJoinedFromItsOfferIsLeftOnTheGroupTab()
		{
			using (StandInPlayer gus = Boot("gus"))
			{
				string groupId = StartKrew(gus);
				gus.Type("setv join_npc_group 1");
				Assert.Contains("wants you to be in their group", WaitFor(gus, "Group Invitation"));
				gus.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.True(Krew.IsNpc);
				// The server's answer to leaving the other krew leaves the NPC krew joined.
				GameHost.Until(gus, () => client.GetAsync(server.BaseUrl + "/group/" + groupId).Result.StatusCode == System.Net.HttpStatusCode.NotFound);
				gus.RunFrames(60);
				Assert.True(Krew.IsNpc);
				gus.Type("tap GroupTab.RemoveGroupMember gus Gus");
				Assert.Contains("Are you sure you want to leave the group", gus.Type("look"));
				gus.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(gus, () => Krew == null);
				Assert.Null(Krew);
			}
		}

		/// <summary>A friend's krew (from the server's summaries) is listed on the Group tab; asking to join reaches its leader, who accepts.</summary>
		[Fact]
		public void FriendsKrewListedOnTheGroupTabTakesAJoinRequest()
		{
			string groupId, krewName;
			using (StandInPlayer ann = Boot("ann"))
			{
				groupId = StartKrew(ann);
				krewName = Krew.Name;
			}

			using (StandInPlayer ben = Boot("ben"))
			{
				ben.Type("sfr");
				ben.Type("friends ann");
				GameHost.Until(ben, () => GameManager.Instance.GetGtComponent<SocialManager>().Friends.Exists(friend => friend.GroupID == groupId && friend.GroupName == krewName));
				OpenGroupTab(ben);
				Assert.Contains("krewText: " + krewName, ben.Type("look"));
				ben.Type("tap GroupJoinUI.OnJoinButton");
				ben.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ben, () => Get("/msg/ann").Contains("\"type\":103"));
			}

			// Ann knows Ben (also from the server, by his record, whose name is empty here).
			using (StandInPlayer ann = Boot("ann", Friend("ben", "Ben")))
			{
				Assert.Contains("wants to join your krew.", WaitForPopup(ann, "wants to join"));
				ann.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ann, () => Krew.Invitations.Count == 1);
				Assert.Equal("ben", Krew.Invitations[0].FriendId);
			}
		}

		/// <summary>A join request sent while the leader's app is closed shows at its next start, once in its scene.</summary>
		[Fact]
		public void JoinRequestSentToAClosedAppShowsAtItsNextStart()
		{
			string groupId;
			using (StandInPlayer ann = Boot("ann"))
			{
				groupId = StartKrew(ann);
			}
			using (StandInPlayer ben = Boot("ben"))
			{
				ben.Type("sfr");
				ben.Type("friends ann");
				ben.RunFrames(30);
			}

			Post("/group_request_invite/" + groupId + "?id=ben");
			GameHost.GivePlayerId(Path.Combine(root, "ann"), "ann");
			using (StandInPlayer ann = StandInPlayer.Boot(Path.Combine(root, "ann"), server.BaseUrl))
			{
				GameHost.Until(ann, () => { ann.Type("tap GoalCompletePopup.HandleButtonPressed"); return ann.Type("look").Contains("Group Request"); });
				ann.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ann, () => Krew.Invitations.Count == 1);
				Assert.Equal("ben", Krew.Invitations[0].FriendId);
			}
		}

		/// <summary>
		/// A friend asks from the Group tab's row to join the krew it names; the leader declines, and the
		/// friend's next start tells so.
		/// </summary>
		[Fact]
		public void JoinRequestFromTheGroupTabDeclinedByTheLeaderIsToldToTheFriend()
		{
			string krewName;
			using (StandInPlayer ann = Boot("ann"))
			{
				StartKrew(ann);
				krewName = Krew.Name;
			}
			using (StandInPlayer ben = Boot("ben"))
			{
				ben.Type("friends ann");
				OpenGroupTab(ben);
				ben.Type("tap GroupJoinUI.OnJoinButton");
				Assert.Contains(" to join " + krewName + "?", ben.Type("look"));
				ben.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Contains("Your request to " + krewName + " has been sent.", ben.Type("look"));
				GameHost.Until(ben, () => client.GetStringAsync(server.BaseUrl + "/msg/ann").Result.Contains("ben"));
			}
			using (StandInPlayer ann = Boot("ann", Friend("ben", "Ben")))
			{
				WaitForPopup(ann, "wants to join");
				ann.Type("tap Alert.HandleNegativeButtonPressed");
				GameHost.Until(ann, () => client.GetStringAsync(server.BaseUrl + "/msg/ben").Result.Contains(krewName));
			}
			// Ben knows Ann from the server, by her record, whose name is empty here.
			using (StandInPlayer ben = Boot("ben"))
			{
				Assert.Contains(" has declined your request to join " + krewName + ".", WaitForPopup(ben, "declined"));
			}
		}

		/// <summary>A friend's join request reaches the leader, who accepts it with an invite; the friend then declines it.</summary>
		[Fact]
		public void JoinRequestAcceptedByTheLeaderAndTheInviteDeclined()
		{
			using (StandInPlayer ann = Boot("ann", Friend("ben", "Ben")))
			{
				OpenGroupTab(ann);
				ann.Type("tap GroupTab.OnStartButton");
				GameHost.Until(ann, () => Krew != null);
				string groupId = Krew.Id;
				// The leader renames the krew on its title field, which shows the name.
				Assert.Contains("titleInputField: " + Krew.Name, ann.Type("look"));
				ann.Type("tap GroupTitleUI.OnEditTitle");
				ann.Type("type NightOwls");
				ann.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ann, () => Krew.Name == "NightOwls");
				Assert.Equal("NightOwls", Krew.Name);
				Assert.Contains("titleInputField: NightOwls", ann.Type("look"));

				Post("/group_request_invite/" + groupId + "?id=ben");
				Assert.Contains("Ben wants to join your krew. Would you like to add Ben to your krew?", WaitForPopup(ann, "wants to join"));
				ann.Type("tap Alert.HandlePositiveButtonPressed");
				GameHost.Until(ann, () => Krew.Invitations.Count == 1);
				Assert.Equal("ben", Krew.Invitations[0].FriendId);

				Post("/group_cancel_invite/" + groupId + "?id=ben&invitee=ben");
				Assert.Contains("Ben has declined your group invitation.", WaitForPopup(ann, "declined"));
				GameHost.Until(ann, () => Krew.Invitations.Count == 0);
				Assert.Empty(Krew.Invitations);
			}
		}
	}
}
