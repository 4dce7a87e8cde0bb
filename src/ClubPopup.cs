/*
 * Shows a fame-club milestone. Init fills the title, body, gem reward and icons for the reached
 * club, and previews the next club based on the player's current fame. Pressing the button or the
 * back key closes the popup and runs the caller's callback with this popup and its club. It then
 * spawns the club's energy, gem and cash rewards and offers a share alert. Open skips the popup
 * entirely while the scene fades out, and the milestone sound plays once the open animation ends.
 */
using UnityEngine;
using System;
using pellaNo;
using pellaNo.UI;
using pellaNo.GameSystems;
using pellaNo.GameSystems.Notification;
using Zenmetor;

public class ClubPopup : Popup
{
  /// <summary>
  /// Receives the popup and the club it was built for; stored by Init and invoked from
  /// HandleButtonClicked after the popup closes.
  /// </summary>
  public delegate void ClubDelegate(ClubPopup popup, Club club);
  private ClubDelegate buttonCallback;	

  [System.NonSerialized]
  public Club club;

  [SerializeField] gtUIText title;
  [SerializeField] gtUIText message;
  [SerializeField] gtImage clubIcon;
  [SerializeField] gtImage currentClubIcon;
  [SerializeField] gtUIText rewardText;

  [SerializeField] GameObject nextClubGroup;
  [SerializeField] gtImage nextClubIcon;
  [SerializeField] gtUIText nextRewardText;

	public void Init(Club club, ClubDelegate onClickCallback) {
    FameManager fameMgr = GameManager.Instance.GetGtComponent<FameManager>();
    this.club = club; 
    title.SetText("The " + club.ClubName);
    message.SetText(club.PopupBodyText);
    rewardText.SetText("+" + club.GemsReward.ToString());

    // The same club supplies two sprites: the false variant for the main icon and the true variant
    // for the current-club slot, which the next-club icon also uses.
    clubIcon.sprite = fameMgr.GetClubSprite(club, false);
    clubIcon.SetNativeSize();

    currentClubIcon.sprite = fameMgr.GetClubSprite(club, true);
    currentClubIcon.SetNativeSize();

    // The next club is looked up from the player's fame, not from the club passed in; when it
    // gives no reward, its whole group is hidden instead of filled.
    Club nextClub = fameMgr.GetNextClub(fameMgr.PlayerFame);
    if (nextClub.ShouldReward) {
      nextClubIcon.sprite = fameMgr.GetClubSprite(nextClub, true);
      nextClubIcon.SetNativeSize();
      this.nextRewardText.SetText("+" + nextClub.GemsReward.ToString());
    } else {
      this.nextClubGroup.SetActive(false);
    }

		buttonCallback = onClickCallback;
	}

  public override void AndroidClose() {
    // The back key takes the same path as a press with the follow screen requested, so the
    // most-followed screen opens before the popup closes.
    HandleButtonPressed(true);
  }

  public void HandleButtonPressed(bool showFollowScreen)
  {
    if (showFollowScreen) {
      GameManager.Instance.GetGtComponent<UIManager>().OpenMostFollowedScreen();
    }
    HandleButtonClicked(buttonCallback);
  }
		
	private void HandleButtonClicked(ClubDelegate callback)
	{
		// Returns before closing, calling back or granting anything when the popup is not open.
		if (!IsOpened()) return;
	
	    OnCloseButton();
	
		if (callback != null) {
			callback(this, this.club);
		}

    RewardManager rewardMgr = GameManager.Instance.GetGtComponent<RewardManager>();
    AnalyticsManager analyticsMgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();

    //generate the club rewards
    if(club.EnergyReward > 0) {
      rewardMgr.GenerateReward(UnityEngine.Camera.main.transform.position, "energy", club.EnergyReward, string.Empty, true);
    }

    if (club.GemsReward > 0) {
      rewardMgr.GenerateReward(UnityEngine.Camera.main.transform.position, "gems", club.GemsReward, string.Empty, true);
      analyticsMgr.LogCurrencySource(club.GemsReward, ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, "Game", "club_threshold");
    }

    if (club.CashReward > 0) {
      rewardMgr.GenerateReward(UnityEngine.Camera.main.transform.position, "cash", club.CashReward, string.Empty, true);
      analyticsMgr.LogCurrencySource(club.CashReward, ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, "Game", "club_threshold");
    }

    GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert(
      "Tell Your Friends?",
      "Wow! You're really on your way up... do you want to share your new-found fame with your friends?",
      "share",
      "no",
      (Alert alert) =>
        {
          FameManager fameMgr = GameManager.Instance.GetGtComponent<FameManager>();
          if (fameMgr != null) {
            // The share text comes from the club matching the player's fame at the moment share is
            // chosen, not from this popup's club; nothing is served if that club, the social
            // manager or its social text is missing.
            Club currentClub = fameMgr.GetClub(fameMgr.PlayerFame);
            SocialManager socialMgr = GameManager.Instance.GetGtComponent<SocialManager>();
            if (currentClub != null && socialMgr != null && !String.IsNullOrEmpty(currentClub.SocialBodyText)) {
              // Social text plus a space, then the Android store link when one is set; without a
              // link, the text ends in that trailing space.
              string text = currentClub.SocialBodyText + " ";

              if (!string.IsNullOrEmpty(GameManager.Instance.AndroidStoreLink))
                text += GameManager.Instance.AndroidStoreLink;

              socialMgr.ServeContent(null, text, null);
            }
          }
        }
    );
	}

  protected override void Open()
  {
    //if the scene is fading out, this popup is not necessary, just destroy it
    SceneManager sceneMgr = GameManager.Instance.GetGtComponent<SceneManager>();
    // During a fade-out the popup object is destroyed and base.Open is never called, so no open
    // animation or sound runs.
    if(sceneMgr && sceneMgr.TransitionStage == pellaNo.Manager.gtSceneManager.TransitionType.FadeOut) {
      Destroy(gameObject);
      return;
    }

    OnOpenAnimFinished += HandleOnOpenFinished;
    base.Open();
  }

  protected void HandleOnOpenFinished() {
    AudioManager audioMgr = GameManager.Instance.GetGtComponent<AudioManager>();
    if (audioMgr != null) {
      audioMgr.PlaySoundById("follower_milestone");
    }
    // The handler removes itself, so the sound plays once per subscription made in Open.
    OnOpenAnimFinished -= HandleOnOpenFinished;
  }
}
