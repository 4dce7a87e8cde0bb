using System;
using System.IO;
using UnityEngine;
using Xunit;
using UnityPlayer;
using pellaNo;

namespace Game.Tests
{
	/// <summary>
	/// NPCs, contacts and relationships (npcs.csv), the Contacts screen and the phone calls of
	/// breakups, as the player drives them.
	/// </summary>
	public class NpcTests : IDisposable
	{
		/// <summary>
		/// A GUID in the name keeps each instance's saves apart, so one test never boots into
		/// another's data.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "npc-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameHost.CleanUp(dataFolder);
		}

		/// <summary>
		/// These look the component up on GameManager.Instance on every read, so after a second
		/// Boot they return that boot's components.
		/// </summary>
		static NPCManager Npcs { get { return GameManager.Instance.GetGtComponent<NPCManager>(); } }
		static UIManager UI { get { return GameManager.Instance.GetGtComponent<UIManager>(); } }

		/// <summary>
		/// Only screens are closed here; popups queued by goals may still be open, which is why a
		/// test calls CloseGoalPopups later.
		/// </summary>
		StandInPlayer BootPastTutorial()
		{
			StandInPlayer player = StandInPlayer.Boot(dataFolder);
			player.Type("skiptut");
			CloseScreens(player);
			return player;
		}

		static void CloseScreens(StandInPlayer player)
		{
			// At most 8 presses, so a screen that never closes ends the loop instead of hanging
			// the test.
			for (int i = 0; i < 8 && UI.CurrentUIScreen != null; i++)
			{
				player.Type("back");
			}
		}

		/// <summary>The goals completed on the way (popups queued before the one a test opens).</summary>
		static void CloseGoalPopups(StandInPlayer player)
		{
			// Each round reads the screen with "look" and stops after 5 taps or once no
			// GoalCompletePopup is listed.
			for (int i = 0; i < 5 && player.Type("look").Contains("GoalCompletePopup"); i++)
			{
				player.Type("tap GoalCompletePopup.HandleButtonPressed");
			}
		}

		[Fact]
		public void ConsoleCommandsMakeContactsAndLevelRelationshipsAndTheyAreKept()
		{
			// Declared outside the first using so the second boot can compare the saved contact
			// count.
			int contacts;
			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				Assert.Equal("NPC Not found", player.Type("addcontact nobody"));
				Assert.Equal("Added", player.Type("addcontact Sarah"));
				NPC sarah = Npcs.GetNPCByUniqueId("Sarah");
				Assert.Contains(sarah, Npcs.Contacts);
				Assert.True(sarah.isFriendContact());

				// 25 points: level 0 needs 10, level 1 needs 20, 15 left over.
				Assert.Equal("Incremented Relationship Points", player.Type("relpoints Sarah 25"));
				Assert.Equal(1, sarah.RelationshipLevel);
				Assert.Equal(15f, sarah.RelationshipPoints);
				// This holds the threshold of the current level (20), not the 5 points still
				// missing.
				Assert.Equal(20f, sarah.RelationshipPointsTillLevel);
				Assert.Equal("Leveled up the relationship", player.Type("rellevel jake_rivera 3"));
				Assert.Equal(3, Npcs.GetNPCByUniqueId("jake_rivera").RelationshipLevel);

				// The same contact becomes romantic, and the friend check turns false, so one NPC
				// holds one contact type at a time.
				Assert.Equal("Added romantic npc", player.Type("addrom Sarah"));
				Assert.True(sarah.isRomanticContact());
				Assert.False(sarah.isFriendContact());
				Assert.Equal("Added professional npc", player.Type("addprof marco_bell"));
				Assert.True(Npcs.GetNPCByUniqueId("marco_bell").isProfessionalContact());
				// The next assertion allows exactly one contact that is not professional, so the
				// two new contacts must both be professional.
				Assert.Equal("Adding 2 contacts", player.Type("addcontacts 2 pro"));
				// Random NPCs under the fame cap, made professional contacts.
				Assert.Equal(Npcs.Contacts.Count - 1, Npcs.Contacts.FindAll(n => n.isProfessionalContact()).Count);
				contacts = Npcs.Contacts.Count;
				// Quit before leaving the block, so the second Boot on the same folder reads back
				// what was kept.
				player.Quit();
			}

