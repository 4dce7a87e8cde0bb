using UnityEngine;
using Xunit;
using pellaNo;
using pellaNo.GameSystems;

namespace Game.Tests
{
	public class PlayerDataTests
	{
		// Level 1 is the first data row, whatever its level column says; a "#" row anywhere is skipped.
		const string LevelTable =
			"#,level,xp_cutoff,cash,energy,gems,max_energy,text\n" +
			",1,10,100,5,1,20,\n" +
			"#,retired row,1,1,1,1,1,\n" +
			",two,40,200,5,2,22,Level two!\n" +
			",3,999999999,0,0,0,25,\n";

		static gtPlayerData NewPlayer()
		{
			GameManager manager = GameHost.Start(typeof(gtVariableTable));
			manager.playerEnergyRefreshTime = 300;
			manager.energyRegenAmount = 1;
			return new gtPlayerData(new TextAsset(LevelTable, "levelup"));
		}

		[Fact]
		public void LevelTableRowsByPosition()
		{
			gtPlayerData player = NewPlayer();

			Assert.Equal(10, player.CurrentLevelData.XpCutoff);
			Assert.Equal(20, player.CurrentLevelData.MaxEnergy);
			Assert.Equal("You reached level 1", player.CurrentLevelData.LevelupText);
			Assert.False(player.CurrentLevelData.IsMaxLevel);
			// The unreadable level column reads 0 and the row still serves level 2.
			Assert.Equal(0, player.NextLevelData.Level);
			Assert.Equal(40, player.NextLevelData.XpCutoff);
			Assert.Equal("Level two!", player.NextLevelData.LevelupText);
			Assert.Null(player.PreviousLevelData);

			player.CurrentLevel = 3;
			Assert.Equal(3, GameManager.Instance.GetGtComponent<gtVariableTable>().GetValue("player_level"));
			Assert.True(player.CurrentLevelData.IsMaxLevel);
			Assert.Null(player.NextLevelData);
			Assert.Equal(40, player.PreviousLevelData.XpCutoff);
		}

		/// <summary>
		/// Reaching a cut-off leaves the level and pays the left level's cash, energy and gems;
		/// enough xp for two levels climbs both.
		/// </summary>
		[Theory]
		[InlineData(9, 1, 0, 0, 0)]
		[InlineData(10, 2, 100, 5, 1)]
		[InlineData(45, 3, 300, 10, 3)]
		public void XpLevelsUpAndPaysRewards(int xp, int level, int cash, int energy, int gems)
		{
			gtPlayerData player = NewPlayer();

			player.IncrementValue("xp", xp);

			Assert.Equal(level, player.CurrentLevel);
			Assert.Equal(cash, player.GetValue("cash"));
			Assert.Equal(energy, player.Energy);
			Assert.Equal(gems, player.GetValue("gems"));
		}

		/// <summary>
		/// At the last level, xp past its cut-off keeps the level and pays nothing; the level never
		/// goes past the table.
		/// </summary>
		[Fact]
		public void XpPastTheLastCutOffKeepsTheLastLevel()
		{
			gtPlayerData player = NewPlayer();
			player.CurrentLevel = 3;

			player.IncrementValue("xp", 999999999);

			Assert.Equal(3, player.CurrentLevel);
			Assert.Equal(25, player.CurrentLevelData.MaxEnergy);
			Assert.Equal(0, player.GetValue("cash"));
		}

		/// <summary>
		/// The console's "level" command: xp goes to the cut-off below the target and the last step
		/// is a real level-up; a level outside the table changes nothing.
		/// </summary>
		[Theory]
		[InlineData(1, 1, 0, 0)]
		[InlineData(2, 2, 10, 100)]
		[InlineData(3, 3, 40, 200)]
		[InlineData(4, 1, 0, 0)]
		public void DebugSetLevel(int target, int level, int xp, int cash)
		{
			gtPlayerData player = NewPlayer();

			player.DebugSetCurrentLevel(target);

			Assert.Equal(level, player.CurrentLevel);
			Assert.Equal(xp, player.XP);
			Assert.Equal(cash, player.GetValue("cash"));
		}

		/// <summary>
		/// Gains stop at the level's max energy (20) unless allowed past it; energy already past it
		/// is not lowered; a negative gain counts as none.
		/// </summary>
		[Theory]
		[InlineData(18, 5, false, 20)]
		[InlineData(18, 5, true, 23)]
		[InlineData(22, 1, false, 22)]
		[InlineData(10, -3, false, 10)]
		public void EnergyGainCap(int start, int gain, bool allowPastLimit, int expected)
		{
			gtPlayerData player = NewPlayer();
			player.Energy = start;

			player.GainEnergy(gain, allowPastLimit);

			Assert.Equal(expected, player.Energy);
		}

		[Fact]
		public void EnergySpendAndRegen()
		{
			gtPlayerData player = NewPlayer();
			player.Energy = 20;
			player.NextEnergyGainTime = 0;

			Assert.False(player.SpendEnergy(21));
			Assert.Equal(20, player.Energy);

			// Leaving the cap restarts the stale regen clock one period from now.
			Assert.True(player.SpendEnergy(5));
			Assert.Equal(15, player.Energy);
			Assert.InRange(player.NextEnergyGainTime, gtTime.SecondsSince1970() + 299, gtTime.SecondsSince1970() + 300);

			player.EnergyUpdate();
			Assert.Equal(15, player.Energy);

			// A due gain adds the regen amount and moves the clock on by one period.
			uint due = gtTime.SecondsSince1970() - 1000;
			player.NextEnergyGainTime = due;
			player.EnergyUpdate();
			Assert.Equal(16, player.Energy);
			Assert.Equal(due + 300, player.NextEnergyGainTime);
		}
	}
}
