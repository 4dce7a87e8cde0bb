/*
 * Loads promotion definitions from CSV assets at startup: an event timetable, an offers list
 * pointing to one promo file per offer, and per-currency free-offer thresholds. Every frame it
 * picks the current event and moves promos between an inactive and an active dictionary, judging
 * each by time window, level, gender, variable-table range and kill switch, then auto-opens a
 * promo screen when the UI is idle. When the event changes, that event's promo file becomes the
 * new inactive set, and each activation or deactivation raises OnPromoChanged and keeps a
 * per-promo progress dictionary in step. That progress and the last auto-open time go into a
 * versioned save file, which is handed to the save manager whenever it triggers a save.
 * OnPostLoadInit must run first, and Update stays idle until both that has finished and
 * OnPostFadeIn has cleared the fading flag.
 */
using System;
using System.Globalization;
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.Utilities;
using pellaNo.Manager;

/// <summary>
/// The point of interaction for all promos for players. Responsible for time (online/offline), level requirements and live ops of promos 
/// </summary>
public class PromoManager : gtComponent
{
	/// <summary>
	/// The save version number. Please remember to increment this when the save format changes.
	/// </summary>
	private const int currentSaveVersion = 1;
    /// <summary>
    /// Save-file key for lastAutoOpenTime, shared by SetupSaveData, UpdateSaveData and
    /// LoadSavedData so writing and reading agree.
    /// </summary>
    private const string lastAutoOpenTimeKey = "last_open";
	#region Vars
	#region Events
		/// <summary>
		/// Raised by UpdateCurrentEvent only when the current event changes to a different non-null
		/// event, after that event's promos have been loaded into inactivePromos.
		/// </summary>
		public delegate void CurrentEventChanged(PromoEvent promoEvent);
		public CurrentEventChanged OnCurrentEventChanged;
		
		/// <summary>
		/// Invoked once for each promo that UpdateActivePromos activates or ends, after the
		/// dictionaries have already been updated.
		/// </summary>
		public delegate void PromoActivated(Promo promo);
		public PromoActivated OnPromoChanged;
	#endregion

    /// <summary>
    /// Set by GetCurrentEvent; it keeps its last value while no events were parsed, and becomes
    /// null when events exist but none matches the player now.
    /// </summary>
    private PromoEvent currentEvent;

    public PromoEvent CurrentEvent { get { return currentEvent; } }

	[SerializeField]
	private TextAsset eventTimingCsv;
	[SerializeField]
	private TextAsset offersCsv;
	[SerializeField]
	private TextAsset freeOffersCsv;
	[SerializeField]
	private string[] promoResourcePaths;
	#region Events CSV items
		/// <summary>
		/// Minimum column count for an event_timing row; shorter rows are skipped with a warning.
		/// The PromoEvent constructor reads indices 0 to 8 without checks, so this must stay at
		/// least 9.
		/// </summary>
		private readonly int csvColumns = 9;
		/// <summary>
		/// Filled once by ParseEventTimingCsv in file order; GetCurrentEvent returns the first
		/// entry that matches, so row order decides which of two overlapping events wins.
		/// </summary>
		private List<PromoEvent> csvEvents = new List<PromoEvent>();
	#endregion

	/// <summary>
	/// Every SpecialOffer built from the offers list, including ones whose UniqueId repeats an
	/// earlier one; UpdateActivePromos refreshes each of them every frame.
	/// </summary>
	private List<SpecialOffer> allOffers;
	
	#region Promo vars
		#region Live Promos vars
			/// <summary>
			/// Promos currently live for the player, keyed by PromoID. After UpdateActivePromos
			/// applies its changes, a promo it moved sits in this dictionary or in inactivePromos,
			/// not both.
			/// </summary>
			private Dictionary<string, Promo> activePromos = new Dictionary<string, Promo>();
			public Dictionary<string, Promo> ActivePromos { get { return activePromos; } }
		
			/// <summary>
			/// Promos from the current event's file that are not live yet, plus ended ones put
			/// back; UpdateCurrentEvent replaces it wholesale on an event change.
			/// </summary>
			private Dictionary<string, Promo> inactivePromos = new Dictionary<string, Promo>();
		#endregion
	
		#region Offers vars
			/// <summary>
			/// Keyed by SpecialOffer.UniqueId; when two offers share one, only the first parsed is
			/// kept here, while allOffers holds both.
			/// </summary>
			private Dictionary<string, SpecialOffer> offersLookup; // an optimized lookup table for offers lists
			public Dictionary<string, SpecialOffer> Offers { get { return offersLookup; } }
			/// <summary>
			/// Per-currency thresholds keyed by the first column of the free offers CSV; stays null
			/// if that CSV could not be loaded, which the free-offer queries treat as no offer.
			/// </summary>
			private Dictionary<string, FreeOffer> FreeOffers { get; set; }

			/// <summary>
			/// Lets other code record an open time; OpenActivePromos compares it with each promo's
			/// OpenDelay for timed auto-opens.
			/// </summary>
			public uint LastAutoOpenTime { set { lastAutoOpenTime = value; } }
		#endregion
		
	#endregion

	#region Save Info
		/// <summary>
		/// Identifier of this manager's data in the save system, used both to fetch saved data and
		/// in the metadata of the file written back.
		/// </summary>
		private readonly string saveDataId = "Promos";
		private SaveFile saveData;
        
		
		/// <summary>
		/// Currently saved carried over data items
		/// </summary>
		private Dictionary<string, int> savedPromoProgress = new Dictionary<string, int>();
	#endregion

	private bool firstFade = true;
	/// <summary>
	/// Starts true so Update does nothing until the first OnPostFadeIn; OnPreSceneChange sets it
	/// again on each scene change, and CanAutoOpenPromoScreen also refuses while it is set.
	/// </summary>
	private bool isFading = true;
	/// <summary>
	/// Should we show the reward popups for promos we unlocked while in the game?
	/// </summary>
	private bool showStartNotif = false;
	
	/// <summary>
	/// Scratch lists cleared and refilled on every UpdateActivePromos call: promos to move into,
	/// and out of, activePromos.
	/// </summary>
	private List<Promo> setActivePromos = new List<Promo>();
	private List<Promo> setInactivePromos = new List<Promo>();
	
	/// <summary>
	/// Cached in OnPostLoadInit; GetCurrentEvent and UpdateActivePromos log an error and return
	/// early while it is missing.
	/// </summary>
	private Player player;
    /// <summary>
    /// Seconds since 1970 used as the reference for timed auto-opens. Reset to 0 whenever a promo
    /// activates and saved under lastAutoOpenTimeKey.
    /// </summary>
    private uint lastAutoOpenTime;
	#endregion
	

	#region Init
	/// <summary>
	/// Load the data, read the CSV files and init the relative variables
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		
		// get the dependancies
		player = GameManager.Instance.GetGtComponent<Player>();
		
		// setup and read CSV files
		ParseEventTimingCsv();

        // The CSVs are parsed before UpdateCurrentEvent and UpdateActivePromos because those read
        // csvEvents and allOffers.
        ParseOffersCsv();
        ParseFreeOffersCsv();
		
		// Picks the event and loads its promo file into inactivePromos, so the saved-progress loop
		// below can find those promos by id.
		UpdateCurrentEvent();
		
        SaveGameManager save = GameManager.Instance.GetGtComponent<SaveGameManager>();

		// load the latest save file We have
		Dictionary<string, object> promoData = (Dictionary<string, object>)save.GetSaveData(saveDataId);
		// With saved data, LoadSavedData fills savedPromoProgress and lastAutoOpenTime first;
		// SetupSaveData then builds the save file from those values and UpdateSaveData writes them
		// into it. Without saved data the file starts from the empty defaults.
		if(promoData != null)
        {
			LoadSavedData(promoData);
			
			// if the save file was old, then we need to update it
			SetupSaveData();
			UpdateSaveData();
		}
		else
		{
			SetupSaveData();
		}
		
		// Runs after loading so that promos activating now take their progress from
		// savedPromoProgress.
		UpdateActivePromos();
        // From here on, the save manager calls OnSaveTriggered whenever it saves.
        save.OnGameSaveHighestTriggered += OnSaveTriggered;


		// load any saved promos
		if(savedPromoProgress != null)
		{
			// Set when a saved entry belongs to an ended promo, so the save file is refreshed once
			// after the loop rather than per entry.
			bool dirty = false;
			
			// create a cache since we need to remove saved promos from the dictionary
			Dictionary<string, int> promosCache = new Dictionary<string, int>();
			// Enumerating a copy lets the loop below remove entries from savedPromoProgress;
			// removing from a Dictionary while enumerating it throws InvalidOperationException.
			foreach(KeyValuePair<string, int> saved in savedPromoProgress)
				promosCache.Add(saved.Key, saved.Value);
			
			foreach(KeyValuePair<string, int> saved in promosCache)
			{
				// if the saved promo is currently active, then we absorb the data
				if(activePromos.ContainsKey(saved.Key))
				{
					activePromos[saved.Key].UpdateFromSaveData(saved.Value);
				}
				// otherwise, the saved promo should actually be ended so we need to mark it as such
				else if(inactivePromos.ContainsKey(saved.Key))
				{
					inactivePromos[saved.Key].UpdateFromSaveData(saved.Value);
					// Progress is restored before EndPromo, which then drops the promo's saved
					// entry.
					EndPromo(inactivePromos[saved.Key]);
					dirty = true;
				}
				// couldn't find a reference to the save promo, something's gone wrong, kill the entry
				else
				{
					// Dropping an unknown id here does not set dirty, so the save file only loses
					// it at the next refresh triggered elsewhere.
					savedPromoProgress.Remove(saved.Key);
					gtLogger.LogWarning("manager", "Saved promo no longer exists in the list of loaded promos.");
				}
			}
			
			if(dirty)
				UpdateSaveData();
		}

