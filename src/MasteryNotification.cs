/*
 * Tray entry showing mastery progress either as a percentage or as a current/target count. On
 * close it removes itself from the NotificationTray.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo.UserStats;
using pellaNo.UserUpdates;

public class MasteryNotification : MonoBehaviour {

  [SerializeField]
  private gtImage progressBar = null;
  [SerializeField]
  private gtUIText progressText = null;
  [SerializeField]
  private gtUIText achievementText = null;
  [SerializeField]
  private gtImage masteryIcon = null;

  public string AchievementText {
    get {
      return this.achievementText.text;
    }
  }

  public void Init(string achievementText, float progress, Sprite icon) {
    this.achievementText.text = achievementText;
    // Progress is a 0–1 fraction truncated to a whole percent, e.g. 0.756 shows "75%" and a fill
    // of 0.756.
    this.progressText.text = ((int)(progress * 100)).ToString() + "%";
    this.progressBar.fillAmount = progress;
    if (icon != null) {
      this.masteryIcon.sprite = icon;
    }
  }

  public void Init(string achievementText, float current, float target, Sprite icon) {
    this.achievementText.text = achievementText;
    this.progressText.text = ((int)current).ToString() + "/" + ((int)target).ToString();
    // Example: current 3 and target 4 show "3/4" and a fill of 0.75.
    this.progressBar.fillAmount = current / target;
    if (icon != null) {
      this.masteryIcon.sprite = icon;
    }
  }

  public void CloseNotification() {
    // Removes only the MasteryProgress items whose object is this one.
    GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems("MasteryProgress", delegate(GameObject mastNotif) {
      return mastNotif == this.gameObject;
    });
  }
}
