using UnityEngine;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.Utilities;

namespace pellaNo.GameSystems
{
	public class gtPlayerData
	{
		// - Variables -
		// -- Events --
		/// <summary>
		/// Passes the name of the value that changed and the new value
		/// </summary>
		public delegate void ValueChanged(string valueName, int newValue);
		/// <summary>
		/// An empty handler lets OnValueChange be invoked without a null check.
		/// </summary>
		public event ValueChanged OnValueChange = delegate {};

		private int currentLevel = 1;
		protected uint energyRefreshTime = 300; //5 mins
		protected uint dropClickTimeReduction = 5;
		protected int energyRegenAmount = 1;

		protected List<PlayerLevelData> levelList;

		private Dictionary<string, int> playerValueAmounts;

		private uint nextEnergyGainTime = 0;
		private bool hasInitialized = false;

		// - Accessor -
		public int Energy
		{
			get
			{
				return playerValueAmounts["energy"];
			}
			set
			{
				SetValue("energy", value);
			}
		}

		public uint NextEnergyGainTime
		{
			get
			{
				return nextEnergyGainTime;
			}
			set
			{
				nextEnergyGainTime = value;
			}
		}

		public bool HasInitialized
		{
			get
			{
				return hasInitialized;
			}
			set
			{
				hasInitialized = value;
			}
		}

		public Dictionary<string, int> PlayerValueAmounts
		{
			get
			{
				return playerValueAmounts;
			}
		}

		public int XP
		{
			get
			{
				return playerValueAmounts["xp"];
			}
		}

		public uint DropClickEnergyReduction
		{
			get
			{
				return dropClickTimeReduction;
			}
		}

		/// <summary>
		/// The time in seconds from now that the player will gain an energy
		/// </summary>
		/// <value>The seconds to next energy.</value>
		public int SecondsToNextEnergy
		{
			get
			{
				// The subtraction is unsigned, so once the gain time has passed it wraps, and the
				// int cast turns it negative. For example, next 1000 and now 1010 gives -10.
				// EnergyUpdate relies on that negative value.
				return (int)(NextEnergyGainTime - gtTime.SecondsSince1970());
			}
		}

		/// <summary>
		/// The time in seconds from now that the player will reach their max energy
		/// </summary>
		/// <value>The seconds to max energy.</value>
		public int SecondsToMaxEnergy
		{
			get
			{
				int amountUntilRefreshed = Mathf.Max(0, CurrentLevelData.MaxEnergy - Energy - 1);
				// Subtract one because the gain already scheduled at NextEnergyGainTime covers one
				// point. For example, with max 10, energy 7, a 300 second refresh and the next
				// gain 120 seconds away, the result is 2 * 300 + 120 = 720 seconds.
				int seconds = (int)(amountUntilRefreshed * energyRefreshTime + (NextEnergyGainTime - gtTime.SecondsSince1970()));
				return seconds < 0 ? 0 : seconds;
			}
		}

		/// <summary>
		/// Returns previously achieved level
		/// </summary>
		/// <value>The previous level data.</value>
		public PlayerLevelData PreviousLevelData
		{
			get
			{
				if (levelList != null && levelList.Count > 0 && currentLevel > 1)
				{
					int listLevel = currentLevel;

					if (currentLevel > levelList.Count)
					{
						listLevel = levelList.Count;
					}
					// Levels start at 1 and the list at 0, so the previous level sits at index
					// level - 2. Past the end of the table, the second to last row is used.
					return levelList[listLevel - 2];
				}
				return null;
			}
		}

