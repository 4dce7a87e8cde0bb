/*
 * Shows a completed goal, with its rewards laid out by RewardDisplayer.
 */
using pellaNo;
using System.Collections.Generic;
using UnityEngine;

public class GoalCompletePopup : SimplePopup
{
  [SerializeField] Transform rewardLayout;

  protected void Start()
  {
    AudioManager audioMgr = GameManager.Instance.GetGtComponent<AudioManager>();
    if (audioMgr != null)
    {
      // Range with int bounds excludes the upper bound, so this yields 0 or 1 and each sound is
      // picked about half the time.
      if (UnityEngine.Random.Range(0, 2) == 0)
      {
        audioMgr.PlaySoundById("goal_complete");
      }
      else
      {
        audioMgr.PlaySoundById("quest_complete");
      }
    }
  }

  public void SetRewards(Dictionary<string, int> rewards)
  {
    RewardDisplayer rd = new RewardDisplayer();
    rd.DisplayRewards(rewards, this.rewardLayout);
  }
}
