/*
 * Announces a reached mastery level with its rewards and icon, then reports the mastery id and
 * level to the caller when collected. Collect and the back key close the popup and call back. Show
 * Me does the same, then opens the Quest screen with "open_mastery".
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.UI;
using System.Collections.Generic;
using UnityEngine;

public class MasteryPopup : Popup
{
  public delegate void MasteryLevelDelegate(string masteryId, int level);
  private MasteryLevelDelegate buttonCallback;
  private string masteryId = string.Empty;
  private int level;
  
  [SerializeField] gtUIText title;
  [SerializeField] gtUIText message;

  [SerializeField] gtUIText buttonOnText;
  [SerializeField] gtUIText buttonOffText;

  [SerializeField] gtUIText showButtonOnText;
  [SerializeField] gtUIText showButtonOffText;

  [SerializeField] Transform rewardContainer;
  [SerializeField] gtImage masteryIcon;

  private Dictionary<string, int> rewardItems;

  public void Init(string title, string text, List<TaskCurrency> rewards, string masteryId, int level, MasteryLevelDelegate onClickCallback)
  {
    this.masteryId = masteryId;
    this.level = level;

    this.title.text = title;
    message.text = text;

    this.buttonOnText.text = "Collect";
    this.buttonOffText.text = "Collect";

    this.showButtonOnText.text = "Show Me";
    this.showButtonOffText.text = "Show Me";

    this.rewardItems = new Dictionary<string, int>();

    // Only cash, xp, gems and energy are kept; any other name is logged and skipped, and a
    // repeated name makes Dictionary.Add throw.
    foreach(TaskCurrency currency in rewards)
    {
      switch(currency.Name)
      {
        case "cash":
          rewardItems.Add("cash", currency.Amount);
          break;
        case "xp":
          rewardItems.Add("xp", currency.Amount);
          break;
        case "gems":
          rewardItems.Add("gems", currency.Amount);
          break;
        case "energy":
          rewardItems.Add("energy", currency.Amount);
          break;
        default:
          gtLogger.LogError("Invalid currency type provided to mastery popup: " + currency.Name);
          break;
      }
    }
    // The check is on the input list, so a list of only unknown names still passes an empty
    // dictionary to the displayer.
    if(rewards.Count > 0)
    {
      RewardDisplayer rd = new RewardDisplayer();
      rd.DisplayRewards(rewardItems, this.rewardContainer);
    }

    MasteryManager masteryMgr = GameManager.Instance.GetGtComponent<MasteryManager>();
    // The icon reflects the value the mastery manager holds for this id, not the level argument.
    masteryIcon.sprite = masteryMgr.GetMasterySprite(masteryId, masteryMgr.Masteries[masteryId]);
    masteryIcon.SetNativeSize();

    buttonCallback = onClickCallback;
  }

  protected void Start()
  {
    AudioManager audioMgr = GameManager.Instance.GetGtComponent<AudioManager>();
    if (audioMgr != null)
    {
      audioMgr.PlaySoundById("ach_complete");
    }
  }

  public void HandleButtonPressed()
  {
    HandleButtonClicked(buttonCallback);
  }

  public override void AndroidClose() {
    HandleButtonPressed ();
  }

  public void HandleShowButtonPressed()
  {
    HandleButtonClicked(buttonCallback);
    // The Quest screen opens even when the popup was already closed, since the open check only
    // guards the close and the callback.
    GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Quest", null, "open_mastery");
  }

  private void HandleButtonClicked(MasteryLevelDelegate callback)
  {
    // Returns before closing or calling back when the popup is not open.
    if (!IsOpened()) return;

    OnCloseButton();

    if (callback != null)
      callback(this.masteryId, this.level);
  }
}