		/// <summary>
		/// Returns player's current level
		/// </summary>
		/// <value>The current level data.</value>
		public PlayerLevelData CurrentLevelData
		{
			get
			{
				if (levelList != null && levelList.Count > 0)
				{
					if (currentLevel > levelList.Count)
					{
						currentLevel = levelList.Count;
						gtGameManager.Instance.GetGtComponent<gtVariableTable>().SetValue("player_level", currentLevel);
					}
					return levelList[currentLevel - 1];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the player's next level
		/// </summary>
		/// <value>The next level data.</value>
		public PlayerLevelData NextLevelData
		{
			get
			{
				if (levelList != null && levelList.Count > 0)
				{
					if (currentLevel + 1 > levelList.Count)
					{
						gtLogger.LogWarning("Player", "Tried to get next level data when at max level.");
						return null;
					}
					// Index currentLevel is the row after the current one.
					return levelList[currentLevel];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Get or Set the player's current level, starting at 1.
		/// </summary>
		/// <value>The current level.</value>
		public int CurrentLevel
		{
			get
			{
				return currentLevel;
			}
			set
			{
				SetCurrentLevel(value);
			}
		}

		// - Constructor -
		public gtPlayerData(TextAsset levelUpTable)
		{
			playerValueAmounts = new Dictionary<string, int>();
			// The Energy and XP accessors index the dictionary directly, so "energy" and "xp" must
			// be among these keys.
			foreach (string key in gtGameManager.Instance.playerValues)
			{
				if(!playerValueAmounts.ContainsKey(key))
				{
					playerValueAmounts.Add(key, 0);
				}
			}

			// This runs before the energy logic below, because CurrentLevelData needs levelList.
			ParseLevelList(levelUpTable);
			// These manager settings replace the field defaults above.
			energyRefreshTime = gtGameManager.Instance.playerEnergyRefreshTime;
			dropClickTimeReduction = gtGameManager.Instance.dropClickTimeReduction;
			energyRegenAmount = gtGameManager.Instance.energyRegenAmount;

			if (HasInitialized)
			{
				while (Energy < CurrentLevelData.MaxEnergy && NextEnergyGainTime < gtTime.SecondsSince1970())
				{
					GainEnergy(energyRegenAmount);
					NextEnergyGainTime += energyRefreshTime;
				}
			}
			else
			{
				// The first run starts the refresh clock one period from now.
				NextEnergyGainTime = gtTime.SecondsSince1970() + energyRefreshTime;

				HasInitialized = true;
			}
		}

		// - Subclass -
		public class LevelReward
		{
			public string rewardName = string.Empty;
			public int rewardAmount;

			public LevelReward(string rewardName, int rewardAmount)
			{
				this.rewardName = rewardName;
				this.rewardAmount = rewardAmount;
			}
		}

		public class PlayerLevelData
		{
			protected int level;
			protected int xpCutoff;
			protected int maxEnergy;
			protected string levelupText;
			protected List<LevelReward> rewards = null;
			protected bool isMaxLevel = false;

			public PlayerLevelData(int level, int xpCutoff, int maxEnergy, string levelupText, List<LevelReward> rewards, bool isMaxLevel)
			{
				this.level = level;
				this.xpCutoff = xpCutoff;
				this.maxEnergy = maxEnergy;
				this.levelupText = levelupText;
				this.rewards = rewards;
				this.isMaxLevel = isMaxLevel;
			}

			public int Level
			{
				get
				{
					return level;
				}
				set
				{
					level = value;
				}
			}

			public int XpCutoff
			{
				get
				{
					return xpCutoff;
				}
			}

			public int MaxEnergy
			{
				get
				{
					return maxEnergy;
				}
			}

			public string LevelupText
			{
				get
				{
					return levelupText;
				}
				set
				{
					levelupText = value;
				}
			}

			public List<LevelReward> Rewards
			{
				get
				{
					return rewards;
				}
			}

			public bool IsMaxLevel
			{
				get
				{
					return isMaxLevel;
				}
			}
		}

		// - Functions -
		/// <summary>
		/// Check to see if the player has enough energy to perform an action
		/// </summary>
		/// <returns><c>true</c>, if energy was spent, <c>false</c> otherwise.</returns>
		/// <param name="energyToSpend">Energy to spend.</param>
		public bool SpendEnergy(int energyToSpend)
		{
			if (energyToSpend < 0)
			{
				gtLogger.LogWarning("player", "Tried to spend a negative amount of energy.");
				// A negative spend is treated as zero, so it still succeeds.
				energyToSpend = 0;
			}
			if (Energy < energyToSpend)
			{
				return false;
			}

			bool playerEnergyMaxed = Energy >= CurrentLevelData.MaxEnergy;

			Energy -= energyToSpend;

			bool playerEnergyMaxedAfterSpend = Energy >= CurrentLevelData.MaxEnergy;

			// While energy sits at the cap, EnergyUpdate never advances the timer, so it goes
			// stale. Restart it from now when a spend drops energy below the cap, or the first
			// regen would land at once.
			if (playerEnergyMaxed && !playerEnergyMaxedAfterSpend)
			{
				NextEnergyGainTime = gtTime.SecondsSince1970() + energyRefreshTime;
			}

			return true;
		}

		/// <summary>
		/// Add energy to the player
		/// </summary>
		/// <param name="amount">Amount of energy to gain.</param>
		/// <param name="allowPastLimit">If set to <c>true</c> allow Player to gain energy past their energy limit (Will not stop regen towards next level).</param>
		public void GainEnergy(int amount, bool allowPastLimit = false)
		{
			if (amount < 0)
			{
				gtLogger.LogWarning("player", "Tried to gain a negative amount of energy.");
				amount = 0;
			}

			if (Energy + amount > CurrentLevelData.MaxEnergy && !allowPastLimit)
			{
				// Energy already above the cap from an allowPastLimit gain is left as it is rather
				// than lowered. For example, with cap 10, energy 8 gaining 5 becomes 10, while
				// energy 12 gaining 1 stays 12.
				if (Energy < CurrentLevelData.MaxEnergy)
				{
					Energy = CurrentLevelData.MaxEnergy;
				}
			}
			else
			{
				Energy += amount;
			}
		}

		public void EnergyUpdate()
		{
			if (Energy < CurrentLevelData.MaxEnergy)
			{
				//Time passed
				if (SecondsToNextEnergy < 0)
				{
					GainEnergy(energyRegenAmount);
					// The timer advances by one period rather than resetting from now, so a late
					// call keeps the schedule. Several missed periods are caught up one per call.
					NextEnergyGainTime += energyRefreshTime;
				}
			}
		}

		/// <summary>
		/// Gets the value with the specified name
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="value">Name of the value.</param>
		public int GetValue(string value)
		{
			if(!playerValueAmounts.ContainsKey(value))
			{
				gtLogger.LogError("game", "Player does not contain a value with name \"{0}\", please add it to the Player Values in the gtGameManager inspector", value);
				return 0;
			}

			return playerValueAmounts[value];
		}

		/// <summary>
		/// Set the value with the specified name with the specified amount
		/// </summary>
		/// <param name="value">Name of the value to set.</param>
		/// <param name="amount">Amount to set the value to.</param>
		public void SetValue(string value, int amount)
		{
			if(!playerValueAmounts.ContainsKey(value))
			{
				gtLogger.LogError("game", "Player does not contain a value with name \"{0}\", please add it to the Player Values in the gtGameManager inspector", value);
				return;
			}

			playerValueAmounts[value] = amount;

			// This fires even when the amount is unchanged.
			OnValueChange(value, amount);
		}

		/// <summary>
		/// Add or Subtract from the value with the specified name using the specified amount
		/// </summary>
		/// <param name="value">Name of the value to modify.</param>
		/// <param name="amount">Amount to add to the value.  To subtract send in a negative number.</param>
		/// <param name="allowPastLimit">If set to <c>true</c> allow energy to exceed the energy limit</param>
		public void AdjustValue(string value, int amount, bool allowPastLimit = false)
		{
			if (string.IsNullOrEmpty(value))
			{
				gtLogger.LogError("game", "Passing null as value");
				return;
			}
			if (!playerValueAmounts.ContainsKey(value))
			{
				gtLogger.LogError("game", "Player does not contain a value with name \"{0}\", please add it to the Player Values in the gtGameManager inspector", value);
				return;
			}

			if (value == "energy")
			{
				if (amount < 0)
				{
					// A spend larger than the current energy is refused by SpendEnergy and leaves
					// energy unchanged. The result is ignored here.
					SpendEnergy(Mathf.Abs(amount));
				}
				else
				{
					GainEnergy(amount, allowPastLimit);
				}
			}
			else
			{
				playerValueAmounts[value] += amount;

				OnValueChange(value, playerValueAmounts[value]);

				if (value == "xp")
				{
					LevelUpCheck();
				}
				else if (value == "gems")
				{
					gtVariableTable varTable = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
					// Only non-negative amounts are mirrored into the variable table.
					if (varTable != null && playerValueAmounts.ContainsKey(value) && playerValueAmounts[value] >= 0)
					{
						varTable.SetValue("player_gems", playerValueAmounts[value]);
					}
				}
				else if (value == "cash")
				{
					gtVariableTable varTable = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
					if (varTable != null && playerValueAmounts.ContainsKey(value) && playerValueAmounts[value] >= 0)
					{
						varTable.SetValue("player_cash", playerValueAmounts[value]);
					}
				}
			}
		}

		/// <summary>
		/// Increment the value with the specified name using the specified amount
		/// </summary>
		/// <param name="value">Name of the value to modify.</param>
		/// <param name="amount">Amount to add to the value.</param>
		public void IncrementValue(string value, int amount)
		{
			AdjustValue(value, amount);
		}

		/// <summary>
		/// Decrement the value with the specified name using the specified amount
		/// </summary>
		/// <param name="value">Name of the value to modify.</param>
		/// <param name="amount">Amount to subtract from the value.</param>
		public void DecrementValue(string value, int amount)
		{
			AdjustValue(value, -amount);
		}

		/// <summary>
		/// Checks to see if the player has a player data value with the specified name
		/// </summary>
		/// <param name="value">Name of the player data value to check for</param>
		public bool PlayerHasValue(string value)
		{
			return playerValueAmounts.ContainsKey(value);
		}

		/// <summary>
		/// Checks if the player has the necessary amount of xp to level up, if so trigger a level up.
		/// </summary>
		/// <returns><c>true</c>, if level up was performed, <c>false</c> otherwise.</returns>
		public virtual bool LevelUpCheck(bool ignorePopup = false)
		{
			PlayerLevelData data = CurrentLevelData;
			if (data != null)
			{
				if (GetValue("xp") >= data.XpCutoff && currentLevel < levelList.Count)
				{
					// Increment current level
					SetCurrentLevel(currentLevel + 1);

					// reward the player with current level rewards
					for (int r = 0; r < data.Rewards.Count; r++)
					{
						AdjustValue(data.Rewards[r].rewardName, data.Rewards[r].rewardAmount);
					}

					// do another level check in case the player has enough xp to get the next level 
					LevelUpCheck();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Sets the current level.  
		/// </summary>
		/// <param name="level">Level to set player to</param>
		public void SetCurrentLevel(int level)
		{
			// At the cap the timer is stale. Restart it so regen under the new level's cap starts
			// a full period from now.
			if (CurrentLevelData.MaxEnergy == Energy)
			{
				NextEnergyGainTime = gtTime.SecondsSince1970() + energyRefreshTime;
			}

			// Tell everything that the max energy has changed
			OnValueChange("energy", Energy);

			currentLevel = level;
			gtGameManager.Instance.GetGtComponent<gtVariableTable>().SetValue("player_level", currentLevel);
		}

		public void DebugSetCurrentLevel(int level)
		{
			if (level < 1 || level > levelList.Count)
			{
				gtLogger.LogWarning("player", "Attempted to set the player's level to an invalid level.");
				return;
			}

			if (CurrentLevelData.MaxEnergy == Energy)
			{
				NextEnergyGainTime = gtTime.SecondsSince1970() + energyRefreshTime;
			}
		
			// Sets the player xp to the bottom cutoff of the level they're starting a the beginning of
			if (level == 1)
			{
                currentLevel = 1;
				// Xp is written straight into the dictionary, so no OnValueChange fires for it
				// here.
				playerValueAmounts["xp"] = 0;
            }
			else if (level == 2)
			{
                currentLevel = 1;
                playerValueAmounts["xp"] = levelList[0].XpCutoff;
            }
			else
			{
    			// The level is set one below the target, and xp is set to that level's cutoff.
    			// LevelUpCheck then performs the last step and pays the rewards. For example,
    			// target 5 gives level 4 with xp at levelList[3].XpCutoff, which climbs to 5.
    			currentLevel = level - 1;
				playerValueAmounts["xp"] = levelList[level-2].XpCutoff;
			}
			gtGameManager.Instance.GetGtComponent<gtVariableTable>().SetValue("player_level", currentLevel);

			LevelUpCheck();

		}

		private void ParseLevelList(TextAsset levelUpTable)
		{
			if (!levelUpTable)
			{
				return;
			}

			// A copy in the asset bundle with the same name takes priority. Otherwise the table
			// passed in is used.
			TextAsset tableData = gtAssetBundleManager.LoadFile<TextAsset>(levelUpTable.name);
			if (!tableData)
			{
				tableData = levelUpTable;
			}

			List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(tableData);
			levelList = new List<PlayerLevelData>();
			for (int rowIndex = 0; rowIndex < csvData.Count; rowIndex++)
			{
				List<string> line = csvData[rowIndex];
				// Rows marked "#" in column 0 are skipped. The columns are 1 level, 2 xp cutoff, 3
				// cash, 4 energy, 5 gems, 6 max energy and 7 text.
				if (line[0] == "#")
				{
					continue;
				}

				int level = 0;
				if (!int.TryParse(line[1], out level))
				{
					// A failed parse leaves 0 from TryParse, so the row still loads with that
					// column as 0.
					gtLogger.LogWarning("managers", "Failed to parse Level column in {0}, value: {1}", levelUpTable.name, line[1]);
				}

				int xpCutoff = 0;
				if (!int.TryParse(line[2], out xpCutoff))
				{
					gtLogger.LogWarning("managers", "Failed to parse Xp Cutoff column in {0}, value: {1}", levelUpTable.name, line[2]);
				}

				int cashReward = 0;
				if (!int.TryParse(line[3], out cashReward))
				{
					gtLogger.LogWarning("managers", "Failed to parse cash reward column in {0}, value: {1}", levelUpTable.name, line[3]);
				}

				int energyReward = 0;
				if (!int.TryParse(line[4], out energyReward))
				{
					gtLogger.LogWarning("managers", "Failed to parse energy reward column in {0}, value: {1}", levelUpTable.name, line[4]);
				}

				int starReward = 0;
				if (!int.TryParse(line[5], out starReward))
				{
					gtLogger.LogWarning("managers", "Failed to parse star reward column in {0}, value: {1}", levelUpTable.name, line[5]);
				}

				int maxEnergy = 0;
				if (!int.TryParse(line[6], out maxEnergy))
				{
					gtLogger.LogWarning("managers", "Failed to parse Max Energy column in {0}, value: {1}", levelUpTable.name, line[6]);
				}

				string levelupText = line[7];
				if (string.IsNullOrEmpty(levelupText))
				{
					levelupText = "You reached level " + level;
				}

				List<LevelReward> rewards = new List<LevelReward>();
				rewards.Add(new LevelReward("cash", cashReward));
				rewards.Add(new LevelReward("energy", energyReward));
				rewards.Add(new LevelReward("gems", starReward));

				// Rows are stored in file order, and a row's position, not its level column,
				// decides which level it serves. IsMaxLevel is set only for the final CSV row.
				levelList.Add(new PlayerLevelData(level, xpCutoff, maxEnergy, levelupText, rewards, rowIndex == (csvData.Count - 1)));
			}
		}
	}
}