			using (StandInPlayer player = StandInPlayer.Boot(dataFolder))
			{
				NPC sarah = Npcs.GetNPCByUniqueId("Sarah");
				Assert.Equal(contacts, Npcs.Contacts.Count);
				Assert.True(sarah.isRomanticContact());
				Assert.Equal(1, sarah.RelationshipLevel);
				Assert.Equal(15f, sarah.RelationshipPoints);
			}
		}

		[Fact]
		public void TheContactsScreenListsTheContactsWithTheirLevelsAndTypes()
		{
			using (StandInPlayer player = BootPastTutorial())
			{
				player.Type("addrom Sarah");
				player.Type("relpoints Sarah 5");
				player.Type("addprof marco_bell");
				player.Type("addcontact jake_rivera");
				// The variable is set before the tap, and the next line expects the Contacts
				// screen to be open.
				player.Type("setv contacts_menu 1");
				player.Type("tap contactsButton");
				Assert.Equal("Contacts", UI.CurrentUIScreenName);
				string screen = player.Type("look");
				Assert.Contains("Sarah Miles", screen);
				Assert.Contains("Model", screen);
				// Five points of level 0's threshold of 10.
				Assert.Contains("5/10", screen);
				Assert.Contains("Marco Bell", screen);
				Assert.Contains("Director", screen);
				Assert.Contains("Jake Rivera", screen);

				// Broken up with Sarah: the selected contact's button offers to make up, for her fame
				// / 10 in K-Gems (2), and she is dating the player again.
				player.Type("queste breakup Sarah");
				// Five gems cover the 2 K-Gem make-up price even when the player starts with none.
				player.Type("addgems 5");
				int gems = GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems");
				player.Type("tap BaseContactUIItem#2");
				player.Type("tap BaseContactUIItem#1");
				player.Type("tap ContactsScreen.GiftButtonClicked");
				// Goal popups queued earlier must go first, or "look" would show them instead of
				// the make-up alert.
				CloseGoalPopups(player);
				Assert.Contains("Make up with Sarah Miles for 2 K-Gems?", player.Type("look"));
				player.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(NPCRelationType.Date, Npcs.GetNPCByUniqueId("Sarah").RelationshipStatus);
				Assert.Equal(gems - 2, GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems"));
				// The make-up already happened, so the console finds no broken-up NPC to make up
				// with.
				Assert.Equal("Npc not found or not broken up with.", player.Type("makeup Sarah"));
			}
		}

		/// <summary>In a social location, with no popup or screen left open.</summary>
		StandInPlayer BootInResortTown()
		{
			StandInPlayer player = StandInPlayer.Boot(dataFolder);
			player.Type("loc resort_town");
			// Up to 12 rounds of 30 frames; each round taps a goal popup if any popup is active,
			// else presses back, and the loop ends once nothing is open.
			for (int i = 0; i < 12; i++)
			{
				player.RunFrames(30);
				if (!Popup.PopupIsActive && UI.CurrentUIScreen == null)
				{
					break;
				}
				player.Type(Popup.PopupIsActive ? "tap GoalCompletePopup.HandleButtonPressed" : "back");
			}
			return player;
		}

		[Fact]
		public void ADueBreakupCallRingsAndCharmPaidInGemsDelaysIt()
		{
			using (StandInPlayer player = BootInResortTown())
			{
				player.Type("addgems 20");
				player.Type("addcontact Sarah");
				// The call does not ring at once; 150 frames give it time to appear before "look".
				Assert.Equal("Succesfully dumped", player.Type("dumpme Sarah"));
				player.RunFrames(150);
				string call = player.Type("look");
				Assert.Contains("nameText: Sarah Miles", call);
				Assert.Contains("optionText: Don't go! Let me make it up to you.", call);
				// Fame 20 divided by 10 gives the 2 shown.
				Assert.Contains("GemsCostTextOn: 2", call);

				// Sarah's fame is 20: the charm costs 2 K-Gems and pushes her next breakup 36 hours out.
				int gems = GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems");
				// Option #1 is the charm option; #2, used below for Jake, is breaking up.
				player.Type("tap gtButton@CallChatOption(Clone)#1");
				Assert.Contains("That costs 2 k-gems.", player.Type("look"));
				player.Type("tap Alert.HandlePositiveButtonPressed");
				NPC sarah = Npcs.GetNPCByUniqueId("Sarah");
				Assert.Equal(gems - 2, GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems"));
				// 36 hours is 129600 seconds; the lower bound leaves up to 100 seconds for time
				// passing between the charm and this check.
				Assert.InRange(sarah.NextBreakup - (int)gtTime.SecondsSince1970(), 129500, 129600);
				Assert.Equal(1, sarah.RelationshipStatus);

				// The breakup call of another NPC, and breaking up.
				player.Type("addcontact jake_rivera");
				player.Type("dumpme jake_rivera");
				player.RunFrames(150);
				player.Type("tap gtButton@CallChatOption(Clone)#2");
				Assert.Contains("Are you sure you want to break up with Jake Rivera?", player.Type("look"));
				player.Type("tap Alert.HandlePositiveButtonPressed");
				// Confirming the breakup leaves him single, which is not the broken-up state the
				// makeup command needs.
				Assert.Equal(NPC.Relationship.SINGLE, Npcs.GetNPCByUniqueId("jake_rivera").RelationshipStatus);

				// Broken up (a quest event) and made up from the console: his fame 30 costs 3 K-Gems.
				Assert.Equal("Npc not found or not broken up with.", player.Type("makeup jake_rivera"));
				// This quest event puts him into the broken-up state, so the same command now
				// opens the make-up alert.
				player.Type("queste breakup jake_rivera");
				gems = GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems");
				Assert.Equal("Triggered the makeup popup for the npc.", player.Type("makeup jake_rivera"));
				player.Type("tap Alert.HandlePositiveButtonPressed");
				Assert.Equal(NPCRelationType.Date, Npcs.GetNPCByUniqueId("jake_rivera").RelationshipStatus);
				// Fame 30 divided by 10 gives the 3 K-Gems charged.
				Assert.Equal(gems - 3, GameManager.Instance.GetGtComponent<Player>().Data.GetValue("gems"));
			}
		}

		[Fact]
		public void TappingAnNpcOpensItsChatAndTheChosenOptionRunsItsOutcome()
		{
			using (StandInPlayer player = BootInResortTown())
			{
				// A random NPC stands on the resort's NPC marker, met for the first time.
				ChatWindow bubble = UnityEngine.Object.FindObjectOfType<ChatWindow>();
				// The bubble's ChatEntity is the unique id of the NPC standing on the marker.
				NPC npc = Npcs.GetNPCByUniqueId(bubble.ChatEntity);
				Assert.True(npc.IsInAScene);
				Assert.DoesNotContain(npc, Npcs.Contacts);
				Assert.StartsWith("tapped", player.Type("tap ChatWindow"));
				string chat = player.Type("look");
				Assert.Contains("chatText: Hey there! I don't think we've met.", chat);
				Assert.Contains("OptionText: Want to grab a coffee sometime?", chat);
				player.Type("tap gtButton@OptionButton#1");
				Assert.Contains(npc, Npcs.Contacts);
				Assert.True(npc.isRomanticContact());
				Assert.Equal(NPCRelationType.Date, npc.RelationshipStatus);
				// Choosing an option ends the chat, so no chat stays active.
				Assert.Null(GameManager.Instance.GetGtComponent<QuestManager>().ActiveChat);

				// Every NPC a friend now: whoever stands there next greets the player as one, and
				// hanging out (5 cash) levels the relationship up.
				foreach (string id in new string[] { "Sarah", "jake_rivera", "lena_park", "marco_bell", "zoe_hart", "tyler_cross", "nina_star" })
				{
					player.Type("addcontact " + id);
				}
				// Reloading the location places a new NPC, who is now already a contact.
				player.Type("loc resort_town");
				player.RunFrames(30);
				bubble = UnityEngine.Object.FindObjectOfType<ChatWindow>();
				npc = Npcs.GetNPCByUniqueId(bubble.ChatEntity);
				int level = npc.RelationshipLevel;
				int cash = GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash");
				player.Type("tap ChatWindow");
				// The first NPC, now a romantic contact, may stand there again, so the expected
				// greeting and cost follow its type.
				Assert.Contains(npc.isRomanticContact() ? "There you are! I missed you." : "Good to see you again!", player.Type("look"));
				player.Type("tap gtButton@OptionButton#1");
				Assert.Equal(level + 1, npc.RelationshipLevel);
				// A romantic contact's option costs nothing here; a friend's hang-out costs 5
				// cash.
				Assert.Equal(npc.isRomanticContact() ? cash : cash - 5, GameManager.Instance.GetGtComponent<Player>().Data.GetValue("cash"));

				// Every NPC standing elsewhere: the marker stays empty and the scene still comes in.
				player.Type("loc downtown");
				foreach (string id in new string[] { "perry_young", "rival", "Sarah", "jake_rivera", "lena_park", "marco_bell", "zoe_hart", "tyler_cross", "nina_star" })
				{
					// With every listed NPC marked as in a scene, none is free to be placed on the
					// marker.
					Npcs.GetNPCByUniqueId(id).IsInAScene = true;
				}
				// The load runs on a task with a 60-second limit, so a search for a free NPC that
				// never ends fails the test instead of blocking it.
				Assert.True(System.Threading.Tasks.Task.Run(() => player.Type("loc resort_town")).Wait(TimeSpan.FromSeconds(60)));
				Assert.Equal("resort_town", Application.loadedLevelName);
				Assert.Null(UnityEngine.Object.FindObjectOfType<ChatWindow>());
			}
		}
	}
}
