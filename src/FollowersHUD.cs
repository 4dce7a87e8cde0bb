using System;
using UnityEngine;
using pellaNo.Manager.states;
using pellaNo.GameSystems;
using pellaNo.UI;
using System.Collections.Generic;

/// <summary>
/// Shows an animated follower counter that moves toward the real total, with club stickers and a
/// progress bar between the current club and the next.
/// </summary>
public class FollowersHUD : MonoBehaviour, IPersistentUI {
	private const string DisplayedFollowers = "displayed_followers";

	public gtUIText followersCountText;

	/// These two are independent of AutofillTools because they have some
	/// special way of handling their displayed values
	public gtUIText followersCountTextShadow;
	public gtUIText followersCountTextShadow2;

	public gtImage clubSticker;
	public gtImage clubStickerGhost;

    [SerializeField] private FollowersPopIn popIn;

    [SerializeField] private gtImage progressBarFill;

    /// Number to move towards the real value, visually
	private double displayedFollowers = 0;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private const float cutoffPrecent = 0.125f;

	private Animator myAnimator;
	private bool onUiScreen = false;
	private FameManager fameManager;
	private UIManager uiManager;
	private SceneManager sceneManager;

	private Club curMinClub;
	private Club curMaxClub;

	public enum AnimState
	{
		Idle,
		Followers
	}

	#region UnityEvents

	// Use this for initialization
	void Start () {
		this.uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		this.fameManager = GameManager.Instance.GetGtComponent<FameManager>();
		this.sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		
		this.myAnimator = this.gameObject.GetComponent<Animator>();
		
		if (!this.myAnimator) {
			gtLogger.LogError( "HUD", "Unable to get an animator for FollowersHUD");
		}
		
		// initial set up
		this.SetUp(this.displayedFollowers);
		
		this.uiManager.OnUIScreenChanged += this.OnUIScreenChanged;

        // OnDestroy unsubscribes from FameLeaderboard without this null check.
        if (this.fameManager.FameLeaderboard != null)
        {
            this.fameManager.FameLeaderboard.OnPlayerRankChanged += this.HandlePlayerRankChanged;
            this.fameManager.FameLeaderboard.OnPlayerPassedRank += this.HandleRankReached;
        }
		// Syncs onUiScreen with whatever screen is already open, since the event only reports
		// later changes.
		this.OnUIScreenChanged(this.uiManager.CurrentUIScreenName);

        this.UpdateProgressBar();
	}

