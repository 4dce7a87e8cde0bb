/*
 * Serves two modes: a level-up reward popup and a buy-or-cancel confirmation that lists costs.
 * Each Init writes the shared BackKeyManager CustomizationPopup flag, which AndroidClose later
 * reads to choose between cancel and confirm. Opening waits until flash scenes finish loading and
 * scene changes finish, and is skipped during a fade-out. The chosen callback runs only after the
 * close animation ends, selected by okClicked.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.GameSystems.Notification;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.GameSystems.Anim;

public class LevelupPopup : Popup
{
  public delegate void LevelupDelegate(LevelupPopup popup);
  private LevelupDelegate buttonCallback;
  private LevelupDelegate cancelCallback;
  private PlayerData.LevelUpPrePopup prePopupCallback;
  private bool okClicked = false;

  [SerializeField] gtUIText title;
  [SerializeField] gtUIText message;

  [SerializeField] gtUIText confirmOnText;
  [SerializeField] gtUIText confirmOffText;

  [SerializeField] gtButton cancelButton;

  [SerializeField] Transform rewardContainer;
  [SerializeField] gtImage levelupIcon;

  private bool playLevelSound = true;

  public void Init(gtPlayerData.PlayerLevelData data, LevelupDelegate onClickCallback, PlayerData.LevelUpPrePopup prePopupCallback, bool playSound = true)
  {
    BackKeyManager.Instance.CustomizationPopup = false;
    message.text = data.LevelupText;

    // Energy is shown as the amount that refills the player to the level's maximum. With MaxEnergy
    // 50 and current energy 12, a listed energy reward of 10 shows 48; with no energy reward, an
    // entry of 38 is added.
    Dictionary<string, int> rewards = new Dictionary<string, int>(data.Rewards.Count);
    bool energyReward = false;
    int energyFill = data.MaxEnergy - GameManager.Instance.GetGtComponent<Player>().Data.Energy;

    for (int i = 0; i < data.Rewards.Count; i++) 
		{
      int energyAmount = 0;
      if (data.Rewards[i].rewardName == "energy")
      {
        energyReward = true;
        energyAmount = energyFill;
      }
      // Uses assignment rather than Add, so a repeated reward name keeps the last value instead of
      // throwing.
      rewards[data.Rewards[i].rewardName] = data.Rewards[i].rewardAmount + energyAmount;
    }

    if (!energyReward)
    {
      rewards["energy"] = energyFill;
    }
    RewardDisplayer rd = new RewardDisplayer();
    rd.DisplayRewards(rewards, this.rewardContainer);

    this.playLevelSound = playSound;
    this.buttonCallback = onClickCallback;

    this.prePopupCallback = prePopupCallback;
    OnCloseAnimFinished += HandleOnCloseAnimFinished;
  }

  public void Init(string title, string body, Dictionary<string, int> costs, LevelupDelegate onClickBuy, LevelupDelegate onClickCancel, bool playSound = true)
  {
    // Marks this as purchase mode, so the back key cancels rather than buys.
    BackKeyManager.Instance.CustomizationPopup = true;
    if (levelupIcon)
    {
      levelupIcon.gameObject.SetActive(false);
    }

    if (cancelButton)
    {
      cancelButton.gameObject.SetActive(true);
    }

    this.title.text = title;
    message.text = body;
    this.playLevelSound = playSound;

    confirmOffText.text = "Buy";
    confirmOnText.text = "Buy";
    buttonCallback = onClickBuy;
    cancelCallback = onClickCancel;

    RewardDisplayer rd = new RewardDisplayer();
    // Costs are passed with false as the third argument, unlike the reward mode.
    rd.DisplayRewards(costs, this.rewardContainer, false);
    OnCloseAnimFinished += HandleOnCloseAnimFinished;
  }

  public void HandleButtonPressed()
  {
    this.okClicked = true;
    HandleButtonClicked();
  }

  public override void AndroidClose() {
    if (BackKeyManager.Instance.CustomizationPopup)
      HandleCancelPressed();
    else
      HandleButtonPressed();
  }

  public void HandleCancelPressed()
  {
    this.okClicked = false;
    HandleButtonClicked();
  }

  private void HandleButtonClicked()
  {
    // Both buttons only close the popup; okClicked, set just before, decides which callback
    // HandleOnCloseAnimFinished runs.
    if (!IsOpened()) return;

    OnCloseButton();
  }

  protected override void Open()
  {
    SceneManager sceneMgr = GameManager.Instance.GetGtComponent<SceneManager>();

    if (sceneMgr)
    {
      // Screen is transitioning to Black, so no need to show this popup
      if (sceneMgr.TransitionStage == gtSceneManager.TransitionType.FadeOut)
      {
        Destroy(gameObject);
        return;
      }
      else if (!sceneMgr.IsFlashScenesFinishedLoading)
      {
        // Flash scenes are still loading
        sceneMgr.OnFlashScenesFinishedLoading += DoOpen;
        return;
      }
      // Other Scene is running transition
      else if (sceneMgr.IsChangingScenes)
      {
        sceneMgr.OnScenesFinishedChanging += DoOpen;
        return;
      }

      DoOpen();
    }
  }

  private void OnDestroy()
  {
    // Subscriptions made in Open are removed here, after the base cleanup.
    base.OnDestroy();
    SceneManager sceneMgr = GameManager.Instance.GetGtComponent<SceneManager>();
    if (sceneMgr)
    {
      sceneMgr.OnFlashScenesFinishedLoading -= DoOpen;
      sceneMgr.OnScenesFinishedChanging -= DoOpen;
    }
  }

  private void DoOpen()
  {
    OnOpenAnimFinished += HandleOnOpenAnimFinished;
    // The pre-popup callback runs just before the base open, whether opening was immediate or
    // deferred.
    if (prePopupCallback != null)
      prePopupCallback();
    base.Open();
  }

  private void HandleOnCloseAnimFinished()
  {
    // In purchase mode both callbacks are set and okClicked chooses between them; in reward mode
    // no cancel callback is set, so only the button callback can run.
    if (okClicked && buttonCallback != null)
    {
      buttonCallback(this);
    }
    else if (cancelCallback != null)
    {
      cancelCallback(this);
    } 
    // Removes itself, so each subscription made in Init calls back at most once.
    OnCloseAnimFinished -= HandleOnCloseAnimFinished;
  }

  private void HandleOnOpenAnimFinished()
  {
    if (playLevelSound)
    {
      AudioManager audioMgr = GameManager.Instance.GetGtComponent<AudioManager>();
      if (audioMgr != null)
      {
        audioMgr.PlaySoundById("level_up");
        Debug.Log("PLAYING LEVEL UP");
      }
    }
    OnOpenAnimFinished -= HandleOnOpenAnimFinished;
  }
}
