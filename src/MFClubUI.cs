/*
 * Club reward row that shows its icon container when initialised and hides it along with the other
 * component objects.
 */
using UnityEngine;
using pellaNo.UI;

public class MFClubUI : MFThresholdUI {

  [SerializeField]
  private GameObject clubIconContainer = null;

  private int clubIndex = -1;

  public override void DisableComponentObjects() {
    base.DisableComponentObjects();

    this.clubIconContainer.SetActive(false);
  }

  public void Init(int clubIndex, bool showCollectButton, int energyReward, int cashReward, int gemsReward) {
    base.InitCommon(showCollectButton, energyReward, cashReward, gemsReward);
    this.clubIndex = clubIndex;

    this.clubIconContainer.SetActive(true);
  }

  /// <summary>
  /// Collects only while enabled, passing the stored club index to the screen; the index is -1
  /// until Init runs.
  /// </summary>
  public override void OnCollectButton() {
    if (this.IsEnabled) {
      this.Base.MostFollowedScreen.ClubCollected(this.clubIndex);
    }
  }
}
