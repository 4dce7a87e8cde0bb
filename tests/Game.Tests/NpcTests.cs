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
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "npc-tests-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			FrameDriver.Reset();
			if (Directory.Exists(dataFolder))
			{
				Directory.Delete(dataFolder, true);
			}
		}

		static NPCManager Npcs { get { return GameManager.Instance.GetGtComponent<NPCManager>(); } }
		static UIManager UI { get { return GameManager.Instance.GetGtComponent<UIManager>(); } }

		StandInPlayer BootPastTutorial()
		{
			StandInPlayer player = StandInPlayer.Boot(dataFolder);
			player.Type("skiptut");
			CloseScreens(player);
			return player;
		}

		static void CloseScreens(StandInPlayer player)
		{
			for (int i = 0; i < 8 && UI.CurrentUIScreen != null; i++)
			{
				player.Type("back");
			}
		}

		[Fact]
		public void ConsoleCommandsMakeContactsAndLevelRelationshipsAndTheyAreKept()
		{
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
				Assert.Equal(20f, sarah.RelationshipPointsTillLevel);
				Assert.Equal("Leveled up the relationship", player.Type("rellevel jake_rivera 3"));
				Assert.Equal(3, Npcs.GetNPCByUniqueId("jake_rivera").RelationshipLevel);

				Assert.Equal("Added romantic npc", player.Type("addrom Sarah"));
				Assert.True(sarah.isRomanticContact());
				Assert.False(sarah.isFriendContact());
				Assert.Equal("Added professional npc", player.Type("addprof marco_bell"));
				Assert.True(Npcs.GetNPCByUniqueId("marco_bell").isProfessionalContact());
				Assert.Equal("Adding 2 contacts", player.Type("addcontacts 2 pro"));
				// Random NPCs under the fame cap, made professional contacts.
				Assert.Equal(Npcs.Contacts.Count - 1, Npcs.Contacts.FindAll(n => n.isProfessionalContact()).Count);
				contacts = Npcs.Contacts.Count;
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
				player.Type("setv contacts_menu 1");
				player.Type("tap contactsButton");
				Assert.Equal("Contacts", UI.CurrentUIScreenName);
				string screen = player.Type("look");
				Assert.Contains("Sarah Miles", screen);
				Assert.Contains("Model", screen);
				Assert.Contains("5/10", screen);
				Assert.Contains("Marco Bell", screen);
				Assert.Contains("Director", screen);
				Assert.Contains("Jake Rivera", screen);
			}
		}
	}
}
