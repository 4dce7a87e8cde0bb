using System;
using UnityEngine;
using pellaNo.Manager;
using System.Collections.Generic;

/// <summary>
/// Wraps one Promo and tracks whether it is active or expired, restoring that state from save data
/// by UniqueId and writing it back when the save manager asks.
/// </summary>
public class SpecialOffer
{
	#region Variables

	// Constants
	private const int currentSaveVersion = 1;
	/// <summary>
	/// Save keys; renaming any of them makes existing saves lose that field, since the constructor
	/// only reads keys it finds.
	/// </summary>
	private const string ExpiredOfferKey = "ExpiredOffer";
	private const string ActiveOfferKey = "ActiveOffer";
	private const string OfferStartTimeKey = "OfferStartTime";
	private const string OfferEndTimeKey = "OfferEndTime";

	// Static data
	private const int PurchaseStatus_All				= 1;
	private const int PurchaseStatus_Payer				= 2;
	private const int PurchaseStatus_NonPayer			= 3;
	public const string SpecialOffer_CrossoverKKFirst	= "crossover_kk_first";
	public const string SpecialOffer_CrossoverKKHFirst	= "crossover_kkh_first";

	// Save variables
	SaveFile SaveData = null;

	// Offer data
	private string localNotificationText;
	private string storeiapid;
	
	// Local pointers
	PromoManager		promoManager;
	Player				player;
	VariableTable		varTable;
	QuestManager		questMan;

	// Runtime data
	private bool		isExpiredOffer;
	private bool		isOfferActive;
	private bool		isValidOffer;
	private uint		offerStartTime;
	private uint		offerEndTime;

	// The wrapped promo
	private Promo data;

	// =============================================
	// Public accessors
	// =============================================

	public Promo Data
	{
		get { return data; }
	}
	public string UniqueId
	{
		get { return Data.PromoID; }
	}
	public string Notification
	{
		get {return localNotificationText; }
	}
	public bool IsActive
	{
		get { return isOfferActive; }
		set	{ isOfferActive = value; }
	}
	public bool IsExpired
	{
		get { return isExpiredOffer; }
		set { isExpiredOffer = value; }
	}
	public string StoreIapId
	{
		get { return storeiapid; }
	}

	#endregion

	// =============================================
	// Instancing
	// =============================================
	
	// custom constructor
	public SpecialOffer (Promo data, string hourNotificationText, string storeiapid)
	{
		this.data = data;
		localNotificationText = hourNotificationText;
		this.storeiapid = storeiapid;

		// Must run before the save lookup, because an invalid offer neither loads save data nor
		// registers for save events.
		IsThisValid();

		if(isValidOffer)
		{
			SaveGameManager saveMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
			
			// Attempt to create from prior save data
			Dictionary<string,object> dict = saveMan.GetSaveData(UniqueId) as Dictionary<string, object>;
			if (dict != null)
			{
				if( dict.ContainsKey(ExpiredOfferKey) )
					isExpiredOffer = (bool)dict[ExpiredOfferKey];
				if( dict.ContainsKey(ActiveOfferKey) )
					isOfferActive = (bool)dict[ActiveOfferKey];

				if (dict.ContainsKey(OfferEndTimeKey))
				{
					// Saved numbers come back boxed as Int64, so they are unboxed to Int64 first;
					// a direct cast to uint would throw.
					offerEndTime = (uint)(Int64)dict[OfferEndTimeKey];
					Data.EndTime = offerEndTime;
				}
				if (dict.ContainsKey(OfferStartTimeKey))
				{
					offerStartTime = (uint)(Int64)dict[OfferStartTimeKey];
					// A zero start time means the offer was never started, so the Promo's
					// configured start value is kept.
					if (offerStartTime > 0)
					{
						Data.StartTime = offerStartTime;
					}
				}

				if (!string.IsNullOrEmpty(localNotificationText) && isOfferActive)
				{
					// Signed delay until one hour before the end; expired or short offers get no reminder.
					int reminder_secs = (int)((Int64)offerEndTime - (Int64)pellaNo.gtTime.SecondsSince1970(false)) - 3600;
					if (reminder_secs > 0)
					{
						// Passes a delay in seconds, as TriggerOfferStart does.
						GameManager.Instance.GetGtComponent<NotificationManager>().ScheduleNotification("offer_" + UniqueId, reminder_secs, localNotificationText);
					}
				}

				UpdateSaveData();
			}
			else
				UpdateSaveData();	// new save data created
			
			// Register for save events
			saveMan.OnGameSaveHighestTriggered += OnSaveTriggered;
		}

		// Cache managers
		promoManager	= GameManager.Instance.GetGtComponent<PromoManager>();
		player			= GameManager.Instance.GetGtComponent<Player>();
		varTable		= GameManager.Instance.GetGtComponent<VariableTable>();
		questMan		= GameManager.Instance.GetGtComponent<QuestManager>();
	}

