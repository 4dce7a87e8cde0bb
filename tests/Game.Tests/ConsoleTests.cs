using UnityEngine;
using Xunit;
using pellaNo;
using pellaNo.torveLio;

namespace Game.Tests
{
	public class ConsoleTests
	{
		static void StartWithConsole()
		{
			GameHost.Start(typeof(NetworkManager));
			torveLioCommands.Create<torveLioCommands>();
		}

		/// <summary>
		/// A typed line reaches its handler by name or alias, in any case, with the name it was
		/// typed with (prefstr, prefint and prefflt share one handler that picks the getter by it).
		/// </summary>
		[Theory]
		[InlineData("prefstr name", "name is: 'Ana'")]
		[InlineData("prefint coins", "coins is: '7'")]
		[InlineData("PrefFlt   speed", "speed is: '0'")]
		[InlineData("prefint", "usage: prefint <key>")]
		[InlineData("nosuch x", "Unknown command: nosuch (type help for the list)")]
		[InlineData("  ", "")]
		public void LineDispatch(string line, string answer)
		{
			StartWithConsole();
			PlayerPrefs.SetString("name", "Ana");
			PlayerPrefs.SetInt("coins", 7);

			Assert.Equal(answer, torveLioConsole.RunCommand(line));
		}

		[Fact]
		public void FailingCommandAnswersWhy()
		{
			StartWithConsole();

			Assert.StartsWith("Command settime failed: ", torveLioConsole.RunCommand("settime soon"));
			Assert.Equal("Setting time offset to zero", torveLioConsole.RunCommand("now"));
		}

		[Fact]
		public void HelpListsOneCategoryWithAliases()
		{
			StartWithConsole();

			string help = torveLioConsole.RunCommand("help save");

			Assert.Contains("wipesave (save): ", help);
			Assert.Contains("[restart]", help);
			Assert.Contains("togglesave (save): ", help);
			Assert.DoesNotContain("prefstr", help);
		}

		/// <summary>
		/// Switches come from the remote constants ("rc key value" sets one as text): killed only
		/// at 1, enabled only at 0; an unset or unreadable value is neither.
		/// </summary>
		[Theory]
		[InlineData(null, false, false)]
		[InlineData("1", true, false)]
		[InlineData("0", false, true)]
		[InlineData("yes", false, false)]
		public void KillSwitchFromRemoteConstant(string value, bool killed, bool enabled)
		{
			StartWithConsole();
			if (value != null)
			{
				Assert.Equal("Key set!", torveLioConsole.RunCommand("rc gacha " + value));
			}

			Assert.Equal(killed, KillSwitchManager.IsKilled(KillSwitchManager.GACHA));
			Assert.Equal(enabled, KillSwitchManager.IsEnabled(KillSwitchManager.GACHA));
		}

		[Fact]
		public void SetKillSwitchIsReadBack()
		{
			StartWithConsole();

			KillSwitchManager.SetKillSwitch(KillSwitchManager.FEED, true);
			Assert.True(KillSwitchManager.IsKilled(KillSwitchManager.FEED));
			Assert.Equal("1", torveLioConsole.RunCommand("remote_constant feed"));

			KillSwitchManager.SetKillSwitch(KillSwitchManager.FEED, false);
			Assert.False(KillSwitchManager.IsKilled(KillSwitchManager.FEED));
			Assert.True(KillSwitchManager.IsEnabled(KillSwitchManager.FEED));
		}

		/// <summary>
		/// A promo's grace window runs from its end to end + grace period, in game time, which the
		/// time-skip commands move.
		/// </summary>
		[Fact]
		public void TimeSkipMovesPromoThroughGracePeriod()
		{
			StartWithConsole();
			Promo promo = new Promo("summer", null);
			promo.EndTime = gtTime.SecondsSince1970() + 600;
			promo.GracePeriod = 3600;

			try
			{
				Assert.False(promo.IsInGracePeriod);

				Assert.Equal("Added 900 seconds to the time offset", torveLioConsole.RunCommand("skiptimes 900"));
				Assert.True(promo.IsInGracePeriod);

				torveLioConsole.RunCommand("timeskiph 2");
				Assert.False(promo.IsInGracePeriod);

				torveLioConsole.RunCommand("now");
				Assert.False(promo.IsInGracePeriod);
				promo.EndTime = gtTime.SecondsSince1970();
				Assert.True(promo.IsInGracePeriod);
			}
			finally
			{
				gtTime.ResetDebugOffset();
			}
		}
	}
}
