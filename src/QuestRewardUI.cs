/*
 * Shows a reward amount as "+n" and picks the reward's sprite by name from a serialized list,
 * using the 1x or 2x image for the screen.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.UI;
using UnityEngine;

public class QuestRewardUI : MonoBehaviour
{
    #region Element Classes

    /// <summary>
    /// Pairs a reward name with its 1x and 2x sprites.
    /// </summary>
    [System.Serializable]
    public class RewardImage
    {
        #region UI Elements
        public Sprite Image1x;
        public Sprite Image2x;
        public string Name = string.Empty;
        #endregion UI Elements
    }

    #endregion Element Classes

    #region UI Elements
    public gtUIText RewardText;
    public gtImage RewardImageObj;
    public List<RewardImage> RewardImages;
    #endregion UI Elements

    public void SetGoalReward(string rewardName, int rewardAmount)
    {
        RewardText.SetText("+" + rewardAmount);
        for (int i = 0; i < RewardImages.Count; i++)
        {
            // The loop checks every entry, so the last matching name wins. With no match the
            // current sprite stays unchanged.
            if (rewardName == RewardImages[i].Name)
            {
                if (!gtScreen.Use2xAssets())
                {
                    RewardImageObj.sprite = RewardImages[i].Image1x;
                }
                else
                {
                    RewardImageObj.sprite = RewardImages[i].Image2x;
                }
            }
        }
    }
}