	#region Checks

	// =============================================
	// Checks
	// =============================================
	public void UpdateOffer()
	{
		// Do nothing if already expired
		if(isExpiredOffer || !isValidOffer)
			return;
		
		// If not used and meets parameters then notify
		if(CheckOfferBecomingActive())
			TriggerOfferStart();
		else if(isOfferActive && pellaNo.gtTime.SecondsSince1970(false) >= offerEndTime)
		{
			// Reaching this point already requires isOfferActive, so this test always passes.
			if(isOfferActive)
				isExpiredOffer = true;
		}
	}

	/// <summary>
	/// Walks the PreviousOffer chain recursively; a chain that loops back on itself never ends.
	/// </summary>
	public bool CheckCanOfferBeActive()
	{
		bool isPrevActive = false;
		if( !string.IsNullOrEmpty(data.PreviousOffer) && null != promoManager.Offers && promoManager.Offers.ContainsKey(data.PreviousOffer) )
		{
			SpecialOffer prevOffer = promoManager.Offers[data.PreviousOffer];
			isPrevActive = prevOffer.CheckCanOfferBeActive();
		}		
		int playerLevel	= player.Data.CurrentLevel;
		// A previous offer that can still be active blocks this one, so chained offers appear one
		// at a time.
		return isOfferActive || (playerLevel >= Data.LevelReq && playerLevel <= Data.LevelReqMax && !isExpiredOffer && isValidOffer && !isPrevActive); // isActive is checked since GDocs changes could occur while an offer is active that violate the level req / total engagements
	}
	public bool CheckOfferBecomingActive()
	{
		bool canActivate = false;
		if(!isOfferActive)
		{
			// No offer starts while a chat is active or a call chat is pending.
			bool canOfferBeActive = CheckCanOfferBeActive() && questMan.ActiveChat == null && !questMan.HasCallChat;
			if(canOfferBeActive)
			{
				// Check player payer status
				if(Data.PlayerPurchaseStatus == PurchaseStatus_All)
				{
					canActivate = true;
				}
				else if(Data.PlayerPurchaseStatus == PurchaseStatus_Payer && varTable.GetValue("has_purchased_iap") == 1)
				{
					canActivate = true;
				}
				else if(Data.PlayerPurchaseStatus == PurchaseStatus_NonPayer && varTable.GetValue("has_purchased_iap") == 0)
				{
					canActivate = true;
				}

				// Check crossover
				else if(Data.PromoType == PromoTypes.Crossover)
				{
					// Always default to requiring condition for Crossover promos
					canActivate = false;
					
					// Check for crossover promos
					CrossoverManager crossoverMan = GameManager.Instance.GetGtComponent<CrossoverManager>();
					if(crossoverMan!=null && !crossoverMan.IsDisabled() && crossoverMan.HasReceivedVars() && varTable!=null && varTable.GetValue("awarded_kkh_crossover_rewards")!=1)
					{
						Boolean isKkFirst = Data.PromoID == SpecialOffer_CrossoverKKFirst;
						Boolean isKkhFirst = Data.PromoID == SpecialOffer_CrossoverKKHFirst;
						String promoShown = crossoverMan.GetCrossoverVar(0, "promo_shown");
						Int32 showStatus;
						// A promo_shown value that does not parse is treated as the other game not
						// being installed, and only the KK-first offer may start.
						if(Int32.TryParse(promoShown, out showStatus))
						{
							// Check whether neither have been shown: In this case we only want KK first promo
							if(showStatus==0 && isKkFirst)
							{
								gtLogger.Log("Activating KK first promo");
								canActivate = true;
								crossoverMan.SetVar("promo_shown", "1");	// KK promo shown...
							}

							// Check whether KK has been shown: In this case we only want the KKH first promo
							else if(showStatus==1 && isKkhFirst)
							{
								gtLogger.Log("Activating KKH first promo");
								canActivate = true;
								crossoverMan.SetVar("promo_shown", "2");					// KKHD promo shown...
								// Reaching the KKH-first state raises a flag for the reward; the
								// reward itself is granted elsewhere.
								varTable.SetValue("pending_kkh_crossover_rewards", 1);	// ...and we leave the reward to be handled by the Lucky Soon trigger
							}
						}
						else
						{
							// Check whether KKH is not installed: In this case we only want to show the KK promo
							if(isKkFirst)
							{
								// Activate this offer - which is the KK first promo that doesn't require KKH to be installed
								gtLogger.Log("Activating KK first promo - no KKH installed");
								canActivate = true;
								crossoverMan.SetVar("promo_shown", "1");	// KK promo shown...
							}
						}
						
						// If one activates, make sure we expire the other
						if(canActivate)
						{
							if(isKkFirst)
							{
								gtLogger.Log("Expiring KKH first promo");
								if(promoManager.Offers.ContainsKey(SpecialOffer_CrossoverKKHFirst))
									promoManager.Offers[SpecialOffer_CrossoverKKHFirst].IsExpired = true;
							}
							else if(isKkhFirst)
							{
								gtLogger.Log("Expiring KK first promo");
								if(promoManager.Offers.ContainsKey(SpecialOffer_CrossoverKKFirst))
									promoManager.Offers[SpecialOffer_CrossoverKKFirst].IsExpired = true;
							}
						}
					}
				}
				
				// Check custom validation
				if( canActivate && CheckForExtraData() )
				{
					canActivate = true;
				}
				else if( canActivate && !CheckForExtraData() )
				{
					canActivate = false;
				}
			}
			else
				return false;
		}

		return canActivate;
	}
	#endregion

