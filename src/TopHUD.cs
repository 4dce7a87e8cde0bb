/*
 * Keeps the top bar in step with the player's data. Awake reads cash, gems, level, XP and energy
 * once and subscribes to value-change and level-up events, and Update polls the notification
 * count, energy countdown and promo checks every frame. Incoming values are routed by name to
 * setters that drive ValueTicker components, either through Initialize or by setting a new End.
 * Button handlers open or refilter the IAP screen and toggle the options screen through the
 * UIManager.
 */
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Manager.states;
using pellaNo.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using pellaNo;

public class TopHUD : MonoBehaviour
{
    [SerializeField]
    private GameObject menuCallout;

    [SerializeField]
    private gtUIText levelText;
    [SerializeField]
    private ValueTicker energyTicker;
    [SerializeField]
    private ValueTicker cashTicker;
    [SerializeField]
    private ValueTicker gemsTicker;
    [SerializeField]
    private ValueTicker xpTicker;
    [SerializeField]
    private gtUIText energyTickTimer;

    [SerializeField]
    private GameObject getMoreEnergyBox;
    [SerializeField]
    private GameObject getMoreCashBox;
    [SerializeField]
    private GameObject getMoreGemsBox;

    private Player playerReference;
    private PlayerData playerDataReference;
    private bool helpshiftNotifActive;
    private VariableTable varTableRef;
    private PromoManager promoManager;


    /// <summary>
    /// Energy at or below this count shows the get-more-energy box; 3 shows it, 4 hides it.
    /// </summary>
    private const int MoreEnergyVisibleThreashold = 3;


    #region Unity Events

    private void Awake()
    {
        this.playerReference = GameManager.Instance.GetGtComponent<Player>();
        // Player data is cached once here and every later method reads this reference; when it is
        // null, only zeros are shown, no events are wired and Update just logs a warning.
        this.playerDataReference = this.playerReference == null ? null : this.playerReference.Data;
        this.varTableRef = GameManager.Instance.GetGtComponent<VariableTable>();

        if (playerDataReference == null)
        {
            gtLogger.LogWarning("HUD", "No player to get data from for the top hud.");
            this.SetCashTextAmount(0);
            this.SetGemsTextAmount(0);
            this.SetLevelText(0);
        }
        else
        {

            // Cash and gems are only pushed when the player already holds that value; otherwise
            // those tickers are not touched here.
            if (this.playerDataReference.PlayerHasValue("cash"))
            {
                this.SetCashTextAmount(this.playerDataReference.GetValue("cash"), true);
            }

            if (this.playerDataReference.PlayerHasValue("gems"))
            {
                this.SetGemsTextAmount(this.playerDataReference.GetValue("gems"), true);
            }

            if (ACS_Wrapper.Instance.NotificationCount > 0)
            {
                menuCallout.SetActive(true);
                helpshiftNotifActive = true;
            }

            // Level, XP and energy are set with immediate, so the first values go through
            // Initialize rather than moving End.
            this.SetPlayerLevel(true);

            this.SetEnergyText(this.playerDataReference.Energy, this.playerDataReference.CurrentLevelData.MaxEnergy,
                true);

            // OnDestroy removes these under the same null check, so they are only added when
            // player data exists.
            this.playerDataReference.OnValueChange += this.ValueChangeCallback;
            this.playerDataReference.OnLevelPostPopup += this.OnPlayerLevel;

            
        }
    }

    void Start()
    {
        // Looked up here rather than in Awake; Update skips the get-more cash and gems boxes while
        // this is null.
        this.promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
    }

