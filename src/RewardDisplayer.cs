using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills a popup's reward area with one reward item (icon and amount) per entry.
/// </summary>
public class RewardDisplayer
{
    /// <summary>
    /// Adds a reward item under container for each name and amount; asRewards shows the amounts
    /// as gains ("+10"), false as plain amounts (costs).
    /// </summary>
    public void DisplayRewards(Dictionary<string, int> rewards, Transform container, bool asRewards = true)
    {
        if (rewards == null || container == null)
        {
            return;
        }

        foreach (KeyValuePair<string, int> reward in rewards)
        {
            RewardUIItem item = RewardUIItem.Create(reward.Key, container);
            item.SetRewardIcon(reward.Key);
            item.RewardText = asRewards ? "+" + gtHelpers.FormatNumber(reward.Value) : gtHelpers.FormatNumber(reward.Value);
        }
    }
}