		// Any active event promo that already has progress sets the start notification flag, which
		// OnPostFadeIn consumes after the next fade-in.
		foreach(Promo p in GetSortedActivePromos())
		{
			if(p.PromoType == PromoTypes.EventPromo && p.CurrentEventProgress > 0)
				showStartNotif = true;
		}
	}
	#endregion

	#region Functionality Methods

	/// <summary>
	/// Per-frame driver, gated on post-load init, fade state and server time sync. It refreshes the
	/// event first, then moves promos between the sets, then tries a timed auto-open, so a promo
	/// activated this frame can already be opened.
	/// </summary>
	public new void Update() {
		if(!postLoadInitDone || isFading)
			return;

		// while syncing with the server, we prevent any event behavior, so none of the promo behaviours need to watch for this, only here
		if(GameManager.Instance.SyncingTimeWithServer)
			return;

		// base.Update runs only once all the gates above have passed.
		base.Update();
		
		UpdateCurrentEvent();
		UpdateActivePromos();
		OpenActivePromos(true);
	}

	
	/// <summary>
	/// Setting the flag stops Update and blocks auto-open until OnPostFadeIn clears it.
	/// </summary>
	public override void OnPreSceneChange(gtLocationData sceneData)
	{
		// Local Promos on all scene changes
		isFading = true;
	}
		
	
	public override void OnPostFadeIn(gtLocationData sceneData)
	{
		base.OnPostFadeIn(sceneData);
		
		// The flag set in OnPostLoadInit is used once: each active event promo with progress gets
		// AwardEventProgress(0, true), then the flag is cleared so later fade-ins skip this.
		if(showStartNotif)
		{
			foreach(Promo p in GetSortedActivePromos())
			{
				if(p.PromoType == PromoTypes.EventPromo && p.CurrentEventProgress > 0)
				{
					p.AwardEventProgress(0, true);
				}
			}
			
			showStartNotif = false;
		}
		
		if(firstFade)
			firstFade = false;
		
		// Cleared last, so Update and auto-open resume from the next frame.
		isFading = false;
	}
	
	
	/// <summary>
	/// True when at least one active promo is not cheater-blocked; an empty dictionary gives false.
	/// Promos in their grace period count here, unlike in NumActivePromos.
	/// </summary>
	public bool HasActivePromo()
	{
		bool hasUnblockedPromo = false;
		foreach(Promo p in activePromos.Values)
		{
			if(!IsPromoCheaterBlocked(p))
				hasUnblockedPromo = true;
		}
		
		return activePromos.Count > 0 && hasUnblockedPromo;
	}
	
	
	/// <summary>
	/// Checks each active promo's id against the keys of offersLookup and stops at the first hit.
	/// </summary>
	public bool HasActiveOffer()
	{
		foreach(Promo p in activePromos.Values)
		{
			if(offersLookup.ContainsKey(p.PromoID))
				return true;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Counts active promos that are neither in their grace period nor cheater-blocked, e.g. three
	/// active promos with one in grace gives 2.
	/// </summary>
	public int NumActivePromos()
	{
		int n = 0;
		foreach(Promo p in activePromos.Values)
		{
			if(!p.IsInGracePeriod && !IsPromoCheaterBlocked(p))
				++n;
		}
		
		return n;
	}
		
	
	/// <summary>
	/// Includes promos in their grace period and cheater-blocked ones.
	/// </summary>
	public bool IsPromoActive(string promoID)
	{
		return activePromos.ContainsKey(promoID);
	}


	/// <summary>
	/// Promos that are hidden from players flagged as full cheaters
	/// </summary>
	public bool IsPromoCheaterBlocked(Promo promo)
	{
		// Only players flagged IsFullCheater are affected, and only for the six listed types;
		// Offer promos and any type not listed are never blocked.
		if(player != null && player.IsFullCheater)
		{
			if(promo.PromoType == PromoTypes.Clothing || promo.PromoType == PromoTypes.Crossover || promo.PromoType == PromoTypes.EventPromo
				|| promo.PromoType == PromoTypes.Featured || promo.PromoType == PromoTypes.Giftbox || promo.PromoType == PromoTypes.Community)
			{
				return true;
			}
		}
		
		return false;
	}


	/// <summary>
	/// Call this whenever the player rewards points directly to the event for time spent playing instead of direct actions
	/// </summary>
	/// <param name="amount">Amount to reward</param>
	public void RewardActiveEventPromoProgress(int amount)
	{
		// Goes through the Promo overload, so the grace-period check applies; with no event promo
		// outside grace, nothing is awarded.
		Promo promo = GetActiveEventPromo();
		if(promo != null)
			RewardEventPromoProgress(promo, amount);
	}
	
	
	/// <summary>
	/// Resolves the id; inactive or unknown ids only log a warning and award nothing.
	/// </summary>
	public void RewardEventPromoProgress(string promoID, int amount)
	{
		if(activePromos.ContainsKey(promoID))
		{
			RewardEventPromoProgress(activePromos[promoID], amount);
		}
		else if(inactivePromos.ContainsKey(promoID))
		{
			gtLogger.LogWarning("manager", "Attempting to award to inactive promo: " + promoID);
		}
		else
		{
			gtLogger.LogWarning("manager", "Attempting to award to non-existant promo: " + promoID);
		}
	}
	
	
	public void RewardEventPromoProgress(Promo promo, int amount)
	{
		// Promos not in activePromos or in their grace period are ignored without a warning.
		if(activePromos.ContainsKey(promo.PromoID) && !promo.IsInGracePeriod)
			promo.AwardEventProgress(amount);
	}
	
	
	/// <summary>
	/// Insertion sort into ascending Priority. Each promo goes before the first entry with a
	/// strictly greater Priority, so equal priorities keep dictionary order: priorities 3, 1, 3
	/// come out as 1, 3, 3. Completed clothing promos are left out.
	/// </summary>
	public List<Promo> GetSortedActivePromos()
	{
		List<Promo> list = new List<Promo>();
		foreach(KeyValuePair<string, Promo> p in activePromos)
		{
			Promo promo = p.Value;
			bool inserted = false;
            if (promo.PromoComplete && promo.PromoType == PromoTypes.Clothing)
            {
                continue;
            }
			for(int i = 0; i < list.Count; ++i)
			{
				if(promo.Priority < list[i].Priority)
				{
					list.Insert(i, promo);
					inserted = true;
					break;
				}
			}
			
			if(!inserted)
				list.Add(promo);
		}
		
		return list;
	}
	
	
	/// <summary>
	/// Returns null rather than throwing for ids that are not active.
	/// </summary>
	public Promo GetActivePromo(string promoID)
	{
		if(activePromos.ContainsKey(promoID))
			return activePromos[promoID];
		
		return null;
	}


    /// <summary>
    /// Retrieves the first active promo of provided type, null if none found
    /// </summary>
    /// <param name="promoType">The type of promo to grab</param>
    /// <returns></returns>
    public Promo GetActivePromo(PromoTypes promoType)
    {
        // Returns the first match in dictionary enumeration order, not by priority; promos in
        // grace period are included.
        foreach (Promo p in activePromos.Values)
        {
            if (p.PromoType == promoType)
                return p;
        }
        return null;
    }

	
	/// <summary>
	/// Unlike GetActivePromo(PromoTypes.EventPromo), this skips event promos that are in their
	/// grace period.
	/// </summary>
	public Promo GetActiveEventPromo()
	{
		foreach(KeyValuePair<string, Promo> p in activePromos)
		{
			if(p.Value.PromoType == PromoTypes.EventPromo && !p.Value.IsInGracePeriod)
			{
				return p.Value;
			}
		}
		
		return null;
	}
	
	
	/// <summary>
	/// Only refreshes ids already tracked; promos UpdateActivePromos never registered are not added
	/// here. Each tracked update is written into the save file data at once.
	/// </summary>
	public void UpdateSavedPromo(Promo promo)
	{
		if(savedPromoProgress.ContainsKey(promo.PromoID))
		{
			savedPromoProgress[promo.PromoID] = promo.CurrentEventProgress;
			UpdateSaveData();
		}
	}

	/// <summary>
	/// Video button visibility per currency. An override flag in the variable table shows it
	/// outright until the daily view cap is reached. Otherwise level, session count, time in game,
	/// remaining views, the linked offer's expiry and payer status must all pass. Unknown
	/// currencies give false.
	/// </summary>
	public bool CanSeeFreeVideoOffers(string currency)
	{
		if(FreeOffers != null && FreeOffers.ContainsKey(currency))
		{
			FreeOffer offer = FreeOffers[currency];
			
			bool videoExpiredInactive = false;
			// If VideoExpiredOffer names an offer missing from Offers, videoExpiredInactive stays
			// false and only the override path can show the button.
			if(String.IsNullOrEmpty(offer.VideoExpiredOffer))
			{
				// no offer set as expired in CSV, do not need to wait for expiry
				videoExpiredInactive = true;
			}
			else if(Offers.ContainsKey(offer.VideoExpiredOffer))
			{
				// video expired offer in CSV and NOT expired, then certain conditions met to see video button
				videoExpiredInactive = Offers[offer.VideoExpiredOffer].IsExpired;
			}
			
			// Compares the offer's MadePurchase rule with the player's paying status.
			bool purchaseType = PurchaseStatePassed(offer);
			VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();

			// reset variable table entries if day is over
			if(variables.GetValue(currency + "_resetTime") != 0 && variables.GetValue(currency + "_resetTime") <= pellaNo.gtTime.SecondsSince1970())
			{
				// Fires only when a nonzero stored reset time is at or before now; both the count
				// and the reset time go back to 0, and a stored 0 never triggers this branch.
				variables.SetValue(currency + "_viewTimes", 0);
				variables.SetValue(currency + "_resetTime", 0);
			}

			// get the right amount of free videos from the CSV
			int freeVideoAmount = player.IsNonPaying ? offer.DailyTimesNonPayer : offer.DailyTimesPayer;

			// grab test bucket
			bool overrideBucketSet = variables.GetValue("seen_free_video_button_" + currency) == 1 || variables.GetValue("seen_free_button") == 1;

			// force the button off if we reach the CSV's value
			if(variables.GetValue(currency + "_viewTimes") >= freeVideoAmount)
				overrideBucketSet = false;
			
			// player has seen the video enough times to see the sign always now
			if(overrideBucketSet)
				return true;
			
			// need to pass level reqs
			if(	player.Data.CurrentLevel >= offer.VideoLevel
				&& GameManager.Instance.Sessions >= offer.VideoSessions
				&& GameManager.Instance.GetTotalTimeInGame() >= offer.VideoTimeSinceInstall
				&& variables.GetValue(currency + "_viewTimes") < freeVideoAmount
				&& videoExpiredInactive
				&& purchaseType)
			{
				// Example: a payer with DailyTimesPayer 3 and 3 views already fails here even with
				// every other threshold met, and the same cap cleared the override above.
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same pattern as CanSeeFreeVideoOffers for the other-offers button, with its own thresholds
	/// and no daily cap, so the override flags always show it.
	/// </summary>
	public bool CanSeeFreeOtherOffers(string currency)
	{
		if(FreeOffers != null && FreeOffers.ContainsKey(currency))
		{
			FreeOffer offer = FreeOffers[currency];
			VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();
			
			bool offerExpired = false;
			// An offer named in OffersExpiredOffer counts only once it is expired and while
			// has_purchased_iap is 0. A name missing from Offers leaves offerExpired false, so
			// only the override can show the button.
			if(String.IsNullOrEmpty(offer.OffersExpiredOffer))
			{
				// no offer set as expired in CSV, do not need to wait for expiry
				offerExpired = true;
			}
			else if(Offers.ContainsKey(offer.OffersExpiredOffer))
			{
				// got offer, but needs to be expired and haven't bought an iap yet (store available also), then want different button
				offerExpired = Offers[offer.OffersExpiredOffer].IsExpired && variables.GetValue("has_purchased_iap") == 0;
			}
			
			
			bool purchaseType = PurchaseStatePassed(offer);
			// grab test bucket
			bool overrideBucketSet = variables.GetValue("seen_free_offers_button_" + currency) == 1 || variables.GetValue("seen_free_button") == 1;


			// player has seen the video enough times to see the sign always now
			if(overrideBucketSet)
				return true;


			// need to pass level reqs
			if(	player.Data.CurrentLevel >= offer.OffersLevel
				&& GameManager.Instance.Sessions >= offer.OffersSessions
				&& GameManager.Instance.GetTotalTimeInGame() >= offer.OffersTimeSinceInstall
				&& offerExpired
				&& purchaseType)
			{
				// Example: a level 10 player with OffersLevel 12 fails here regardless of sessions
				// and time in game.
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unknown currencies, a missing FreeOffers table and players below TagPopupsLevel all give
	/// false.
	/// </summary>
	public bool MeetsVideoButtonLevelReq(string currency)
	{
		bool result = false;
		if(FreeOffers != null && FreeOffers.ContainsKey(currency) && player.Data.CurrentLevel >= FreeOffers[currency].TagPopupsLevel)
			result = true;

		return result;
	}

	/// <summary>
	/// Returns true as soon as any offer in allOffers reports that it is becoming active, scanning
	/// in parse order.
	/// </summary>
	public bool IsOfferLaunching()
	{
		foreach (SpecialOffer offer in allOffers)
		{
			if (offer.CheckOfferBecomingActive())
				return true;
		}

		return false;
	}

    /// <summary>
    /// Linear search on the offer's Promo id, not on UniqueId as Offers uses; returns the first
    /// match or null.
    /// </summary>
    public SpecialOffer GetSpecialOffer(string promoId)
    {
        for (int i = 0; i < allOffers.Count; i++)
        {
            if (allOffers[i].Data.PromoID == promoId)
            {
                return allOffers[i];
            }
        }
        return null;
    }
	#endregion

	#region Reward
	
	/// <summary>
	/// Rewards the promo reward.
	/// </summary>
	/// <returns><c>true</c>, if promo reward was given, <c>false</c> otherwise.</returns>
	/// <param name="reward">Reward.</param>
	public bool GivePromoReward(PromoReward reward, bool dropCurrency, PromoTypes promoType, int currentEventProgress, string promoId)
	{
		// Event promo rewards are bought with event progress: a cost of 50 against progress 40
		// returns false. Progress is only compared here, not deducted.
		if(promoType == PromoTypes.EventPromo && reward.Cost > currentEventProgress)
		{
			gtLogger.LogWarning("manager", "Attempting to give reward which costs too much: " + promoId);
			return false;
		}
		
		// This local player shadows the cached field and is fetched anew on each call.
		Player player = GameManager.Instance.GetGtComponent<Player>();
		
		// Make sure we have content to give
		if(reward.RewardType == PromoRewardTypes.Clothing)
		{
			// Clothing needs both girl columns (StringValue1 and 2) for girls, or both boy columns
			// (3 and 4) for boys; otherwise nothing is given and false is returned.
			if( (player.Sex == Player.SexType.girl && (string.IsNullOrEmpty(reward.StringValue1) || string.IsNullOrEmpty(reward.StringValue2)))
				|| (player.Sex == Player.SexType.boy && (string.IsNullOrEmpty(reward.StringValue3) || string.IsNullOrEmpty(reward.StringValue4))) )
			{
				return false;
			}
		}
		
		switch(reward.RewardType)
		{
			case PromoRewardTypes.Currency:
				// For Giftbox promos, currency and clothing rewards are not granted here, but the
				// method still returns true.
				if(promoType != PromoTypes.Giftbox)
				{
					RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
					// With dropCurrency and a RewardManager, the currency spawns at the main
					// camera's position. Otherwise it is credited straight to player data:
					// "energy" through GainEnergy, any other name through IncrementValue keyed by
					// StringValue1.
					if(dropCurrency && rewardManager)
					{
						rewardManager.GenerateReward(Camera.main.transform.position, reward.StringValue1, reward.Amount);
					}
					else
					{
						switch (reward.StringValue1)
						{
							case "energy":
								if (player != null)
								{
									player.Data.GainEnergy(reward.Amount, true);
								}
								else
								{
									gtLogger.LogError("game", "Player instance not found! Can't apply energy rewards of non-existant player.");
									return false;
								}
								break;
							default:
								if (player != null)
								{
									player.Data.IncrementValue(reward.StringValue1, reward.Amount);
								}
								else
								{
									gtLogger.LogError("game", "Player instance not found! Can't increment costs of non-existant player.");
									return false;
								}
								break;
						}
					}
				}
				break;
			case PromoRewardTypes.Clothing:
				if(promoType != PromoTypes.Giftbox)
				{
					// Girls get StringValue1 and boys StringValue3, looked up in the store for the
					// player's sex.
					string itemToReward = player.Sex == Player.SexType.girl ? reward.StringValue1 : reward.StringValue3;
					StoreItem item = GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(player.Sex, itemToReward);
					
					// A missing item or one already unlocked logs an error and returns false.
					if(item != null && !player.CustomizationHandler.IsItemUnlocked(itemToReward))
					{
						player.CustomizationHandler.UnlockItem(item.Name);
						UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
						uiManager.ActivateBreadCrumbCallouts("Customization", item.Name);

						//handle flat leg stuff
						if (player.CustomizationHandler.FlashScene != null)
						{
							pellaNo.Rendering.Customization custo = player.CustomizationHandler.FlashScene.GetSceneData().GetCustomization(item.Name);
							if (custo != null && custo.slot == "tights")
							{
								// A tights item also unlocks its flat twin. A name containing
								// "_flat" is cut at its last occurrence, so "a_flat" gives "a",
								// and a name without it gets "_flat" appended.
								int trimSpot = item.Name.LastIndexOf("_flat");
								string flatName = trimSpot != -1 ? item.Name.Substring(0, trimSpot) : item.Name + "_flat";

								player.CustomizationHandler.UnlockItem(flatName);
								uiManager.ActivateBreadCrumbCallouts("Customization", flatName);
							}
						}
						
					}
					else
					{
						gtLogger.LogError("game", "Trying to reward non-existant or already awarded item: " + itemToReward);
						return false;
					}
				}
				
				break;
			case PromoRewardTypes.Giftbox:
				// Without a GachaManager the giftbox is not unlocked and false is returned.
				GachaManager gacha = GameManager.Instance.GetGtComponent<GachaManager>();
				if(gacha)
				{
					gacha.UnlockGiftbox(reward.StringValue1, reward.Amount);
				}
				else
				{
					gtLogger.LogWarning("game", "Unable to reward giftbox. UI Manager not found!");
					return false;
				}
				
				break;
			case PromoRewardTypes.Sticker:
				// The sticker is recorded as the variable "event_" plus StringValue1 set to 1,
				// then its callout is made visible and breadcrumbed under Selfie.
				string stickerName = string.Format("event_{0}", reward.StringValue1);
				GameManager.Instance.GetGtComponent<VariableTable>().SetValue(stickerName, 1);
                GameManager.Instance.GetGtComponent<UIManager>().EnableCalloutVisibility(reward.StringValue1, true);
                GameManager.Instance.GetGtComponent<UIManager>().ActivateBreadCrumbCallouts("Selfie", reward.StringValue1);
				break;
		}
		
		// Also reached for reward types the switch does not handle, which grant nothing.
		return true;
	}
	
	
	/// <summary>
	/// Open the giftbox unlock screen.
	/// </summary>
	/// <param name="popoup">UIPopup reference</param>
	/// <param name="giftboxes">Reference to the gifboxes to show on the select screen.</param>
	public void OpenGiftboxes(GiftContentsPopup popoup, string[] giftboxes)
	{
		// With a PromoScreen present, the current promo's id goes to GiftSelect along with the
		// giftboxes; otherwise only the giftboxes and the "Promos" source are passed.
		UIManager UiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if(UiManager)
		{
			PromoScreen promoScreen = GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<PromoScreen>();
			if(promoScreen)
				UiManager.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(giftboxes, null, "Promos", promoScreen.CurrentPromo.PromoID));
			else // outside of promos, so there's no promo reference to show the icons for
				UiManager.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(giftboxes, null, "Promos"));
		}
		else
		{
			gtLogger.LogWarning("game", "Unable to reward giftbox. UI Manager not found!");
		}
	}
	#endregion

	#region Utility
	/// <summary>
	/// Triggers the promo popup if we can auto open one, otherwise this method does nothing if we cannot
	/// </summary>
	/// <param name="timed">Should the promo's open delay be respected</param>
	private void OpenActivePromos(bool timed = false)
	{
		// Opens at most one promo: the first non-Offer, non-blocked promo in dictionary order
		// whose delay has passed. When timed, now minus OpenDelay must be at least
		// lastAutoOpenTime: now 1000, delay 100 and last 850 give 900 ≥ 850, so it opens.
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if(uiManager != null && CanAutoOpenPromoScreen())
		{
            uint currTime = pellaNo.gtTime.SecondsSince1970();
            // trigger the promo only if one exists and meets all criteria, only one promo can be open at a time anyway
            foreach (Promo p in activePromos.Values)
            {
                // Because lastAutoOpenTime drops to 0 on every activation, this check then passes
                // for any active promo.
                if (p.PromoType != PromoTypes.Offer && (!timed || currTime - p.OpenDelay >= lastAutoOpenTime) && !IsPromoCheaterBlocked(p))
                {
                    uiManager.OpenScreen("Promos", p.PromoID);
                    break;
                }
            }
		}
	}

	
	
	/// <summary>
	/// PaidAndNonPaid always passes, Paid needs a paying player and NonPaid a non-paying one. None,
	/// or any other value cast into the enum, fails.
	/// </summary>
	private bool PurchaseStatePassed(FreeOffer freeOffer)
	{
		bool result = false;
		switch(freeOffer.MadePurchase)
		{
			case FreeOffer.PurchaseType.PaidAndNonPaid: result = true; break;
			case FreeOffer.PurchaseType.Paid: result = !player.IsNonPaying; break;
			case FreeOffer.PurchaseType.NonPaid: result = player.IsNonPaying; break;
			default: break;
		}

		return result;
	}
	#endregion

	#region Loading
	private void ParseOffersCsv()
	{
		// A missing inspector reference returns before allOffers is created, leaving it null.
		if(!offersCsv)
		{
			gtLogger.LogError("manager", "OffersList Csv not attached to the Promo Manager. Please attach in the inspector.");
			return;
		}
		
		// load CSV (try asset bundle first)
		TextAsset CSV = gtAssetBundleManager.LoadFile<TextAsset>(offersCsv.name);
		if(!CSV)
			CSV = offersCsv;
			
		allOffers = new List<SpecialOffer>();
		offersLookup = new Dictionary<string, SpecialOffer>();
		List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(CSV);
		
		for(int i = 0; i < rows.Count; i++)
		{
			// Unlike the free offers list, row 0 is not skipped as a header. Column 0 names a
			// per-offer promo CSV under GameContent/Offers, and blank names are skipped.
			if(string.IsNullOrEmpty(rows[i][0]))
				continue;
				
			string packagesCSV = string.Empty;
			string setOfPackagesCSV = string.Empty;
			Dictionary<string, Promo> PromosInOffer = null;

			// If that file fails to load, the row adds no offers and its package columns are
			// ignored.
			TextAsset offerCsv = gtFileManager.LoadResource<TextAsset>(new AssetPath("GameContent/Offers", rows[i][0], string.Empty));
			if(offerCsv != null)
			{
				PromosInOffer = ParsePromoCsv(offerCsv);

				// Columns 1 and 2 are optional package strings shared by every SpecialOffer built
				// from this row.
				if (rows[i].Count > 1 && !string.IsNullOrEmpty(rows[i][1]))
					packagesCSV = rows[i][1];

				if (rows[i].Count > 2 && !string.IsNullOrEmpty(rows[i][2]))
					setOfPackagesCSV = rows[i][2];
			}
				
			if(PromosInOffer != null && PromosInOffer.Count > 0)
			{
				foreach(KeyValuePair<string, Promo> promo in PromosInOffer)
				{

					// One SpecialOffer per promo in the file. All of them go into allOffers, but a
					// repeated UniqueId keeps only the first in offersLookup.
					SpecialOffer offer = new SpecialOffer(promo.Value, packagesCSV, setOfPackagesCSV);

						allOffers.Add(offer);
						if(!offersLookup.ContainsKey(offer.UniqueId))
							offersLookup.Add(offer.UniqueId, offer);
				}
			}
		}
	}

	private void ParseFreeOffersCsv()
	{
		// load CSV (try asset bundle first)
		TextAsset CSV = gtAssetBundleManager.LoadFile<TextAsset>(freeOffersCsv.name);
		if (CSV == null)
			CSV = freeOffersCsv;

		if(CSV == null)
		{
			gtLogger.LogError("manager", "Free Offers Csv not attached to the Promo Manager. Please attach in the inspector.");
			return;
		}

		FreeOffers = new Dictionary<string, FreeOffer>();

		List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(CSV);

		// Row 0 is a header. Thirteen columns follow in fixed order: name, video level, offers
		// level, video sessions, offers sessions, video then offers time since install, video then
		// offers expired-offer names, tag popup level, purchase rule, and daily caps for
		// non-payers then payers.
		for(int i = 1; i < rows.Count; i++)
		{
			string offerName = rows[i][0];

			int videoLevel = 0;
			int offersLevel = 0;
			int videoSessions = 0;
			int offersSessions = 0;
			uint videoTimeSinceInstall = 0;
			uint offersTimeSinceInstall = 0;
			string videoExpired = string.Empty;
			string offersExpired = string.Empty;
			int tagPopupsLevel = 0;
			int madePurchase = 0;
			int dailyTimesNonPayer = 0;
			int dailyTimesPayer = 0;

			int offer = 1;
			// offer is a running column index. A field that fails to parse is logged and left at
			// 0, and the row is still added.
			if(!int.TryParse(rows[i][offer++], out videoLevel))
			{
				gtLogger.LogError("PromoManager", "Could not parse videoLevel in free offer with id = {0}", offerName);
			}
			if(!int.TryParse(rows[i][offer++], out offersLevel))
			{
				gtLogger.LogError("PromoManager", "Could not parse offersLevel in free offer with id = {0}", offerName);
			}
			if(!int.TryParse(rows[i][offer++], out videoSessions))
			{
				gtLogger.LogError("PromoManager", "Could not parse videoSessions in free offer with id = {0}", offerName);
			}
			if(!int.TryParse(rows[i][offer++], out offersSessions))
			{
				gtLogger.LogError("PromoManager", "Could not parse offersSessions in free offer with id = {0}", offerName);
			}
			if(!uint.TryParse(rows[i][offer++], out videoTimeSinceInstall))
			{
				gtLogger.LogError("PromoManager", "Could not parse videoTimeSinceInstall in free offer with id = {0}", offerName);
			}
			if(!uint.TryParse(rows[i][offer++], out offersTimeSinceInstall))
			{
				gtLogger.LogError("PromoManager", "Could not parse offersTimeSinceInstall in free offer with id = {0}", offerName);
			}
			videoExpired = rows[i][offer++];
			offersExpired = rows[i][offer++];
			if(!int.TryParse(rows[i][offer++], out tagPopupsLevel))
			{
				gtLogger.LogError("PromoManager", "Could not parse tagsPopupLevel in free offer with id = {0}", offerName);
			}
			// The parsed integer becomes a FreeOffer.PurchaseType, so 0 is None, 1 PaidAndNonPaid,
			// 2 Paid and 3 NonPaid.
			if(!int.TryParse(rows[i][offer++], out madePurchase))
			{
				gtLogger.LogError("PromoManager", "Could not parse madePurchase in free offer with id = {0}", offerName);
			}
			if(!int.TryParse(rows[i][offer++], out dailyTimesNonPayer))
			{
				gtLogger.LogError("PromoManager", "Could not parse dailyTimesNonPayer in free offer with id = {0}", offerName);
			}
			if(!int.TryParse(rows[i][offer++], out dailyTimesPayer))
			{
				gtLogger.LogError("PromoManager", "Could not parse dailyTimesPayer in free offer with id = {0}", offerName);
			}

			FreeOffer freeOffer = new FreeOffer(videoLevel, offersLevel, videoSessions, offersSessions, videoTimeSinceInstall,  offersTimeSinceInstall, videoExpired, offersExpired, tagPopupsLevel, madePurchase, dailyTimesNonPayer, dailyTimesPayer);
			// Dictionary.Add throws ArgumentException if two rows share a name.
			FreeOffers.Add(offerName, freeOffer);
		}
	}
	
	#region CSV Parsing

	private void ParseEventTimingCsv()
	{
		if(!eventTimingCsv)
		{
			gtLogger.LogError("manager", "Event Timing Csv not attached to the Promo Manager. Please attach in the inspector.");
			return;
		}
		
		// load CSV (try asset bundle first)
		TextAsset CSV = gtAssetBundleManager.LoadFile<TextAsset>(eventTimingCsv.name);
		if(!CSV)
			CSV = eventTimingCsv;
		
		// An empty file leaves csvEvents empty, and UpdateCurrentEvent then never changes
		// currentEvent.
		if(string.IsNullOrEmpty(CSV.text))
			return;
		
		List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(CSV);
		if(rows != null)
		{
			// i is 1 cause there's a heading row we don't want
			for(int i = 1; i < rows.Count; ++i)
			{
				List<string> row = rows[i];
				
				// Rows with a blank first cell, or a first cell containing #, are treated as
				// comments or spacers and skipped.
				if(row.Count < 1 || string.IsNullOrEmpty(row[0]) || row[0].Contains("#"))
					continue;
				
				if(row.Count < csvColumns)
				{
					gtLogger.LogWarning("manager", string.Format("event_timing Csv item at row {0} is formatted incorrectly. Wrong number of columns! Skipping...", i));
					continue;
				}
				
				// The PromoEvent constructor assigns meaning to each column.
				csvEvents.Add(new PromoEvent(row));
			}
		}
	}
	
	
	private PromoEvent GetCurrentEvent()
	{
		// A missing player logs an error and yields null, which UpdateCurrentEvent stores as the
		// current event.
		if(!player)
		{
			gtLogger.LogError("manager", "No player found. PromoManager couldn't initialize!");
			return null;
		}
		
		// find the first event that matches the time limits
		foreach(PromoEvent promoEvent in csvEvents)
		{
			// An event is skipped if now is outside both its start-to-end window and its grace
			// period, if the player's level is below LevelReq, or if ShowToGender excludes the
			// player's sex: 0 excludes boys and 1 excludes girls. Example: a level 4 player never
			// gets an event with LevelReq 5.
			if( (!pellaNo.gtTime.IsNowBetween(promoEvent.StartTime, promoEvent.EndTime) && !promoEvent.IsInGracePeriod)
				|| player.Data.CurrentLevel < promoEvent.LevelReq 
				|| (promoEvent.ShowToGender == 0 && player.Sex == Player.SexType.boy) 
				|| (promoEvent.ShowToGender == 1 && player.Sex == Player.SexType.girl))
			{
				// continue to the next one
				continue;
			}
			
			return promoEvent;
		}
		
		return null;
	}
	
	
	private Dictionary<string, Promo> LoadPromosForEvent(PromoEvent promoEvent)
	{
		// With no promo file name, this logs and returns null, so UpdateCurrentEvent keeps the
		// previous inactive set.
		if(string.IsNullOrEmpty(promoEvent.PromoCsv))
		{
			gtLogger.LogError("manager", "Current Event doesn't have a csv to load! This needs to be set in the event_timing.csv");
		}
		else
		{
			// load CSV
			TextAsset CSV = gtFileManager.LoadResource<TextAsset>(new AssetPath("GameContent/LocalPromos", promoEvent.PromoCsv, string.Empty));
			// Event promo files live under GameContent/LocalPromos; ParsePromoCsv returns null if
			// the file fails to load.
			return ParsePromoCsv(CSV);
		}
		
		return null;
	}
	
	
	
	private void UpdateCurrentEvent()
	{
		PromoEvent prevEvent = currentEvent;
		
		// With no parsed events, currentEvent is left untouched.
		if(csvEvents != null && csvEvents.Count > 0)
			currentEvent = GetCurrentEvent();

		// an event change happened! MAGIC!!!
		if(prevEvent != currentEvent && currentEvent != null)
		{
			// A change means a different reference. Moving to null, or staying on the same event,
			// loads nothing, and promos already active stay in activePromos.
			Dictionary<string, Promo> promos = LoadPromosForEvent(currentEvent);
			
			// inactivePromos is replaced, not merged, so promos of the previous event that never
			// activated are dropped.
			if(promos != null)
				inactivePromos = promos;
			
			// call the event for others
			if(OnCurrentEventChanged != null)
				OnCurrentEventChanged(currentEvent);
		}
	}

	
	/// <summary>
	/// The file is a key-value list. A row with "name" in column 0 starts a new Promo built from
	/// column 1, and the rows after it set fields on that promo until the next "name" row. Keys are
	/// matched lowercased, except "name", which must match exactly.
	/// </summary>
	private Dictionary<string, Promo> ParsePromoCsv(TextAsset PromoCSV)
	{
		Dictionary<string, Promo> Promos = null;

		if(PromoCSV != null)
		{
			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(PromoCSV);
			Promos = new Dictionary<string, Promo>();

			Promo currentPromo = null;
			foreach(List<string> row in rows)
			{
				// We're replacing the currentPromo object with a new one
				if(row[0] == "name")
				{
					// Add the current but first
					if(currentPromo != null)
						Promos.Add(currentPromo.PromoID, currentPromo);
						
					// Each promo is stored only when the next one starts, and the last one after
					// the loop. Dictionary.Add throws if two blocks produce the same PromoID.
					currentPromo = new Promo(row[1], this);
				}
				else
				{
					// A key row before any "name" row aborts parsing and returns what was
					// collected so far.
					if(currentPromo == null)
					{
						gtLogger.LogError("manager", "currentPromo should not be null here. Aborting!");
						return Promos;
					}
						
					// skip bad rows
					if(row.Count < 2 || string.IsNullOrEmpty(row[1]))
					{
						// Rows without a value in column 1 are skipped, reward rows included.
						gtLogger.LogWarning("manager", string.Format("Empty csv row for {0}. Skipping...", row[0]));
						continue;
					}
					
					// A numeric field that fails to parse is skipped with a warning and keeps
					// whatever value the Promo already had.
					switch(row[0].ToLower())
					{
						case "start":
							uint sTime = 0;
							if(!uint.TryParse(row[1], NumberStyles.Integer, null, out sTime))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. No start time defined! Skipping..."));
								continue;
							}
							currentPromo.StartTime = sTime;
							break;
						case "end":
							uint endTime = 0;
							if(!uint.TryParse(row[1], NumberStyles.Integer, null, out endTime))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. No end time defined! Skipping..."));
								continue;
							}
							currentPromo.EndTime = endTime;
							break;
						case "delay":
							uint delayTime = 0;
							if(!uint.TryParse(row[1], NumberStyles.Integer, null, out delayTime))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. No delay time defined! Skipping..."));
								continue;
							}
							currentPromo.OpenDelay = delayTime;
							break;
						case "type":
							currentPromo.SetPromoType(row[1]);
							break;
						case "iapcost":
							currentPromo.Cost = row[1];
							break;
						case "madepurchase":
							// these are none paying vs paying
							int purchased = 0;
							// Unlike the other numeric fields, an unparsable purchase status is
							// stored as 0 rather than skipped.
							if(!int.TryParse(row[1], NumberStyles.Integer, null, out purchased))
							{
								gtLogger.LogWarning("manager", string.Format("Offer Csv is formatted incorrectly. Skipping..."));
								currentPromo.PlayerPurchaseStatus = 0;
							}
							else
								currentPromo.PlayerPurchaseStatus = purchased;
							break;
						case "previous_offer":
							currentPromo.PreviousOffer = row[1];
							break;
						case "event_type":
							currentPromo.SetPromoEventType(row[1]);
							break;
						case "link":
							currentPromo.ExternalLink = row[1];
							break;
						case "link_text":
							currentPromo.ExternalLinkDisplay = row[1];
							break;
						case "featured_id":
							currentPromo.FeaturedId = row[1];
							break;
						// Going by the checks in GetCurrentEvent and UpdateActivePromos, 0 hides
						// the promo from boys and 1 hides it from girls. A value that does not
						// parse is stored as 2, which neither check excludes.
						case "show_to_gender":
						// NUMERIC 0 BOY 1 GIRL, 2 for both or NULL
							int show = 0;
							if(int.TryParse(row[1], NumberStyles.Integer, null, out show))
								currentPromo.ShowToGender = show;
							else
								currentPromo.ShowToGender = 2;
							break;
						case "title":
							currentPromo.TitleText = row[1];
							break;
						case "minlevel":
							int lReq = -1;
							if(!int.TryParse(row[1], NumberStyles.Integer, null, out lReq))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Minimum Level time defined! Skipping..."));
								continue;
							}
							currentPromo.LevelReq = lReq;
							break;
						case "maxlevel":
							int lReqMax = -1;
							if(!int.TryParse(row[1], NumberStyles.Integer, null, out lReqMax))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Minimum Level time defined! Skipping..."));
								continue;
							}
							currentPromo.LevelReqMax = lReqMax;
							break;
						case "priority":
							int priority = -1;
							if(!int.TryParse(row[1], NumberStyles.Integer, null, out priority))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Minimum Level time defined! Skipping..."));
								continue;
							}
							currentPromo.Priority = priority;
							break;
						case "msg":
							currentPromo.PromoText = row[1];
							break;
						case "event_image":
							currentPromo.HeaderImage = row[1];
							break;
						case "event_button_text":
							currentPromo.EventButtonText = row[1];
							break;
						case "event_currency_icon":
							currentPromo.EventCurrencyIcon = row[1];
							break;
						case "event_overlay_colour":
							currentPromo.SetOverlayColour(row[1]);
							break;
						case "event_giftbox_icon":
							currentPromo.EventGiftBoxIcon = row[1];
							break;
						case "animation_female":
							currentPromo.FemaleAnimation = row[1];
							break;
						case "animation_male":
							currentPromo.MaleAnimation = row[1];
							break;
						// Semicolon-separated integers; entries that do not parse are dropped, so
						// "1;x;3" gives {1, 3}.
						case "displayed_currencies":
							string[] stringCurrencies = row[1].Split(';');
							List<int> intCurrencies = new List<int>();
							for(int i = 0; i < stringCurrencies.Length; ++i)
							{
								int result;
								if(int.TryParse(stringCurrencies[i], NumberStyles.Integer, null, out result))
								{
									intCurrencies.Add(result);
								}
							}
							
							currentPromo.DisplayedCurrencies = intCurrencies.ToArray();
							break;
						case "grace_period":
							uint gracePeriod = 0;
							if(!uint.TryParse(row[1], NumberStyles.Integer, null, out gracePeriod))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Grace Period not defined!"));
								continue;
							}
							currentPromo.GracePeriod = gracePeriod;
							break;
						// Unknown keys fall here and are ignored; the cases listed after default
						// are still matched normally.
						default:
							break;
						case "avatar_replace_image":
							currentPromo.AvatarReplaceImage = row[1];
							break;
						case "discount_percentage":
							float discountAmount = 0;
							if(!float.TryParse(row[1], out discountAmount))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Discount Percentage not defined! Skipping..."));
								continue;
							}
							currentPromo.DiscountAmount = discountAmount;
							break;
						case "purchase_type":
							currentPromo.PurchaseCurrencyType = row[1];
							break;
						// Reward rows use column 1 for the reward type, 2 for amount, 3 for cost,
						// then type-specific strings from column 4. An amount or cost that fails
						// to parse stays 0, but the reward is still kept.
						case "reward":
							PromoReward reward = new PromoReward();
							reward.SetRewardType(row[1]);
							
							// Handle reward amount
							int rAmount = 0;
							if(!int.TryParse(row[2], NumberStyles.Integer, null, out rAmount))
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Reward amount not defined! Skipping..."));
							else
								reward.Amount = rAmount;
							
							// Handle cost
							int rCost = 0;
							if(!int.TryParse(row[3], NumberStyles.Integer, null, out rCost))
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Reward cost not defined! Skipping..."));
							else
								reward.Cost = rCost;
							
							// handle the rest of the values
							if(reward.RewardType != PromoRewardTypes.Undefined)
							{
								switch(reward.RewardType)
								{
									case PromoRewardTypes.Clothing:
										// Clothing needs columns 4 to 7, which GivePromoReward
										// reads as StringValue1 and 2 for girls and 3 and 4 for
										// boys. Too few columns makes continue skip the whole row
										// in the outer loop, so the reward is dropped.
										if(row.Count < 8)
										{
											gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for clothing reward! Skipping..."));
											continue;
										}
										reward.StringValue1 = row[4];
										reward.StringValue2 = row[5];
										reward.StringValue3 = row[6];
										reward.StringValue4 = row[7];
										
										// Handle non-free rewards having 1 more column
										if(currentPromo.PromoType == PromoTypes.Giftbox && row.Count >= 9)
											reward.StringValue5 = row[8];

										break;
									case PromoRewardTypes.Giftbox:
										if(row.Count < 5)
										{
											gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for giftbox reward! Skipping..."));
											continue;
										}
										// Giftbox, currency and sticker rewards each take their
										// one string from column 4, with the same row-skipping
										// rule when it is missing.
										reward.StringValue1 = row[4];
										break;

									case PromoRewardTypes.Currency:
										if (row.Count < 5)
										{
											gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for currency reward! Skipping..."));
											continue;
										}
										reward.StringValue1 = row[4];
										break;

									case PromoRewardTypes.Sticker:
										if (row.Count < 5)
										{
											gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for sticker reward! Skipping..."));
											continue;
										}
										reward.StringValue1 = row[4];
										break;

									// Any other defined reward type lands here and is still added
									// below, with no string values set.
									default:
										gtLogger.LogWarning("manager", "Unidentified promo category: " + row[0]);
										break;
								}
								
								// A reward is attached only if its row survived the column checks
								// above.
								currentPromo.AddReward(reward);
							}
							break;
							
						case "check_var":
							currentPromo.CheckVar = row[1];
						break;
						
						case "check_var_min":
							int min = -1;
							if(!int.TryParse(row[1], NumberStyles.Integer, null, out min))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Check Var Min not defined! Skipping..."));
								continue;
							}
							currentPromo.CheckVarMin = min;
						break;
						
						case "check_var_max":
							int max = -1;
							if(!int.TryParse(row[1], NumberStyles.Integer, null, out max))
							{
								gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Check Var Max not defined! Skipping..."));
								continue;
							}
							currentPromo.CheckVarMax = max;
						break;
						
						case "rew_pop_header_text":
							currentPromo.PopupHeaderText = row[1];
						break;
						
						case "rew_pop_body_text":
							currentPromo.PopupBodyText = row[1];
						break;

						case "special_icon_name":
							currentPromo.SpecialIconName = row[1];
							break;
					}
				}
			}
			
			// Have to add the last one in the file since there's nothing following it
			if(currentPromo != null)
				Promos.Add(currentPromo.PromoID, currentPromo);		
		}
		
		// Null only when the asset itself was null; an empty file gives an empty dictionary.
		return Promos;
	}	
	#endregion
	#endregion
	
	#region Update Promos
	/// <summary>
	/// Works in two phases: first it collects promos to activate (live offers not yet active, and
	/// inactive promos that now qualify) and promos to end, then it applies them, activations
	/// first. Collecting before changing anything keeps the dictionaries unmodified while they are
	/// enumerated.
	/// </summary>
	private void UpdateActivePromos()
	{
		if(!player)
		{
			gtLogger.LogError("manager", "No player found. Couldn't find active promos!");
			return;
		}
		
		setActivePromos.Clear();
		setInactivePromos.Clear();
		

		// UpdateOffer refreshes each offer's state before IsActive is read.
		for(int i = 0; i < allOffers.Count; ++i)
		{
			if(allOffers[i] == null)
				continue;

			allOffers[i].UpdateOffer();

			if(allOffers[i].IsActive && !activePromos.ContainsKey(allOffers[i].UniqueId))
			{
				setActivePromos.Add(allOffers[i].Data);
			}
		}
		
		// check for new ones
		foreach(KeyValuePair<string, Promo> promo in inactivePromos)
		{
			bool meetsVarReq = true;
				
			if(PromoIsVarDisabled(promo.Value))
				meetsVarReq = false;
						
			// Establish if the promo has become active
			if( meetsVarReq && (pellaNo.gtTime.IsNowBetween(promo.Value.StartTime, promo.Value.EndTime) || promo.Value.IsInGracePeriod) 
				&& player.Data.CurrentLevel >= promo.Value.LevelReq 
				&& (!promo.Value.PromoComplete || promo.Value.PromoType != PromoTypes.Clothing))
			{
				// An inactive promo qualifies when its check variable is in range, now is in its
				// window or grace period, the player meets LevelReq, and it is not a completed
				// clothing promo. Gender is filtered later, when activations are applied.
				setActivePromos.Add(promo.Value);
			}
		}
		
		// check for ones that just ended
		string promoIDToRemove = string.Empty;
		foreach(KeyValuePair<string, Promo> promo in activePromos)
		{
			// Skip Gacha if KillSwitch Enabled 
			if(promo.Value.PromoType == PromoTypes.Giftbox && KillSwitchManager.IsKilled("gacha"))
				promoIDToRemove = promo.Value.PromoID;
				
			
			// Find active offers that are expired
			if (promo.Value.PromoType == PromoTypes.Offer )
			{
				// An active offer also ends when its check variable is out of range, or when its
				// SpecialOffer reports it is expired while still active; TriggerOfferEnd runs
				// first.
				if (PromoIsVarDisabled(promo.Value) || (offersLookup[promo.Value.PromoID].IsExpired && offersLookup[promo.Value.PromoID].IsActive))
				{
					offersLookup[promo.Value.PromoID].TriggerOfferEnd();
					setInactivePromos.Add(promo.Value);
				}
			}

			// General end rules: check variable out of range, now past both the window and the
			// grace period, or a clothing promo that is complete.
			if(PromoIsVarDisabled(promo.Value) || ((!pellaNo.gtTime.IsNowBetween(promo.Value.StartTime, promo.Value.EndTime) && !promo.Value.IsInGracePeriod)
				|| (promo.Value.PromoComplete && promo.Value.PromoType == PromoTypes.Clothing)))
			{
				setInactivePromos.Add(promo.Value);

				if (promo.Value.PromoType == PromoTypes.Offer || promo.Value.PromoType == PromoTypes.Crossover)
					offersLookup[promo.Value.PromoID].TriggerOfferEnd();
			}
		}

		// Only one id is held, so each call removes at most one promo through the gacha kill
		// switch, the last one enumerated. It leaves activePromos directly, without EndPromo or a
		// save update.
		if(!string.IsNullOrEmpty(promoIDToRemove))
			activePromos.Remove(promoIDToRemove);
		
		bool dirty = false;

		// Establish new ones first
		// Need the new list before we end the ones that aren't on it
		foreach(Promo p in setActivePromos)
		{
			if(p == null)
				continue;
			
			// Handle giftbox kill switch
			if(p.PromoType == PromoTypes.Giftbox && KillSwitchManager.IsKilled("gacha"))
				continue;

			// Show only to Boys or Girls
			if ((p.ShowToGender == 0 && player.Sex == Player.SexType.boy) || (p.ShowToGender == 1 && player.Sex == Player.SexType.girl))
				continue;
				
			// Promos skipped above for the kill switch or gender stay inactive and are checked
			// again next frame. Those that pass first take any saved progress.
			if(savedPromoProgress != null && savedPromoProgress.ContainsKey(p.PromoID))
				p.UpdateFromSaveData(savedPromoProgress[p.PromoID]);
				
			// Dictionary.Add throws if the id is already active, so it must have come from a
			// source that excludes active ids.
			inactivePromos.Remove(p.PromoID);
			activePromos.Add(p.PromoID, p);
            // Resetting the reference time makes the next timed OpenActivePromos check pass for
            // this promo.
            lastAutoOpenTime = 0;

			if(OnPromoChanged != null)
				OnPromoChanged.Invoke(p);
			
			// new promo's data, add it
			if(!savedPromoProgress.ContainsKey(p.PromoID))
			{
				// Only event, clothing and community promos start being tracked for saved
				// progress, seeded with their current progress.
				if(p.PromoType == PromoTypes.EventPromo || p.PromoType == PromoTypes.Clothing || p.PromoType == PromoTypes.Community)
				{
					savedPromoProgress.Add(p.PromoID, p.CurrentEventProgress);
					dirty = true;
				}
			}
		}
		
		// Ending restores saved progress onto the promo, moves it back to inactivePromos and lets
		// EndPromo drop its saved entry. Every ended promo marks the save dirty.
		foreach(Promo p in setInactivePromos)
		{
			if(p == null)
				continue;
			
			// re-set the progress cause it was ended, as long there is something to end
			if(savedPromoProgress != null && savedPromoProgress.ContainsKey(p.PromoID))
				p.UpdateFromSaveData(savedPromoProgress[p.PromoID]);

			// end it
			if(activePromos.ContainsKey(p.PromoID))
				activePromos.Remove(p.PromoID);
				
			// put it back
			if(!inactivePromos.ContainsKey(p.PromoID))
				inactivePromos.Add(p.PromoID, p);
				
			if(OnPromoChanged != null)
				OnPromoChanged.Invoke(p);
				
			// end promo actions, etc
			EndPromo(p);
			
			dirty = true;
		}
		
		// A single save-data refresh covers all the changes made in this call.
		if(dirty)
			UpdateSaveData();
	}
	
	/// <summary>
	/// Perform a number of actions on promo end. Must be done seperately to avoid weird errors caused by the promos calling activity in their own Update/etc methods
	/// </summary>
	private void EndPromo(Promo promo)
	{
		// A giftbox promo that ends while its giftbox is still pending in the GachaManager opens
		// GiftSelect for that giftbox.
		if(promo.PromoType == PromoTypes.Giftbox)
		{
			GachaManager gacha = GameManager.Instance.GetGtComponent<GachaManager>();
			UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
			
			if(gacha != null && uiManager != null && gacha.PendingGiftboxes.ContainsKey(promo.GiftboxId))
				uiManager.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(promo.GiftboxId));
		}
		
		// no more carried over data
		if(savedPromoProgress.ContainsKey(promo.PromoID))
		{
			// EndPromo does not refresh the save file itself; callers do that through their own
			// dirty flag.
			savedPromoProgress.Remove(promo.PromoID);
		}
	}
	#endregion

	#region Save Data
	/// <summary>
	/// Builds a new SaveFile with this manager's id and save version, registering the progress
	/// dictionary and the last auto-open time under their keys. OnPostLoadInit calls it after
	/// LoadSavedData so it uses the loaded values.
	/// </summary>
	private void SetupSaveData()
	{
		gtLogger.Log("manager", "Creating promo save file.");

		saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
		saveData.AddToSave("promos", savedPromoProgress);
        saveData.AddToSave(lastAutoOpenTimeKey, lastAutoOpenTime);
	}

    /// <summary>
    /// Loads the data from the provided dictionary, returns a bool for success or failure of loading
    /// </summary>
    /// <param name="loadedData">The data to load from, usually provided by the save game manager</param>
    /// <returns>True if the data loaded, else false.</returns>
	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		// Without META the data is rejected and false is returned. With a version other than
		// currentSaveVersion, nothing is read and true is still returned, leaving the defaults in
		// place.
		if(loadedData.ContainsKey("META"))
		{
			SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
			if(meta.Version == currentSaveVersion)
			{
				// A current-version save lacking "promos" returns false and leaves
				// savedPromoProgress as it was.
				if(!loadedData.ContainsKey("promos"))
				{
					gtLogger.LogError("player", "One or more player data items missing from save file.");
					return false;
				}

				// Saved values arrive as objects and are converted to int. A "promos" entry that
				// is not a string-keyed dictionary leaves the progress empty.
				savedPromoProgress = new Dictionary<string, int>();
				Dictionary<string, object> saved = loadedData["promos"] as Dictionary<string, object>;
				if(saved != null)
				{
					foreach(KeyValuePair<string, object> data in saved)
						savedPromoProgress.Add(data.Key, Convert.ToInt32(data.Value));
				}
                
                object outLastAutoOpenTime = null;
                // The last auto-open time is optional; when it is absent, the field keeps its
                // current value.
                if(loadedData.TryGetValue(lastAutoOpenTimeKey, out outLastAutoOpenTime))
                {
                    uint val = Convert.ToUInt32(outLastAutoOpenTime);
                    lastAutoOpenTime = val;
                }
			}
		}
		else
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Updates the save data with the latest info that needs to be saved. Call before saving and loading to keep the file in sync
	/// </summary>

	private void UpdateSaveData()
	{
		// Before SetupSaveData has created the save file, this only warns.
		if(saveData != null)
        {
			saveData.UpdateInSave("promos", savedPromoProgress, false);
            saveData.UpdateInSave(lastAutoOpenTimeKey, lastAutoOpenTime, false);
        }
		else
		{
			gtLogger.LogWarning("manager", "Attempting to update promo save file that doesn't exist.");
		}
	}
	
	/// <summary>
	/// New Event handler for Save Game callbacks
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		if(saveData != null)
		{
			// Dirty is read before DoFinalize, so the flag passed to RegisterSaveData reflects the
			// state before finalizing. A missing save file or a failed finalize both log a warning
			// and return false.
			bool isDirty = saveData.Dirty;
			if(saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, isDirty);
				return true;
			}
		}

		gtLogger.LogWarning("PromoManager", "Failed to finalize save data!");
		return false;
	}
	#endregion

	#region helpers
	
	/// <summary>
	/// A promo is disabled when its check variable's value lies outside CheckVarMin to CheckVarMax
	/// inclusive: with 1 and 5, a value of 0 or 6 disables it and 1 to 5 pass. A missing
	/// VariableTable or a null promo counts as enabled.
	/// </summary>
	private bool PromoIsVarDisabled(Promo promo)
	{
		VariableTable vTable = GameManager.Instance.GetGtComponent<VariableTable>();
		
		bool varIsDisabled = false;
		if(vTable != null && promo != null)
		{
			int cVal = vTable.GetValue(promo.CheckVar);
			
			varIsDisabled = (cVal < promo.CheckVarMin || cVal > promo.CheckVarMax) ? true : false;
		}
			
		return varIsDisabled;
	}

    /// <summary>
    /// Indicates if we can auto open the PromoScreen through our Update function. We should be cautious about auto opening the PromoScreen without player interaction. By adhering to UI consistency, we don't interrupt other user flows
    /// </summary>
    /// <returns></returns>
    private bool CanAutoOpenPromoScreen()
    {
        // Refuses while fading, while a UI scene, canvas screen or popup is open, during a quest
        // call or active chat, or when either manager is missing. Otherwise the answer is
        // HasActivePromo.
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

        // preliminary checks where a popup wouldn't be able to trigger anyway
        if (isFading || uiManager == null || uiManager.IsInUISceneScreen() || uiManager.IsCanvasScreenOpen() || PopupManager.IsPopupOpen() || questManager == null || questManager.HasCallChat || questManager.ActiveChat != null)
            return false;
        //Only auto-open the PromoScreen if there is an active promo
        if (HasActivePromo())
        {
            return true;
        }

        return false;
    }
    
	#endregion
	
    /// <summary>
    /// One row of the event timing CSV: the promo file to load, an active window followed by a
    /// grace period, a level requirement, notification texts and a gender filter. Values are parsed
    /// once in the constructor and exposed read-only.
    /// </summary>
    public class PromoEvent
    {
        private string promoCsv = string.Empty;
        private uint startTime;
        private uint endTime;
        private uint gracePeriod;
        private uint dayLeftTime;
        private string eventIcon = string.Empty;
        private int levelReq;
        private string dayLeftNotification = string.Empty;
        private string hourLeftNotification = string.Empty;
        private string eventEndNotification = string.Empty;
        private int showToGender;


        public enum NotificationStages
        {
           None,
           DayLeft,
           HourLeft,
           End
        }

        /// <summary>
        /// Expects at least 9 columns (indices 0 to 8), matching csvColumns. Column 9, the end
        /// notification, is optional and stays empty when missing. Column 10
        /// is optional gender: 0 shows only to girls, 1 only to boys, and anything missing or
        /// unparsable becomes 2, which shows to both.
        /// </summary>
        public PromoEvent(List<string> csvRow)
        {
            // Columns: 0 promo file, 1 start, 2 day-left time, 3 end, 4 grace period, 5 icon, 6
            // level requirement, 7 and 8 notification texts. A number that fails to parse logs a
            // warning and stays 0.
            promoCsv = csvRow[0];
            if(!uint.TryParse(csvRow[1], NumberStyles.Integer, null, out startTime))
            {
                gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No start time defined!"));
            }
            if(!uint.TryParse(csvRow[2], NumberStyles.Integer, null, out dayLeftTime))
            {
                gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No day left time defined!"));
            }
            if(!uint.TryParse(csvRow[3], NumberStyles.Integer, null, out endTime))
            {
                gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No end time defined!"));
            }
            if (!uint.TryParse(csvRow[4], NumberStyles.Integer, null, out gracePeriod))
            {
                gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No grace period defined!"));
            }
            eventIcon = csvRow[5];
            if(!int.TryParse(csvRow[6], NumberStyles.Integer, null, out levelReq))
            {
                gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No level requirement defined!"));
            }
            dayLeftNotification = csvRow[7];
            hourLeftNotification = csvRow[8];
            if (csvRow.Count > 9)
                eventEndNotification = csvRow[9];
            if (csvRow.Count > 10)
            {
                if (!int.TryParse(csvRow[10], NumberStyles.Integer, null, out showToGender))
                    showToGender = 2;
            }
            else
                showToGender = 2;
        }

        #region properties
        public string PromoCsv { 
            get 
            {
                return promoCsv; 
            } 
        }

        public uint StartTime { 
            get
            {
                return startTime; 
            } 
        }

        public uint EndTime { 
            get 
            {
                return endTime; 
            } 
        }

        public uint DayLeftTime { 
            get 
            {
                return dayLeftTime; 
            } 
        }

        public string EventIcon { 
            get 
            {
                return eventIcon; 
            } 
        }

        public int LevelReq { 
            get 
            {
                return levelReq; 
            } 
        }

        public string DayLeftNotification { 
            get 
            {
                return dayLeftNotification; 
            } 
        }

        public string HourLeftNotification { 
            get 
            {
                return hourLeftNotification; 
            } 
        }

        public string EventEndNotification { 
            get 
            {
                return eventEndNotification; 
            } 
        }

        public int ShowToGender {
            get
            {
                return showToGender;
            }
        }

        /// <summary>
        /// Checks whether now falls between endTime and endTime plus gracePeriod; an end of 1000
        /// with a grace of 3600 covers 1000 to 4600.
        /// </summary>
        public bool IsInGracePeriod
        {
            get
            {
                return pellaNo.gtTime.IsNowBetween(endTime, endTime + gracePeriod);
            }
        }
        #endregion
    }


	/// <summary>
	/// Thresholds for one currency's free buttons, read from a single free-offers row. The video
	/// and offers buttons each have their own level, session count, time since install and linked
	/// offer name.
	/// </summary>
	public class FreeOffer
	{
		public int VideoLevel
		{
			get; private set;
		}


		public int VideoSessions
		{
			get; private set;
		}


		public uint VideoTimeSinceInstall
		{
			get; private set;
		}


		public string VideoExpiredOffer
		{
			get; private set;
		}


		public int OffersLevel
		{
			get; private set;
		}


		public int OffersSessions
		{
			get; private set;
		}


		public uint OffersTimeSinceInstall
		{
			get; private set;
		}


		public string OffersExpiredOffer
		{
			get; private set;
		}


		public int TagPopupsLevel
		{
			get; private set;
		}


		public PurchaseType MadePurchase
		{
			get; private set;
		}


		public int DailyTimesNonPayer
		{
			get; private set;
		}


		public int DailyTimesPayer
		{
			get; private set;
		}


		/// <summary>
		/// Parameters follow the CSV column order. purchaseInt is cast to PurchaseType without a
		/// range check, and values outside 0 to 3 make PurchaseStatePassed fail.
		/// </summary>
		public FreeOffer(int vL, int oL, int vS, int oS, uint vTime, uint oTime, string vE, string oE, int tL, int purchaseInt, int dN, int dP)
		{
			VideoLevel = vL;
			OffersLevel = oL;
			VideoSessions = vS;
			OffersSessions = oS;
			VideoTimeSinceInstall = vTime;
			OffersTimeSinceInstall = oTime;
			VideoExpiredOffer = vE;
			OffersExpiredOffer = oE;
			TagPopupsLevel = tL;
			MadePurchase = (PurchaseType)(purchaseInt);
			DailyTimesNonPayer = dN;
			DailyTimesPayer = dP;
		}


		/// <summary>
		/// Stored as an integer in the free offers CSV; PurchaseStatePassed treats None as never
		/// satisfied.
		/// </summary>
		public enum PurchaseType
		{
			None = 0,
			PaidAndNonPaid = 1,
			Paid = 2,
			NonPaid = 3
		}
	}
}
