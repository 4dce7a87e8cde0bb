using System;
using UnityEngine;

/// <summary>
/// One reward in a list or popup: the reward's icon and its amount text.
/// </summary>
public class RewardUIItem : MonoBehaviour
{
    /// <summary>The amount text shown beside the icon ("+10").</summary>
    public string RewardText { get; set; }

    /// <summary>
    /// Shows the icon of the named reward ("cash", "gems", "xp", "energy", an item...);
    /// largeIcon false picks the small icon used in lists.
    /// </summary>
    public void SetRewardIcon(string rewardName, bool largeIcon = true)
    {
        throw new NotImplementedException();
    }
}