    private void Update()
    {
        if(this.playerDataReference == null)
        {
            gtLogger.LogWarningOnce("HUD", "No player to get energy data from.");
        }
        else
        {
            // Show callout if unread messages
            if( ACS_Wrapper.Instance.NotificationCount > 0 )
            {
                menuCallout.SetActive(true);
                helpshiftNotifActive = true;
            }
            else if( ACS_Wrapper.Instance.NotificationCount <= 0 )
            {
                menuCallout.SetActive(false);
                helpshiftNotifActive = false;
            }

            // At zero or below the timer text is not rewritten and keeps its last value; otherwise
            // the seconds, e.g. 75, are cast to uint for gtHelpers.SecondsAsClockString.
            if( this.playerDataReference.SecondsToNextEnergy > 0 ) {
                this.energyTickTimer.SetText(
                    gtHelpers.SecondsAsClockString( (uint)this.playerDataReference.SecondsToNextEnergy ) );
            }

            if(this.promoManager != null)
            {
                // Each box appears only when the promo manager allows free offers for that
                // currency, the video button level requirement is met, and the variable table
                // holds 0 for opened_cash_iap or opened_gems_iap.
                this.getMoreCashBox.SetActive(this.promoManager.CanSeeFreeOtherOffers("cash")
                     && this.promoManager.MeetsVideoButtonLevelReq("cash") && this.varTableRef.GetValue("opened_cash_iap") == 0);

                this.getMoreGemsBox.SetActive(this.promoManager.CanSeeFreeOtherOffers("gems")
                     && this.promoManager.MeetsVideoButtonLevelReq("gems") && this.varTableRef.GetValue("opened_gems_iap") == 0);
            }
        }
    }

    private void OnDestroy()
    {
        if(this.playerDataReference != null)
        {
            this.playerDataReference.OnValueChange -= this.ValueChangeCallback;
            this.playerDataReference.OnLevelPostPopup -= this.OnPlayerLevel;
        }
    }

    #endregion

    public void TriggerEnergyTickerAnimation()
    {
        this.energyTicker.TriggerAnimation();
    }

    /// <summary>
    /// Activates the "get more" button for the more gems button.
    /// </summary>
	public void OpenGemsIAPScreen()
    {
		// The gems, cash and energy openers share one pattern: an IAP screen that is already
		// current is refiltered in place, and otherwise the UIManager opens the IAP screen with
		// that filter.
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

		IAPScreen iap = uiManager.CurrentUIScreen as IAPScreen;
		if (iap == null) {
			// if the current screen is not an IAP screen, we need to open one
			uiManager.OpenScreen( "IAP", IAPScreen.FilterType.KGems );
		} else {
			// otherwise we can just change the filter
			iap.SetFilter( IAPScreen.FilterType.KGems );
		}
    }


    /// <summary>
    /// Activates the "get more" button for the more cash button.
    /// </summary>
    public void OpenCashIAPScreen()
    {
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

		IAPScreen iap = uiManager.CurrentUIScreen as IAPScreen;
		if ( iap == null) {
			// if the current screen is not an IAP screen, we need to open one
			uiManager.OpenScreen( "IAP", IAPScreen.FilterType.Cash );
		} else {
			// otherwise we can just change the filter
			iap.SetFilter( IAPScreen.FilterType.Cash );
		}
    }

    /// <summary>
    /// Activates the "get more" button for the more energy button.
    /// </summary>
    public void OpenEnergyIAPScreen() {
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		
		IAPScreen iap = uiManager.CurrentUIScreen as IAPScreen;
		if ( iap == null) {
			// if the current screen is not an IAP screen, we need to open one
			uiManager.OpenScreen( "IAP", IAPScreen.FilterType.Energy );
		} else {
			// otherwise we can just change the filter
			iap.SetFilter( IAPScreen.FilterType.Energy );
		}
    }

    /// <summary>
    /// Opens the options menu
    /// </summary>
    public void ToggleOptions() {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        // The double negation uses Unity's object-to-bool conversion, which is false for a missing
        // or destroyed manager.
        if(!!uiManager) {
            gtUIScreen currentScreen = uiManager.CurrentUIScreen;
            // When there is no screen or any screen other than Options, Options opens; when
            // Options is current, BottomHUD.UpdateOkButton(false) is called before the screen
            // closes itself.
            if(currentScreen == null || currentScreen.ScreenName != "Options") {
                uiManager.OpenScreen("Options");
            }
            else {
                BottomHUD.UpdateOkButton(false);
                currentScreen.Close(null, null);
            }
        }
    }