	public void TriggerOfferStart()
	{
		isOfferActive = true;

		// Before start, StartTime holds the offer length in seconds, not a timestamp. For example,
		// 86400 started at 1000 gives end 87400.
		uint time = data.StartTime;
		offerStartTime = pellaNo.gtTime.SecondsSince1970(false);
		offerEndTime = offerStartTime + time;

		data.StartTime = offerStartTime;
		data.EndTime = offerEndTime;
		
		// Compute delay
		int seconds_since_trigger = (int)(offerEndTime - pellaNo.gtTime.SecondsSince1970(false));
		int reminder_secs = seconds_since_trigger - 3600;
		
		UpdateSaveData();
        // Offers one hour long or shorter get no reminder.
        if (!string.IsNullOrEmpty(localNotificationText) && (reminder_secs) > 0)
		{
			GameManager.Instance.GetGtComponent<NotificationManager>().ScheduleNotification("offer_" + UniqueId, reminder_secs, localNotificationText);
		}
		
		// Open the promos screen to notify the player
		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Promos", false, string.Empty);
	}
	public void TriggerOfferEnd()
	{
		isOfferActive = false;
		isExpiredOffer = true;
        // Sets StartTime to EndTime, which leaves the offer with no remaining length.
        data.StartTime = data.StartTime = data.EndTime;

		UpdateSaveData();
        if (!string.IsNullOrEmpty(localNotificationText))
			GameManager.Instance.GetGtComponent<NotificationManager>().RemoveNotification("offer_" + UniqueId);
		
		// Check for specific effects
		if( data.PromoID == "rising_star_2" )
		{
			VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
			if( vars )
				vars.SetValue("rising_star_offer2", 1);
		}
	}

	private bool CheckForExtraData()
	{
		return true;
	}
	private void IsThisValid()
	{
		isValidOffer = true;
	}
	
	// =============================================
	// Saving and loading
	// =============================================
	private void UpdateSaveData()
	{
		// The first call builds the SaveFile with AddToSave; later calls only update its fields.
		if (SaveData !=  null)
		{
			SaveData.UpdateInSave(ExpiredOfferKey, isExpiredOffer);
			SaveData.UpdateInSave(ActiveOfferKey, isOfferActive);
			SaveData.UpdateInSave(OfferEndTimeKey, offerEndTime);
			SaveData.UpdateInSave(OfferStartTimeKey, offerStartTime);
		}
		else
		{
			// new save data
			if (!string.IsNullOrEmpty(UniqueId))
			{
				SaveData = new SaveFile(new SaveMetaData(UniqueId, currentSaveVersion));
				SaveData.AddToSave(ExpiredOfferKey, isExpiredOffer);
				SaveData.AddToSave(ActiveOfferKey, isOfferActive);
				SaveData.AddToSave(OfferEndTimeKey, offerEndTime);
				SaveData.AddToSave(OfferStartTimeKey, offerStartTime);
			}
			else
				gtLogger.LogError("Save", "A Special offer's save data is bad!");
		}
	}
	private bool OnSaveTriggered(string bucket)
	{
		if (SaveData != null)
		{
			// Dirty is read before DoFinalize, which may clear it.
			bool dirt = SaveData.Dirty;
			if (SaveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(SaveData, bucket, dirt);
				return true;
			}
		}
		
		gtLogger.LogWarning("SpecialOffer", "Failed to finalize save data!");
		return false;
	}
}