    // Update is called once per frame
	void Update() {
        // The counter freezes while a UI screen is open or during a scene transition, then catches
        // up later.
        if (this.onUiScreen || this.sceneManager.TransitionStage != pellaNo.Manager.gtSceneManager.TransitionType.InScene)
        {
            return;
        }

        double currentFollowers = this.fameManager.GetPlayerFollowers();

		if (this.displayedFollowers != currentFollowers) {
			float newDisplayValue;
			// lerp the number towards the actual value
			{
				// Moves by delta times deltaTime per frame, a fraction of the gap. Example: a gap
				// of 5000 at deltaTime 0.02 gives a step of 100.
				newDisplayValue = (float)(currentFollowers - this.displayedFollowers) * Time.deltaTime;
				
				float sign = Mathf.Sign( newDisplayValue );
				newDisplayValue = Mathf.Abs( newDisplayValue );

                // Get cash value that will result in an interesting animation
                if (this.displayedFollowers > 1000000000)
                {   // 1b+ followers
                    // Minimum step per band so large totals finish quickly: above 1b the step is
                    // at least 10m. Example: a gap of 50m at deltaTime 0.02 gives 1m, raised to
                    // 10m.
                    newDisplayValue = Mathf.Max( 10000000, newDisplayValue );
                }
                else if(this.displayedFollowers > 1000000 )
                {   // 1m+ followers
                    newDisplayValue = Mathf.Max( 100000, newDisplayValue );
                }
                else if(this.displayedFollowers > 10000 )
                {   // 10k+ followers
                    newDisplayValue = Mathf.Max( 100, newDisplayValue );
                }
                else
                {   // up to 10k followers
                    newDisplayValue = Mathf.Max( 1, newDisplayValue );
                }

				newDisplayValue *= sign;

                // Truncating to long drops the fraction. The floors of 1 or more keep each step
                // whole, so the counter always moves.
                this.displayedFollowers += (long)newDisplayValue;

				// snap to value if we are close enough
				if (this.displayedFollowers >= currentFollowers && newDisplayValue > 0) {
					this.displayedFollowers = currentFollowers;
				} else if (this.displayedFollowers <= currentFollowers && newDisplayValue < 0) {
					this.displayedFollowers = currentFollowers;
				}
			}
				
			this.ChangeDisplayText( gtHelpers.FormatNumber( (long)this.displayedFollowers ) );

            // Update progress bar when we get new followers
            this.UpdateProgressBar();

			// Leaving the min..max club range in either direction recomputes the clubs and plays
			// the sticker animation for that direction.
			bool crossUpper = this.displayedFollowers >= this.curMaxClub.Followers;
			bool crossLower = this.displayedFollowers < this.curMinClub.Followers;
			
			if (crossUpper || crossLower) {
				this.StickerSlam(crossUpper);
			}
			
			
			if (newDisplayValue > 0) {
				this.myAnimator.SetTrigger("followers_gain");
			} else {
				this.myAnimator.SetTrigger("followers_lose");
			}

		} else {
			this.myAnimator.ResetTrigger("followers_gain");
			this.myAnimator.ResetTrigger("followers_lose");
		}
	}

    /// <summary>
    /// Update progress bar to current followers
    /// </summary>
    private void UpdateProgressBar()
    {
        if (progressBarFill != null)
        {
            // Fraction of the way from the current club's threshold to the next. Example: min
            // 1000, max 5000, displayed 2000 gives 0.25.
            double progress = (this.displayedFollowers - this.curMinClub.Followers) / (this.curMaxClub.Followers - this.curMinClub.Followers);

            // Hide progress bar if we're showing defanged club OR reached end of capped clubs
            if (Mathf.Min(1.0f, (float)progress) == 1.0f) { progress = 0; }

            // Negative values are ignored, which leaves the previous fill in place.
            if( progress >= 0.0f ) { progressBarFill.fillAmount = (float)progress; }
        }
    }

	void OnDestroy() {
		if (this.uiManager) {
			this.uiManager.OnUIScreenChanged -= this.OnUIScreenChanged;
		}

		if (this.fameManager)
		{
		    this.fameManager.FameLeaderboard.OnPlayerRankChanged -= this.HandlePlayerRankChanged;
		    this.fameManager.FameLeaderboard.OnPlayerPassedRank -= this.HandleRankReached;
		}
	}
	#endregion

	public void OnPressed()
	{
		this.OpenMostFollowedScreen();
	}

    /// <summary>
    /// Opens the most followed page. Meant to be wired to a button
    /// </summary>
    public void OpenMostFollowedScreen()
    {
        string subScreen = null;
        // The open sub-page follows the pop-in on screen; rank-change pop-ins and no pop-in open
        // the page without a sub-page.
        if(popIn.IsShowingPopin)
        {
            if(popIn.CurrentlyShownData.popInType == FollowersPopIn.PopInType.RankThreshold)
            {
               subScreen = "rank";
            }
            else if(popIn.CurrentlyShownData.popInType == FollowersPopIn.PopInType.ClubThreshold)
            {
                subScreen = "club";
            }
        }
        popIn.ClearQueue();
        popIn.Dismiss();
        this.uiManager.OpenScreen("MostFollowed",subScreen);
    }

