/*
 * Rank-threshold variant of a reward row. Init adds the rank and rank panel to the shared reward
 * setup, and the collect button reports that rank to the screen only while this component is the
 * enabled one on its object.
 */
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class MFRankUI : MFThresholdUI
{
    [SerializeField]
    private GameObject rankPanel = null;

    private int rank;

    public override void DisableComponentObjects()
    {
        base.DisableComponentObjects();
        rankPanel.SetActive(false);
    }

    public void Init(int rank, bool showCollectButton, int energyReward, int cashReward, int gemsReward)
    {
        InitCommon(showCollectButton, energyReward, cashReward, gemsReward);

        this.rank = rank;
        rankPanel.SetActive(true);
    }


    public override void OnCollectButton()
    {
        if (IsEnabled)
        {
            Base.MostFollowedScreen.RankCollected(rank);
        }
    }
}