    private void SetCashTextAmount(int amount, bool immediate = false)
    {
        // A decrease or an immediate update calls Initialize with both arguments set to the new
        // amount, while an increase only moves End. For example, from 100 cash, 80 takes the
        // Initialize path, and 150 sets End to 150.
        if(immediate || this.cashTicker.Current > amount)
        {
            this.cashTicker.Initialize(amount, amount);
        }
        else
        {
            this.cashTicker.End = amount;
        }
    }

    private void SetGemsTextAmount(int amount, bool immediate = false)
    {
        if(immediate || this.gemsTicker.Current > amount)
        {
            this.gemsTicker.Initialize(amount, amount);
        }
        else
        {
            this.gemsTicker.End = amount;
        }
    }

    private void SetLevelText(int amount)
    {
        this.levelText.SetText(amount.ToString());
    }
    
    private void SetEnergyText(int newAmount, int max, bool immediate = false)
    {
        // Min and Max are set before the value on every call, so a new maximum from the current
        // level applies to this same update.
        this.energyTicker.Min = 0;
        this.energyTicker.Max = max;
        if(immediate)
        {
            this.energyTicker.Initialize(newAmount, newAmount);
        }
        else
        {
            this.energyTicker.End = newAmount;
        }

        this.getMoreEnergyBox.SetActive((newAmount <= MoreEnergyVisibleThreashold));
    }

    private void SetXpSlider(int newValue, PlayerData.PlayerLevelData currentData,
        PlayerData.PlayerLevelData previousData, bool immediate = false)
    {
        int min = 0;
        // Without current level data the ticker is left unchanged and only an error is logged.
        if(currentData == null)
        {
            gtLogger.LogError("tophud", "Cannot update slider value with no current data!");
            return; // bad boy
        }

        int max = currentData.XpCutoff;
        // The range runs from the previous level's cutoff to the current one; e.g. cutoffs 500 and
        // 1200 give 500 to 1200. At max level both ends equal the current cutoff, and with no
        // previous data min stays 0.
        if(currentData.IsMaxLevel)
        {
            min = currentData.XpCutoff; // this makes the bar fill if we are max level
        }
        else if(previousData != null)
        {
            min = previousData.XpCutoff;
        }

        this.xpTicker.Min = min;
        this.xpTicker.Max = max;

        if(immediate)
        {
            this.xpTicker.Initialize(newValue, newValue);
        }
        else
        {
            this.xpTicker.End = newValue;
        }
    }

    private void ValueChangeCallback(string valueName, int newValue)
    {
        // Names must match exactly, and any other value name is ignored. Updates arriving here are
        // never immediate, and energy and XP read the level data current at the time of the event.
        if(String.Compare("cash", valueName) == 0)
        {
            // set cash text
            this.SetCashTextAmount(newValue);
        }
        else if(String.Compare("gems", valueName) == 0)
        {
            // set gems text
            this.SetGemsTextAmount(newValue);
        }
        else if(valueName == "energy")
        {
            // set energy
            this.SetEnergyText(newValue, this.playerDataReference.CurrentLevelData.MaxEnergy);
        }
        else if(valueName == "xp")
        {
            // set xp slider and text
            this.SetXpSlider(newValue, this.playerDataReference.CurrentLevelData,
                this.playerDataReference.PreviousLevelData);
        }
    }
    
    /// <summary>
    /// Reads playerDataReference without a null check, so callers must ensure player data exists,
    /// as Awake and OnPlayerLevel do.
    /// </summary>
    public void SetPlayerLevel(bool immediate)
    {
        this.SetLevelText(this.playerDataReference.CurrentLevel);
        this.SetXpSlider(this.playerDataReference.XP, this.playerDataReference.CurrentLevelData,
            this.playerDataReference.PreviousLevelData, immediate);
    }

    private void OnPlayerLevel(List<PlayerData.LevelReward> rewards)
    {
        // the player leveled up, update the displays
        if(this.playerDataReference != null)
        {
            // A level-up resets the level text and XP with immediate set, so the XP ticker is
            // reinitialised within the new level's range instead of moving End.
            this.SetPlayerLevel(true);
        }
    }
}