    #region IPersistentUI
    public void LoadState(object data)
	{
        // A non-dictionary payload becomes null and throws on TryGetValue.
        var dict = data as Dictionary<string, object>;

        object value = null;
        if(dict.TryGetValue(DisplayedFollowers, out value))
        {
            this.displayedFollowers = Convert.ToDouble(value);
        }

        if(dict.TryGetValue(this.popIn.SaveKey, out value))
        {
            this.popIn.LoadState(value);
        }
	}


	public object SaveState()
	{
        Dictionary<string, object> saveData = new Dictionary<string, object>()
        {
            {DisplayedFollowers, this.displayedFollowers}
        };

        // The pop-in entry is written only when it has something to save, so LoadState checks that
        // the key exists.
        var popInSave = this.popIn.SaveState();
        if(popInSave != null)
        {
            saveData[this.popIn.SaveKey] = popInSave;
        }

		return saveData;
	}
	
    public string SaveKey
    {
        get
        {
            return "FollowersHUD";
        }
    }
    #endregion

    #region Event Callbacks

    private void HandlePlayerRankChanged(int oldRank, int newRank)
    { 
        var oldCharId = this.fameManager.FameLeaderboard.GetCharacterIdAtRank(oldRank);
        var oldChar = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(oldCharId);

        this.popIn.QueuePopIn(FollowersPopIn.PopInType.RankChange, oldRank, newRank, oldChar.Name);
    }

    private void HandleRankReached(int oldRank, int newRank)
    {
        this.popIn.QueuePopIn(FollowersPopIn.PopInType.RankThreshold, oldRank, newRank,
            newRank.ToString());
    }

	#endregion

	#region Helpers

	private void SetUp( double currentFollowers ) {
		this.UpdateMinMaxClubs( currentFollowers );

		this.ChangeDisplayText( gtHelpers.FormatNumber( (long)currentFollowers ) );

		this.clubStickerGhost.sprite = this.fameManager.GetClubSprite( this.curMinClub, false );

		this.SwapSticker();
	}

	/// <summary>
	/// Changes the text for the followers count
	/// For setting up the intial text value, use SetUp( double currentFollowers )
	/// </summary>
	private void ChangeDisplayText( string newtext ) {
		// The main text and both shadows always get the same string.
		this.followersCountText.text = followersCountTextShadow2.text = followersCountTextShadow.text = newtext;
	}

	private void OnUIScreenChanged( string newScreenName) {
		// Any non-empty screen name counts as a screen covering the HUD.
		this.onUiScreen = !string.IsNullOrEmpty( newScreenName );
	}



	/// <summary>
	/// Sets the club sticker to the curent club
	/// </summary>
	private void SwapSticker() {
		// Set the top one to the current one, because its about to move to the bottom
		this.clubSticker.sprite = this.clubStickerGhost.sprite;
	}

	/// <summary>
	/// Sets the top sticker the current club sticker
	/// </summary>
	private void SwapStickerBack() {
		this.clubSticker.sprite = this.fameManager.GetClubSprite( this.curMinClub, false );
        this.clubSticker.sprite2x = this.clubStickerGhost.sprite;
	}


	// Updates the club information 
	public void UpdateMinMaxClubs( double followers  ) {
		this.fameManager.GetMinMaxClubsByFollowers( followers, out this.curMinClub, out this.curMaxClub );
	}


	/// <summary>
	/// Slams the sticker.
	/// </summary>
	/// <param name="crossUpper">If set to <c>true</c> cross upper indicates which club we are going towards. Otherwise we are going towards the parent</param>
	public void StickerSlam( bool crossUpper ) {
		// Update to the club we are now going towards
		this.UpdateMinMaxClubs(this.displayedFollowers);

		// Trigger the animation
		this.myAnimator.SetTrigger( crossUpper ? "sticker_gain" : "sticker_lose");

		// Show the new sticker, who will appear when we are crossing a threshold
		this.clubStickerGhost.sprite = this.fameManager.GetClubSprite( this.curMinClub, false );

        this.clubStickerGhost.sprite2x = this.clubStickerGhost.sprite;
	}
	#endregion
}
