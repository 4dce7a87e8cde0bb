/*
 * Keeps the local player's state: level, energy, XP, cash and gems in a PlayerData object, the
 * chosen sex, the avatar and its CustomizationHandler, and a set of flags in the shared
 * VariableTable. Awake builds PlayerData, restores ids from PlayerPrefs and applies starting
 * values from a CSV. OnPostLoadInit then replaces those values from the save file if it is valid,
 * builds a SaveFile and registers OnSaveTriggered so the save system can collect it. Reading Data
 * copies the current values into that SaveFile, and customization changes reach it through
 * UpdateHandlerSaveData. CommitPlayerSelected finishes character creation: it generates ids,
 * adopts the temporary handler for the chosen sex and fills the pronoun and name variables, while
 * SaveFriendRecord posts a JSON summary to the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Objects;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Scripting;
using pellaNo.Rendering;
using pellaNo.Utilities;
using pellaNo.Web;
using MiniJSON;

public class Player : gtPlayer
{
	/// <summary>
	/// Second path segment of the character summary endpoint built in SaveFriendRecord.
	/// </summary>
	public const string CharacterId = "char_1";
	
	// Player's save data constants
	private const int currentSaveVersion = 1;
	/// <summary>
	/// Id of this player's entry in the save system; LoadSavedData looks it up, SetupSaveData tags
	/// the SaveFile with it, and the logger uses it as a category.
	/// </summary>
	private const string saveDataId = "Player";
	/// <summary>
	/// Keys of the player's save dictionary. CheckLoadedDataKeys requires all ten of the keys
	/// below, so a new key must also be added to that list, to SetupSaveData and to UpdateSaveData,
	/// and saves without it will then not load.
	/// </summary>
	private const string LevelSaveId = "level";
	private const string EnergySaveId = "energy";
	private const string SoftCurrencySaveId = "soft";
	private const string HardCurrencySaveId = "hard";
	private const string XpSaveId = "xp";
	private const string GenderSaveId = "gender";
	private const string RandomProjectNameSaveId = "random_project_name";
	private const string NextProjectOfferSaveId = "next_project_offer";
	private const string NextEnergyGainTimeSaveId = "next_energy_gain_time";
	private const string HasInitializedSaveId = "has_initialized";
	
	/// <summary>
	/// Handed to request.Send when the character summary is posted.
	/// </summary>
	public static readonly string CharacterSummarySalt = "YOUR_CHARACTER_SUMMARY_SALT";
	
	// var table values for cheaters
	public const string IsCheaterVarKey = "is_cheater";
	/// <summary>
	/// Names of VariableTable entries that IsCheater and IsCheaterKGems read and
	/// HandleCurrencyChanged writes; the last is the remote constant that overrides the gem
	/// threshold.
	/// </summary>
	public const string IsCheaterKGemsVarKey = "is_cheater_kgems";
	public const string NotCheaterVarKey = "not_cheater";
	public const string KGemsThresholdRemoteVarKey = "kgems_cheater_threshold";
	
	/// <summary>
	/// Looks up the VariableTable component on first use and caches it in varTable, so the
	/// GameManager must already hold that component when any VarTable-backed property is first
	/// read.
	/// </summary>
	private VariableTable VarTable
	{
		get 
		{
			if (varTable == null)
			{
				varTable = GameManager.Instance.GetGtComponent<VariableTable>();
			}
			return varTable;
		}
	}
	
	public enum SexType
	{
		boy,
		girl
	}
	
	[SerializeField]
	private TextAsset startingValuesCSV;
	
	private VariableTable varTable;
	
	// Player reference to the gameobject that the player is using to represent
	// their character in the city. There is only 1 player object at any point in time.
	// When switching cities, this reference is copied over to the new city's Player's avatar.
	private AvatarController avatar;
	
	/// <summary>
	/// Candidate customization handlers, one per sex, made while the character is being chosen;
	/// CommitPlayerSelected keeps the one matching sex and clears both.
	/// </summary>
	private CustomizationHandler tempGirlhandler;
	private CustomizationHandler tempBoyhandler;
	
	private string characterName;
	private SexType sex;
	private SaveGameManager saveGameManager;
	
	// The project the player was assigned to upon the start of the current
	// game session. There is a possibility that the player will have completed
	// this assignment before quitting the game.
	private ProjectManager.ProjectDefinition assignedRandomProject;
	// The time at which the player can accept their next project.
	uint nextOfferTime;
	
	/// <summary>
	/// Null until OnPostLoadInit calls SetupSaveData; until then UpdateSaveData and
	/// UpdateHandlerSaveData do nothing.
	/// </summary>
	private SaveFile saveData;
	
	// ##########
	// Public Vars
	
	public CustomizationHandler CustomizationHandler { get; set; }
	
	/// <summary>
	/// Each read first copies the live values into saveData, so any code that reads Data also
	/// refreshes the save snapshot.
	/// </summary>
	public PlayerData Data
	{
		get
		{
			UpdateSaveData();
			return (PlayerData)base.Data;
		}
	}
	
	public int Xp {
		get { return Data.XP; }
	}
	
	/// <summary>
	/// Gems and cash live in PlayerData under the keys gems and cash; these getters go through Data
	/// and so also refresh the save snapshot.
	/// </summary>
	public int CurrencyHard
	{
	    get { return Data.GetValue ("gems"); }
	}
	public int CurrencySoft
	{
	    get { return Data.GetValue ("cash"); }
	}
	
	public AvatarController Avatar
	{
		get { return avatar; }
		set { avatar = value; }
	}
	
	private PlayerFriendRecord friendRecord;
	public PlayerFriendRecord FriendRecord { get { return friendRecord; } }
	private bool savingFriendRecord;
	
	// Public property for the assigned random project
	public ProjectManager.ProjectDefinition AssignedRandomProject 
	{
		get { return assignedRandomProject; }
		set { assignedRandomProject = value; }
	}
	
	// Public property for the next offer time
	public uint NextOfferTime 
	{
		get { return nextOfferTime; }
		set { nextOfferTime = value; }
	}
	
	/// <summary>
	/// True only when the var table shows has_purchased_iap as 0 and rising_star_offer2 as 1.
	/// </summary>
	public bool IsNonPaying
	{
		get { return ShowGetFreeCurrency(); }
	}
	
	// IsEligableForRandProj
	public bool EligableForRandomProj
	{
		// Reads the player_manager variable; only the value 1 counts as eligible.
		get { return (VarTable.GetValue("player_manager") == 1); }
	}
	
	public SexType Sex
	{
		get { return sex; }
		// The setter mirrors the value into player_male, 1 for boy and 0 for girl; LoadSavedData
		// writes the field directly and so skips this mirror.
		set 
		{ 
			sex = value; 
			VarTable.SetValue( "player_male", ( ( this.sex == SexType.boy ) ? 1 : 0 ) );
		}
	}
	
	public bool IsCheater
	{
		get { return VarTable.GetValue(IsCheaterVarKey) == 1; }
	}
	
	public bool IsCheaterKGems
	{
		// A not_cheater value other than 0 overrides the gem flag, so a player marked that way
		// never counts here even when is_cheater_kgems is 1.
		get { return VarTable.GetValue(NotCheaterVarKey) == 0 && VarTable.GetValue(IsCheaterKGemsVarKey) == 1; }
	}
	
	public bool IsFullCheater
	{
		// IsCheater does not consult not_cheater, so that flag only clears the gem-based case.
		get { return (IsCheater || IsCheaterKGems); }
	}
	
	#region MonoBehaviours
	//------------------------------------------------
	//------------------------------------------------
	// MonoBehaviours
	//------------------------------------------------
	//------------------------------------------------
	
	public void Awake()
	{
		base.Awake();
		
		// Zero means no offer wait is set until LoadSavedData restores the saved time.
		this.nextOfferTime = 0; // default this to 0
		
		this.friendRecord = new PlayerFriendRecord ();
		
		// PlayerData must exist before the events are wired and before ParseStartingValues, which
		// reads its current level data. Reading Data here also runs UpdateSaveData, which does
		// nothing yet because saveData is still null.
		this.playerData = new PlayerData(this.levelUpTable);
		Data.OnLevelPrePopup += LevelUpReaction;
		Data.OnLevelPostPopup += OnCloseLevelupPopup;
		Data.OnValueChange += HandleCurrencyChanged;
		
		// Ids written by an earlier CommitPlayerSelected are restored from PlayerPrefs; on a first
		// launch they stay unset until the player is created.
		if (PlayerPrefs.HasKey("player_id"))
		{
			this.playerId = PlayerPrefs.GetString("player_id");
			Debug.Log("playerId = " + this.playerId);
		}
		
		if (PlayerPrefs.HasKey("auth_code"))
		{
			this.authCode = PlayerPrefs.GetString("auth_code");
		}
		
		if (PlayerPrefs.HasKey("iv"))
		{
			// CommitPlayerSelected stores the IV as Base64, and it is decoded back to bytes here.
			this.iv = Convert.FromBase64String(PlayerPrefs.GetString("iv"));
		}
		
		this.ParseStartingValues();

		// Only do this if we have a saved playerId, otherwise we register crittercism when we commit our sex selection
		if (!string.IsNullOrEmpty(playerId))
		{
			// Registers the restored id with the gtCrittercism component; a new player is
			// registered in CommitPlayerSelected instead.
			GameManager.Instance.GetGtComponent<gtCrittercism>().SetCrittercismPlayerId(PlayerId);
		}
		
		// Defaults the sex to girl and, through the setter, writes player_male 0; a valid save
		// later replaces the field without touching that variable.
		this.Sex = SexType.girl;
	}
	
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		
		// Initial setup for save data for the player
		if (Application.isPlaying)
		{
			this.saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		
			// Load any data from save file
			Dictionary<string, object> savedData = this.saveGameManager.GetSaveData(Player.saveDataId) as Dictionary<string, object>;
			// Loading must come before SetupSaveData so the new SaveFile is seeded with loaded
			// values rather than the CSV starting values; a missing or invalid entry leaves the
			// starting values in place.
			this.LoadSavedData(savedData);
			
			this.SetupSaveData();
			
			// Registered last, so a save request can only arrive after saveData exists.
			this.saveGameManager.OnGameSaveHighestTriggered += this.OnSaveTriggered;
		}
	}
	
	public new void Update()
	{		
		// Holds off the base update until post-load initialization has finished.
		if (this.postLoadInitDone == false) return;

		base.Update();
	}
	
	//------------------------------------------------
	
	public override void OnPostFadeIn (gtLocationData sceneData)
	{
		base.OnPostFadeIn (sceneData);
		// Runs a level-up check each time a scene finishes fading in.
		Data.LevelUpCheck();

		var gmng = GameManager.Instance;
		List<NPC> activeNPCs = gmng.GetGtComponent<NPCManager>().Contacts;
		QuestManager manager = gmng.GetGtComponent<QuestManager>();
		UIManager uiMan = gmng.GetGtComponent<UIManager>();
	
		// Check for a break-up call if theres no call chat to play
		if (activeNPCs != null && activeNPCs.Count > 0 && !manager.HasCallChat && manager.ActiveChat == null && !Popup.PopupIsActive && !uiMan.IsCanvasScreenOpen())
		{
			for (int i = 0; i < activeNPCs.Count; i++)
			{
				// A NextBreakup of 0 means none is scheduled; otherwise it is compared with the
				// current time in seconds since 1970.
				if (activeNPCs[i].NextBreakup != 0 && activeNPCs[i].NextBreakup <= ((long)gtTime.SecondsSince1970()))
				{
					bool datingCheck = false;
					List<ProjectManager.ProjectInstance> activeProjects = gmng.GetGtComponent<ProjectManager>().ProjectInstances;
					// The NPC counts as being dated if any active project names it as the date
					// NPC.
					for (int j = 0; j < activeProjects.Count; j++)
					{
						if (activeProjects[j].DateNpcId == activeNPCs[i].UniqueId)
						{
							datingCheck = true;
							break;
						}
					}
					
					if (datingCheck)
					{
						// On chance of a break-up if you're currently dating that person
						
						// Increase the time we check for break-up chance against again to create a betten chance
						activeNPCs[i].NextBreakup += UnityEngine.Random.Range(100, 300);
					}
					else
					{
						// Opens a break-up call with a random intro line for this NPC, then stops,
						// so at most one break-up call starts per fade-in.
						manager.OpenCallChat(ChatWindow.CreateDataBreakup(GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem(gtHelpers.Hash(string.Format("npc_breakup:intro"))), activeNPCs[i].UniqueId),
						                     ChatWindow.ChatType.Breakup, string.Empty);
						
						break;
					}
				}
			}
		}
	}
	
	public void SetAvatar(AvatarController avatar)
	{
		this.avatar = avatar;
		
		// Marks the avatar's flash scene sprites as permanent before the handler is bound to it.
		avatar.DisplayPrefab.GetComponent<gtFlashScene>().permanentSprites = true;
		// The first avatar gets a fresh handler for the current sex; a later one keeps the
		// existing handler and its unlocks, points it at the new scene and reapplies its
		// customizations.
		if (this.CustomizationHandler == null)
		{
			this.CustomizationHandler = new CustomizationHandler(GetAvatarFlashScene(), this.sex, null, this.UpdateHandlerSaveData);
		}
		else
		{
			this.CustomizationHandler.FlashScene = GetAvatarFlashScene();
			this.CustomizationHandler.SetCustomizationsForInit();
			this.CustomizationHandler.SaveCallback = this.UpdateHandlerSaveData;
		}
	}
	
	public pellaNo.Rendering.gtFlashScene GetAvatarFlashScene()
	{
		// Returns null in three cases: no avatar, no display instance, or no gtFlashScene on that
		// instance; only the first and last log a warning.
		if (this.avatar == null)
		{
			gtLogger.LogWarning("customization", "Player does not have an Avatar assigned to it.");
			return null;
		}
		
		GameObject avatarDisplay = this.avatar.GetDisplayObjectInstance();
		if(avatarDisplay == null)
		{
			//no display objects, can happen with avatars that come from objects and are not placed in the city scene
			return null;
		}
		
		gtFlashScene flashScene = avatarDisplay.GetComponent<gtFlashScene>();
		if (flashScene == null)
		{
			gtLogger.LogWarning("customization", "AvatarController gameObject does not have a gtFlashScene attached to it.");
			return null;
		}
		
		return flashScene;
	}
	
	public gtFlashSceneData GetAvatarFlashSceneData()
	{
		gtFlashScene flashScene = this.GetAvatarFlashScene();
		if (flashScene == null)
		{
			return null;
		}
		
		return flashScene.GetSceneData();
	}
	
	public bool PurchaseItem(StoreItem storeItem, CustomizationHandler handler = null)
	{
		int softCost = 0;
		int hardCost = 0;

		// While gifting is active the price depends on the recipient: the Gift costs when the
		// customization target is the player, the Npc costs otherwise. Outside gifting the normal
		// costs apply.
		GiftingEngine cm = GameManager.Instance.GetGtComponent<GiftingEngine>();
		if(cm.IsActive) // if a gift is active
		{
			if(cm.CustCharType == CustomizationEngine.CustomizeCharType.Player)
			{
				softCost = storeItem.GiftSoftCost;
				hardCost = storeItem.GiftHardCost;
			}
			else
			{
				softCost = storeItem.NpcSoftCost;
				hardCost = storeItem.NpcHardCost;
			}
		}
		else
		{
			softCost = storeItem.SoftCost;
			hardCost = storeItem.HardCost;
		}
		
		// Checks and spends in one call; PurchaseItemCheck decides which currency is charged.
		bool purchased = this.PurchaseItemCheck(softCost, hardCost, true);
		
		if (purchased)
		{
            CustomizationHandler handlerToUse;
            // An explicit handler takes precedence, so an item can be unlocked on a handler other
            // than the player's own.
            if (handler != null)
            {
                handlerToUse = handler;
            }
            else
            {
                handlerToUse = this.CustomizationHandler;
            }
			// Mastery is awarded only for normal purchases. Each one gives 1 glam and, for the six
			// listed categories, 1 in the matching mastery, with makeup mapped to make-up; other
			// categories give only glam.
			if(!cm.IsActive && purchased)// for gifted items handled else where
			{
				GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("glam", 1);
				switch (storeItem.CategoryId)
				{
				case "accessory":
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("accessories", 1);
					break;
				case "hair":
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("hair", 1);
					break;
				case "tops":
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("tops", 1);
					break;
				case "pants":
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("pants", 1);
					break;
				case "shoes":
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("shoes", 1);
					break;
				case "makeup":
					GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery("make-up", 1);
					break;
				}
			}
			
			// Quest goal progress and the unlock run for both gifted and normal purchases.
			GameManager.Instance.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("buy_item"), gtHelpers.Hash(storeItem.Name), 0, 0);
			handlerToUse.UnlockItem(storeItem.Name);
			
			// Auto unlock the flat tights as well.
			pellaNo.Rendering.Customization cust = handlerToUse.FlashScene.GetSceneData().GetCustomization(storeItem.Name);
			// A tights item also unlocks its paired variant. A name containing _flat loses
			// everything from its last _flat on, and any other name gains _flat, so
			// tights_red_flat unlocks tights_red and tights_red unlocks tights_red_flat.
			if (cust != null && cust.slot == "tights")
			{
				// Strip the "_flat" from the name for the regular versions of the item.
				int flatSplit = storeItem.Name.LastIndexOf("_flat");
				string flatTightsName = flatSplit != -1 ? storeItem.Name.Substring(0, flatSplit) : storeItem.Name + "_flat";
				handlerToUse.UnlockItem(flatTightsName);
			}
			
		}
		
		return purchased;
	}
	
	public bool PurchaseItem(StoreColourItem storeColourItem, CustomizationHandler handler = null)
	{
		// Colour items have no gift pricing and award no mastery; a purchase only unlocks the
		// colour id within its category.
		bool purchased = this.PurchaseItemCheck(storeColourItem.SoftCost, storeColourItem.HardCost, true);
		
		if (purchased)
		{
            CustomizationHandler handlerToUse;
            if (handler != null)
            {
                handlerToUse = handler;
            }
            else
            {
                handlerToUse = this.CustomizationHandler;
            }
            handlerToUse.UnlockItem(storeColourItem.ColourCategory, storeColourItem.ColourId);

        }
		
		return purchased;
	}
	
	public bool CanPurchaseItem(StoreItem storeItem)
	{
		// Checks affordability without spending, and uses the regular costs even while gifting is
		// active.
		return this.PurchaseItemCheck(storeItem.SoftCost, storeItem.HardCost, false);
	}
	
	public bool CanPurchaseItem(StoreColourItem storeColourItem)
	{
		return this.PurchaseItemCheck(storeColourItem.SoftCost, storeColourItem.HardCost, false);
	}
	
	public CustomizationHandler CreateTempSexHandler(gtFlashScene flashScene, SexType sex)
	{
		// Builds a handler for a sex and stores it as that sex's candidate, replacing any earlier
		// one; only the handler for the sex chosen at commit time is kept.
		CustomizationHandler handler = new CustomizationHandler(flashScene, sex);
		
		switch (sex)
		{
			case SexType.girl:
			{
				this.tempGirlhandler = handler;
				break;
			}
			case SexType.boy:
			{
				this.tempBoyhandler = handler;
				break;
			}
		}
		
		return handler;
	}
	
	public CustomizationHandler GetTempSexHandler(SexType sex)
	{
		// Returns the stored candidate, which is null if none was created for that sex or after
		// CommitPlayerSelected cleared both.
		switch (sex)
		{
			case SexType.girl:
			{
				return this.tempGirlhandler;
			}
			case SexType.boy:
			{
				return this.tempBoyhandler;
			}
			default:
			{
				return null;
			}
		}
	}
	#endregion
	#region IPlayerData
	//------------------------------------------------
	
	public void CommitPlayerSelected()
	{
		// Creates new identity values on every call, replacing any restored in Awake, and persists
		// them straight away so later launches reuse them.
		this.playerId = this.GeneratePlayerId();
		authCode = this.GeneratePlayerAuthCode() ; 
		iv  = this.GenerateIV() ;
		gtLogger.Log("TNB", "Player.CommitPlayerSelected - playerId = {0}", this.playerId);
		
		PlayerPrefs.SetString("player_id", this.playerId);
		PlayerPrefs.SetString("auth_code", authCode);
		// The IV bytes are stored as Base64 because PlayerPrefs holds only strings, ints and
		// floats.
		PlayerPrefs.SetString("iv",System.Convert.ToBase64String(iv));
		
		// Register the crittercism playerId when we register the device with the webserver.
		GameManager.Instance.GetGtComponent<gtCrittercism>().SetCrittercismPlayerId(this.PlayerId);
		
		string version = gtApplication.GetAppVersion();
		
		// if we hav an install version stored in PlayerPrefs that means we had already loaded an old version of the
		// app and should keep that value so that it doesn't always reflect the version that you actually unpacked/installed. This test should
		// only exist until a while after the send out of the new version that has all the install version playerpref setting. After 3 months I believe
		// we will be sending all packets with install_version set.
		if (PlayerPrefs.HasKey("install_version"))
		{
			version = PlayerPrefs.GetString("install_version");
		}
		else
		{
			PlayerPrefs.SetString("install_version", version);
		}
		
		// Flushes the new ids and install version to disk before the rest of setup runs.
		PlayerPrefs.Save();
		
		// "Refresh" info on our friends if we do link with social networks
		// Do not update the server since hte device and player registrations do that and we don't want to override
		// information we've already sent with new info being set.			
		SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
		// Uses the _NoSave handlers so accounts that are already linked are refreshed without
		// pushing player info to the server again.
		if (socialManager)
		{
			FacebookManager facebookManager = GameManager.Instance.GetGtComponent<FacebookManager>();
			if (facebookManager && facebookManager.IsLoggedIn())
			{
				socialManager.HandleFacebookLoggedIn_NoSave();
			}
			if (ASocial_Wrapper.Instance != null && ASocial_Wrapper.Instance.IsSignedIn())
			{
				socialManager.HandleGameCenterAuthenticated_NoSave();
			}
		}
		
		// Adopts the candidate handler for the chosen sex; it must have been made with
		// CreateTempSexHandler first, because the lines below use it without a null check.
		switch (this.sex)
		{
			case SexType.girl:
			{
				this.CustomizationHandler = this.tempGirlhandler;
				break;
			}
			case SexType.boy:
			{
				this.CustomizationHandler = this.tempBoyhandler;
				break;
			}
		}
		
		this.tempGirlhandler = null;
		this.tempBoyhandler = null;
		
		// Rebinding the save callback and pushing both the handler's data and the player values
		// puts the new character into the next save.
		this.CustomizationHandler.SaveCallback = this.UpdateHandlerSaveData;
		this.CustomizationHandler.RefreshEquipped();
		
		this.UpdateHandlerSaveData(this.CustomizationHandler);
		this.UpdateSaveData();
		
		this.VarTable.SetValue("player_selected", 1);
        VarTable.SetString("install_version", version);
		// All pronoun and noun variables for text are derived from sex; the rival_ entries take
		// the same values as the player's own, and rival_sex picks rival_male or rival_female.
		this.VarTable.SetString("player_heshe", (this.sex == SexType.boy ? "he":"she"));
		this.VarTable.SetString("player_hisher", (this.sex == SexType.boy ? "his":"her"));
		this.VarTable.SetString("player_himher", (this.sex == SexType.boy ? "him":"her"));
		this.VarTable.SetString("player_himselfherself", (this.sex == SexType.boy ? "himself":"herself"));
		this.VarTable.SetString("player_boygirl", (this.sex == SexType.boy ? "boy" : "girl"));
		this.VarTable.SetString("player_manwoman", (this.sex == SexType.boy ? "man" : "woman"));
		this.VarTable.SetString("player_guygirl", (this.sex == SexType.boy ? "guy" : "girl"));
		this.VarTable.SetString("player_opposite_heshe", (this.sex == SexType.boy ? "she":"he"));
		this.VarTable.SetString("player_opposite_himher", (this.sex == SexType.boy ? "her":"him"));
		VarTable.SetString("rival_heshe", (this.sex == SexType.boy ? "he":"she"));
		VarTable.SetString("rival_hisher", (this.sex == SexType.boy ? "his":"her"));
		VarTable.SetString("rival_himher", (this.sex == SexType.boy ? "him":"her"));
		VarTable.SetString("rival_himselfherself", (this.sex == SexType.boy ? "himself":"herself"));
		VarTable.SetString("rival_sex", (this.sex == SexType.boy ? "rival_male" : "rival_female"));

		// The rival NPC must already be loaded for its names to be copied; otherwise only an error
		// is logged and setup continues.
		NPC rival = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId("rival");
		if (rival != null)
		{
			this.VarTable.SetString("rival_firstname", rival.FirstName);
			this.VarTable.SetString("rival_lastname", rival.LastName);
		}
		else
		{
			gtLogger.LogError(saveDataId, "faild to load rival!");
		}
		// The display name and the username both start as the same random first name, drawn from
		// the list for the chosen sex.
		string name = GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem(gtHelpers.Hash(this.Sex == SexType.boy
		    ? "male_firstname:name" : "female_firstname:name"));

		this.VarTable.SetString("player_name", name);
		this.VarTable.SetString("player_username", name);

		// Posts the new summary and asks for fresh headshots.
		this.SaveFriendRecord(true);

		CustomizationEngine ce = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		if (ce)
		{
			ce.PopulateOptionsList();
		}
		
		// Currency held in PlayerPrefs under GemsToRestore and CashToRestore is added to the new
		// player; GetInt returns 0 for a missing key, so nothing is added in that case. The same
		// amounts are copied into the var table.
		Data.AdjustValue("gems", PlayerPrefs.GetInt("GemsToRestore"), false);
		Data.AdjustValue("cash", PlayerPrefs.GetInt("CashToRestore"), false);
		VarTable.SetValue("GemsToRestore", PlayerPrefs.GetInt("GemsToRestore"));
		VarTable.SetValue("CashToRestore", PlayerPrefs.GetInt("CashToRestore"));

		FameManager fm = GameManager.Instance.GetGtComponent<FameManager>();
		fm.FameLeaderboard.RefreshLeaderboard();
	}
	
	public void UpdateDatingPreference(ProjectManager.ProjectInstance projectInstance)
	{
		// Only date projects with a known NPC change the preference. A same-sex date turns s into
		// b and anything else into g; an opposite-sex date turns g into b and anything else into
		// s. Starting from u, an opposite-sex date gives s, a later same-sex date gives b, and
		// another same-sex date then gives g.
		if (projectInstance.IsDate)
		{
			NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(projectInstance.DateNpcId);
			if (npc != null)
			{
				if (npc.Sex == this.Sex)
				{
					if (this.GetDatingPreference() == "s")
					{
						this.VarTable.SetString("player_dating_pref", "b");
					}
					else
					{
						this.VarTable.SetString("player_dating_pref", "g");
					}
				}
				else
				{
					if (this.GetDatingPreference() == "g")
					{
						this.VarTable.SetString("player_dating_pref", "b");
					}
					else
					{
						this.VarTable.SetString("player_dating_pref", "s");
					}
				}
			}
		}
	}
	
	public string GetDatingPreference()
	{
		// An unset or empty preference reads as u.
		string value = this.VarTable.GetString("player_dating_pref");
		if (string.IsNullOrEmpty(value))
		{
			return "u";
		}
		
		return value;
	}
	
	public int IncrementNumBreakupDecisions()
	{
		// Increments the counter in the var table and returns the new count, so 0 becomes 1 and 1
		// is returned.
		VarTable.SetValue("num_player_breakup_decisions", VarTable.GetValue("num_player_breakup_decisions") + 1);
		return VarTable.GetValue("num_player_breakup_decisions");
	}

	public void SaveFriendRecord(bool generateNewHeadshots = false)
	{
		// Only one post is in flight at a time. A call made while one is pending returns at once
		// and also skips headshot generation; OnCharacterSummaryPostComplete clears the flag
		// whatever the status.
		if (this.savingFriendRecord) return;
		
		this.savingFriendRecord = true;
		
		gtRequest request = pellaNo.Web.gtRequest.GetRequestGameObject("SaveFriendRecordRequest");
		// For example, playerId abc gives /char_summary/abc/char_1.
		string endpoint = string.Format("/char_summary/{0}/{1}", this.playerId, Player.CharacterId);
		
		request.Init(-1.0f, true, true);
		request.SetEndpoint(endpoint);
		request.BodyData = this.GetFriendRecordJson();
		request.Method = gtRequest.RequestMethod.Post;
		request.CallOnComplete += OnCharacterSummaryPostComplete;
		request.Send(CharacterSummarySalt);
		if (generateNewHeadshots)
			GameManager.Instance.GetGtComponent<HeadshotStudio>().GenerateHeadshot(null);
		
		return;
	}
	#endregion
	#region Debug
	
	//Debugging
	public void DebugUnlockAllItems()
	{
		CustomizationEngine cm = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		// Unlocks every store item of the current sex that the avatar's scene has a customization
		// for, so an avatar flash scene must exist. Every listed item, with or without a
		// customization, then has its level and all eight price fields set to 0, so later cost
		// checks on these objects pass without spending.
		foreach (KeyValuePair<string, List<StoreItem>> pair in cm.GetStoreItems(this.sex))
		{
			for (int i = 0; i < pair.Value.Count; i++)
			{
				StoreItem item = (StoreItem)pair.Value[i];
				pellaNo.Rendering.Customization cust = this.GetAvatarFlashSceneData().GetCustomization(item.Name);
				if(cust != null)
                {
					this.CustomizationHandler.UnlockItem(cust.name);
                }
				item.Level = 0;
				item.SoftCost = 0;
				item.HardCost = 0;
				item.SaleSoftCost = 0;
				item.SaleHardCost = 0;
				item.GiftSoftCost = 0;
				item.GiftHardCost = 0;
				item.NpcSoftCost = 0;
				item.NpcHardCost = 0;
			}
		}
	}
	
	//------------------------------------------------
	#endregion
	#region Private Methods
	
	private string GetFriendRecordJson(bool format = false)
	{
		// Builds a summary object plus an optional push_token for the character summary post.
		// Name, username and customization lists come from friendRecord, while level, currencies
		// and fame are read live.
		Dictionary<string, object> summary = new Dictionary<string, object>();

		Dictionary<string, object> playerInfo = new Dictionary<string, object>();
		playerInfo.Add("name", this.friendRecord.Name);
		playerInfo.Add("username", this.friendRecord.Username);
		// Reading Data here also refreshes the save snapshot.
		playerInfo.Add("level", this.Data.CurrentLevel);
        playerInfo.Add("fame", GameManager.Instance.GetGtComponent<FameManager>().PlayerFame);
        // Sex is sent as the enum's integer value: boy 0, girl 1.
        playerInfo.Add("sex", (int)this.Sex);
        playerInfo.Add("last_save_time", string.Empty); // I left this in the Json with an empty value because other lang use the same format and I didn't want to remove it and break the server
        playerInfo.Add("hard_currency", this.CurrencyHard);
        playerInfo.Add("sort_currency", this.CurrencySoft);
        
		// Customization fields are included only once a handler exists, although their values come
		// from friendRecord; unlocked items are copied into a new List before serialization.
		if (this.CustomizationHandler != null)
        {
			playerInfo.Add("avatar_customizations", this.friendRecord.Customizations);
        	playerInfo.Add("avatar_colours", this.friendRecord.CustomizationColours);

			List<string> unlockedItems = new List<string>();
			foreach (string item in this.friendRecord.UnlockedItems)
			{
				unlockedItems.Add(item);
			}
			playerInfo.Add("unlocked_items", unlockedItems);
		}
		
		summary.Add("summary", playerInfo);
		
		string pushToken = GameManager.Instance.GetGtComponent<NotificationManager>().PushToken;
		// push_token is left out entirely when no token is known.
		if (pushToken != null)
		{
			summary.Add("push_token", pushToken);
		}
		
		return Json.Serialize(summary, format);
	}
	
	private bool PurchaseItemCheck(int softCost, int hardCost, bool actuallyPurchase)
	{
		string costCurrencyId = string.Empty;
		int costCurrencyValue = 0;
		
		// Only one currency is charged, and a positive soft cost takes precedence: an item priced
		// 10 cash and 5 gems costs only 10 cash, and gems are charged only when the soft cost is 0
		// or less. With neither cost positive, the item counts as affordable and nothing is spent.
		if (softCost > 0)
		{
			costCurrencyId = "cash";
			costCurrencyValue = softCost;
		}
		else if (hardCost > 0)
		{
			costCurrencyId = "gems";
			costCurrencyValue = hardCost;
		}
		else
		{
			gtLogger.LogWarning("player", "Tried to purchase something that has 0 sorf/hard cost");
			return true;
		}
		
		// CheckCost decides affordability; SpendCost runs only when actually purchasing and the
		// check has passed.
		bool purchased = GameManager.Instance.CheckCost(costCurrencyId, costCurrencyValue);
		if (actuallyPurchase && purchased)
		{
			GameManager.Instance.SpendCost(costCurrencyId, costCurrencyValue);
		}
		
		return purchased;
	}
	
	
	
	private string GeneratePlayerId()
	{
		// Uses the Android helper's GUID when that helper instance exists, otherwise a plain GUID.
		if (CustomAndroidUtils.Instance != null)
		{
			return CustomAndroidUtils.Instance.CreateGUIDWithAndroidID();
		}
		else
		{
			return gtHelpers.GUID();
		}
	}
	private string GeneratePlayerAuthCode()
	{ 
		return gtHelpers.GUID();
	}
	private byte [] GenerateIV()
	{
		System.Security.Cryptography.RijndaelManaged crypto = new System.Security.Cryptography.RijndaelManaged();
        crypto.Key = System.Text.Encoding.UTF8.GetBytes(pellaNo.Manager.gtSaveGameManager.CRYPT_KEY);
        // A 128-bit block size yields a 16-byte random IV, which is stored with the player ids and
        // restored in Awake.
        crypto.BlockSize = 128;
		crypto.GenerateIV();
		return crypto.IV;
	}
	
	private void ParseStartingValues()
	{
		// Prefers a fresh copy of the CSV from the asset bundles, looked up by the inspector
		// asset's name, and falls back to the inspector asset when none is found.
		TextAsset freshTextAsset = this.startingValuesCSV != null ? gtAssetBundleManager.LoadFile<TextAsset>(this.startingValuesCSV.name) : null;
		if (freshTextAsset != null)
		{
			this.startingValuesCSV = freshTextAsset;
		}
		
		if (this.startingValuesCSV == null)
		{
			gtLogger.LogError(Player.saveDataId, "Player is missing starting values csv reference in the inspector.");
			return;
		}
		
		List<List<string>> startingValuesCsvData = gtCSV.GetCSVDataFromTextAsset(this.startingValuesCSV);
		// The CSV must have exactly a header row and one value row, with at least four columns in
		// this order: level, energy, cash, gems.
		if (startingValuesCsvData.Count == 2)
		{
			// We have 1 header row + 1 value rows.
			int csvIndex = 0;
			
			// Lets assume the player is level 1, with 0 cash/gems and potentially the
			// max amount of energy the first level has to offer.
			int level = 1;
			int energy = this.playerData.CurrentLevelData.MaxEnergy;
			int cash = 0;
			int gems = 0;
			
			// Parse the starting values from the csv, level being the first column.
			List<string> row = startingValuesCsvData[csvIndex + 1];
			int i = 0;
			// int.TryParse writes 0 on failure, so a column that cannot be parsed becomes 0 rather
			// than the default assigned above; only a warning is logged.
			if (!int.TryParse(row[i], out level))
			{
				gtLogger.LogWarning(Player.saveDataId, "Failed to parse level in {0}", this.startingValuesCSV.name);
			}
			i++;
			if (!int.TryParse(row[i], out energy))
			{
				gtLogger.LogWarning(Player.saveDataId, "Failed to parse energy in {0}", this.startingValuesCSV.name);
			}
			
			// An energy of -1 means the max energy of the level data current at this point, before
			// the parsed level is applied. A row of 1,-1,500,10, for example, starts the player at
			// level 1 with that max energy, 500 cash and 10 gems.
			if (energy == -1) {
				energy = this.playerData.CurrentLevelData.MaxEnergy;
			}
			i++;
			if (!int.TryParse(row[i], out cash))
			{
				gtLogger.LogWarning(Player.saveDataId, "Failed to parse cash in {0}", this.startingValuesCSV.name);
			}
			i++;
			if (!int.TryParse(row[i], out gems))
			{
				gtLogger.LogWarning(Player.saveDataId, "Failed to parse gems in {0}", this.startingValuesCSV.name);
			}
			
			// Now update the PlayerData values accordingly
			this.playerData.SetCurrentLevel(level);
			// Energy is stored under the same key that the save file uses for its energy entry.
			this.playerData.SetValue(Player.EnergySaveId, energy);
			this.playerData.SetValue("cash", cash);
			this.playerData.SetValue("gems", gems);
		}
		else
		{
			gtLogger.LogError(Player.saveDataId, "Player starting values csv has invalid number of rows");
			return;
		}
		
		return;
	}
	
	private void OnCharacterSummaryPostComplete(gtResponse response)
	{
		// Clears the in-flight guard on any status so the next SaveFriendRecord can post; only
		// status 200 counts as success.
		this.savingFriendRecord = false;
		if (response.StatusCode == 200)
		{
			gtLogger.LogSuccess("player", "Character summary post succeeded!");
		}
		else
		{
			gtLogger.LogError("player", "Character summary post failed with status {0} {1}", response.StatusCode, response.GetStatusString());
		}
	}
	
	private void OnCharacterSummaryGetComplete(gtResponse response)
	{
		// Clears the same in-flight guard as the post handler.
		this.savingFriendRecord = false;
		if (response.StatusCode == 200)
		{
			gtLogger.LogSuccess("player", "Character summary get succeeded!");
		}
		else
		{
			gtLogger.LogError("player", "Character summary get failed with status {0} {1}", response.StatusCode, response.GetStatusString());
		}
	}
	
	private void LevelUpReaction()
	{
		// Take a look at the player before they level up
		// This happens in OnPreLevelUp so it occurs right
		// before the level up popup. This lets you leave
		// enough time for the camera panning to finish so
		// it looks nice.
		if (Camera.main)
		{
			SceneCamera cam = Camera.main.GetComponent<SceneCamera>();
			
			// Pans over 0.5 toward the position of the avatar's parent marker in the current
			// location's main scene; without a SceneCamera or an avatar nothing happens.
			if (cam != null && avatar != null)
			{
				cam.PanCameraTo(cam.GetParallaxedMarkerPosition(gtMarker.FindMarkerParent(avatar.transform),
				                                                pellaNo.GameSystems.gtLocation.CurrentLocation.mainScene,
				                                                avatar.transform),
				                0.5f, null);
			}
		}
	}
	
	private void OnCloseLevelupPopup(List<PlayerData.LevelReward> rewards)
	{
		RewardManager rewardManager = gtGameManager.Instance.GetGtComponent<RewardManager>();
		
		// Every effect below needs both a RewardManager and an avatar; without either, this
		// handler spawns no rewards, plays no animation, shows no unlocks and refreshes no doors.
		if (rewardManager && avatar != null)
		{
			rewardManager.TriggerAllRewards();
			
			for (int i = 0; i < rewards.Count; i++)
			{
				// Each reward is spawned at the avatar's x with y 0, and gems and cash rewards are
				// also logged as level-up currency sources.
				rewardManager.GenerateReward(new Vector2(avatar.transform.position.x, 0.0f), rewards[i].rewardName, rewards[i].rewardAmount);
				
			// Generate analytics
				if (rewards[i].rewardName == "gems")
				{
					pellaNo.Manager.gtGameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(rewards[i].rewardAmount, Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, "Game", "level_up");
				}
				else if (rewards[i].rewardName == "cash")
				{
					pellaNo.Manager.gtGameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(rewards[i].rewardAmount, Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, "Game", "level_up");
				}
				
			}

			// Tops energy up to the new level's maximum as a reward: a max of 30 with 12 current
			// gives an energy reward of 18. Nothing is spawned when energy is already at or above
			// the max.
			int energyToFill = this.Data.CurrentLevelData.MaxEnergy - this.Data.Energy;
			if (energyToFill > 0)
			{
				rewardManager.GenerateReward(new Vector2(avatar.transform.position.x, 0.0f), "energy", energyToFill);
			}
			
			avatar.PlayCharacterAnimation("levelup");
			UIManager uiman = GameManager.Instance.GetGtComponent<UIManager>();

			// Each item tied to the new level gets a breadcrumb, and the new-customization
			// notification is shown once if the list is not empty.
			List<string> unlockedItems = CheckForUnlockedCustomizations();
			if (unlockedItems != null)
			{
				foreach (string unlockedItem in unlockedItems)
				{
					uiman.ActivateBreadCrumbCallouts("Customization", unlockedItem);
				}
				
				if (unlockedItems.Count > 0)
				{
					GameManager.Instance.GetGtComponent<CustomizationEngine>().ShowNewCustNotification();
				}
				
			}
			
			// also check the specific categories in the selif engine
			SelfieCustDataSource selfieCMData = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
			unlockedItems = null;
			// Selfie items unlocked at this level get their own breadcrumbs, but no notification
			// is shown for them.
			unlockedItems = selfieCMData.CheckForUnlockedCustomizations();
			
			if (selfieCMData && unlockedItems != null)
			{
				foreach (string unlockedItem in unlockedItems)
				{
					uiman.ActivateBreadCrumbCallouts("Selfie", unlockedItem);
				}
			}
			
			// Update all doors in the current city
			SceneManager sm = GameManager.Instance.GetGtComponent<SceneManager>();
			// Entrances in the current scene are refreshed after the level change.
			sm.RefreshAllEntrancesInScene();
			
		}
		
		return;
	}
	
	private List<string> CheckForUnlockedCustomizations()
	{
		CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

		List<string> unlockedItems = new List<string>();

		// Matches only items whose level equals the current level exactly. Free, non-hidden items
		// are unlocked on the spot, and every matching item, paid or hidden included, is returned
		// for breadcrumbs.
		foreach (KeyValuePair<string, List<StoreItem>> pair in customizationEngine.GetStoreItems(this.sex))
		{
			foreach (StoreItem item in pair.Value)
			{
				if (item.Level == this.Data.CurrentLevel)
				{
					if (item.SoftCost == 0 && item.HardCost == 0 && item.Hidden == 0)
					{
						this.CustomizationHandler.UnlockItem(item.Name);
					}
					unlockedItems.Add(item.Name);
				}
			}
		}
		return unlockedItems;
	}
	
	private bool ShowGetFreeCurrency()
	{
		bool hasPurchasedIAP = VarTable.GetValue("has_purchased_iap") == 0; 
		bool risingStarOfferAvailable = VarTable.GetValue("rising_star_offer2") == 1;
		
		return hasPurchasedIAP && risingStarOfferAvailable;
	}
	
	//------------------------------------------------
	//  Save data
	//------------------------------------------------
	
	#region SaveData
	private void SetupSaveData()
	{
		// Creates the SaveFile tagged with the Player id and version 1 and adds each key once;
		// later changes arrive through the UpdateInSave calls in UpdateSaveData.
		this.saveData = new SaveFile(new SaveMetaData(Player.saveDataId, Player.currentSaveVersion));
		
		this.saveData.AddToSave(Player.LevelSaveId, this.playerData.CurrentLevel);
		this.saveData.AddToSave(Player.EnergySaveId, this.playerData.Energy);
		this.saveData.AddToSave(Player.SoftCurrencySaveId, this.playerData.GetValue("cash"));
		this.saveData.AddToSave(Player.HardCurrencySaveId, this.playerData.GetValue("gems"));
		this.saveData.AddToSave(Player.XpSaveId, this.playerData.XP);
		// Sex is saved as the string boy or girl, matching the parse in LoadSavedData.
		this.saveData.AddToSave(Player.GenderSaveId, this.sex == SexType.boy ? "boy" : "girl");
		// The random project is saved by name, and an empty string means none.
		this.saveData.AddToSave(Player.RandomProjectNameSaveId, this.assignedRandomProject != null ? this.assignedRandomProject.Name : string.Empty);
		this.saveData.AddToSave(Player.NextProjectOfferSaveId, this.nextOfferTime);
		this.saveData.AddToSave(Player.NextEnergyGainTimeSaveId, this.playerData.NextEnergyGainTime);
		this.saveData.AddToSave(Player.HasInitializedSaveId, this.playerData.HasInitialized);
		
		// Customization data is added only when a handler already exists, for example one created
		// from a valid save.
		if (this.CustomizationHandler != null)
		{
			// Update the customization specific data
			this.CustomizationHandler.UpdateSaveData(this.saveData);
		}
	}
	
	private void UpdateSaveData()
	{
		// Does nothing outside play mode or before SetupSaveData; it updates the same ten values
		// that SetupSaveData adds.
		if (Application.isPlaying && this.saveData != null)
		{
			this.saveData.UpdateInSave(Player.LevelSaveId, this.playerData.CurrentLevel, false);
			this.saveData.UpdateInSave(Player.EnergySaveId, this.playerData.Energy, false);
			this.saveData.UpdateInSave(Player.SoftCurrencySaveId, this.playerData.GetValue("cash"), false);
			this.saveData.UpdateInSave(Player.HardCurrencySaveId, this.playerData.GetValue("gems"), false);
			this.saveData.UpdateInSave(Player.XpSaveId, this.playerData.XP, false);
			this.saveData.UpdateInSave(Player.GenderSaveId, this.sex == SexType.boy ? "boy" : "girl", false);
			this.saveData.UpdateInSave(Player.RandomProjectNameSaveId, this.assignedRandomProject != null ? this.assignedRandomProject.Name : string.Empty, false);
			this.saveData.UpdateInSave(Player.NextProjectOfferSaveId, this.nextOfferTime, false);
			this.saveData.UpdateInSave(Player.NextEnergyGainTimeSaveId, this.playerData.NextEnergyGainTime, false);
			this.saveData.UpdateInSave(Player.HasInitializedSaveId, this.playerData.HasInitialized, false);
		}
	}
	
	private void UpdateHandlerSaveData(CustomizationHandler handler)
	{
		// Writes the given handler's data, which need not be the player's own handler, but only
		// once the player has a handler and saveData exists.
		if (Application.isPlaying && this.saveData != null && this.CustomizationHandler != null)
		{
			handler.UpdateSaveData(this.saveData);
		}
	}
	
	private void LoadSavedData(Dictionary<string, object> loadedData)
	{
		// Nothing is loaded unless the entry exists, has META, matches version 1 and holds every
		// required key; otherwise the CSV starting values stay.
		if (loadedData != null && loadedData.ContainsKey("META"))
		{
			SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
			if (metaData.Version == Player.currentSaveVersion
			   && this.CheckLoadedDataKeys(loadedData)
			   )
			{
				// Data contains all the things we are looking for; it is valid data, so update our in memory copy with loaded values.
				this.playerData.CurrentLevel = Convert.ToInt32(loadedData[Player.LevelSaveId]);
				this.playerData.Energy = Convert.ToInt32(loadedData[Player.EnergySaveId]);
				// XP below the previous level's cutoff is raised to that cutoff, so a cutoff of
				// 500 with a saved 420 loads as 500 and XP cannot sit under the loaded level's
				// floor.
				int loadedXP = Convert.ToInt32(loadedData[Player.XpSaveId]);
				if (this.playerData.PreviousLevelData != null)
				{
					if (loadedXP < this.playerData.PreviousLevelData.XpCutoff)
					{
						loadedXP = this.playerData.PreviousLevelData.XpCutoff;
					}
				}
				this.playerData.SetValue("xp", loadedXP);
				this.playerData.SetValue("cash", Convert.ToInt32(loadedData[Player.SoftCurrencySaveId]));
				this.playerData.SetValue("gems", Convert.ToInt32(loadedData[Player.HardCurrencySaveId]));
				// Any gender string other than boy loads as girl.
				this.sex = (Convert.ToString(loadedData[Player.GenderSaveId]) == "boy" ? SexType.boy : SexType.girl);
				
				string randomProjectName = Convert.ToString(loadedData[Player.RandomProjectNameSaveId]);
				if (!string.IsNullOrEmpty(randomProjectName))
				{
					// The saved name is looked up among ProjectManager's definitions.
					this.assignedRandomProject = (ProjectManager.ProjectDefinition)GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectDefinition(randomProjectName);
				}
				else
				{
					this.assignedRandomProject = null;
				}
				
				this.nextOfferTime = Convert.ToUInt32(loadedData[Player.NextProjectOfferSaveId]);
				this.playerData.NextEnergyGainTime = Convert.ToUInt32(loadedData[Player.NextEnergyGainTimeSaveId]);
				this.playerData.HasInitialized = Convert.ToBoolean(loadedData[Player.HasInitializedSaveId]);
				
				// A new handler is built from the same dictionary and replaces any existing one.
				this.CustomizationHandler = global::CustomizationHandler.CreateFromSaveData(this.sex, loadedData, this.UpdateHandlerSaveData);
			}
		}
	}
	
	private bool OnSaveTriggered(string bucket)
	{
		if (this.saveData != null)
		{
			// Dirty is read before DoFinalize and passed on, so registration gets the flag as it
			// stood before finalizing. The method returns false with a warning both when no
			// SaveFile exists and when finalizing fails.
			bool wasDirty = this.saveData.Dirty;
			if (this.saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(this.saveData, bucket, wasDirty);
				return true;
			}
		}
		
		gtLogger.LogWarning(Player.saveDataId, "Failed to finalize save data!");
		return false;
	}
	
	private bool CheckLoadedDataKeys(Dictionary<string, object> loadedData)
	{
		string[] requiredKeys = { Player.LevelSaveId, Player.EnergySaveId, Player.SoftCurrencySaveId, Player.HardCurrencySaveId, Player.XpSaveId, Player.GenderSaveId, Player.RandomProjectNameSaveId, Player.NextProjectOfferSaveId, Player.NextEnergyGainTimeSaveId, Player.HasInitializedSaveId};
		
		// Stops at the first missing key and logs its name.
		for (int i = 0; i < requiredKeys.Length; i++)
		{
			if (!loadedData.ContainsKey(requiredKeys[i]))
			{
				gtLogger.LogError("player", "Player loadedData does not contain the required key \"{0}\"", requiredKeys[i]);
				return false;
			}
		}
		
		return true;
	}
	#endregion

	private void HandleCurrencyChanged(string currencyKey, int newValue)
	{
		// Only gem changes for a player with no recorded IAP purchase are checked.
		if (currencyKey != "gems" || VarTable.GetValue("num_iap_purchased") != 0)
			return;
		
		const int kGemsValue = 8000; // 8 thousand
		// The threshold comes from the remote constant kgems_cheater_threshold and falls back to
		// 8000. Reaching 8000 gems with no IAP sets is_cheater_kgems to 1 unless not_cheater is
		// nonzero, and nothing here ever clears the flag.
		var remoteCheatThreshold = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager.Get<int>(KGemsThresholdRemoteVarKey, kGemsValue);
		if(newValue >= remoteCheatThreshold )//if we have too many gems and have not made any IAP or are not flagged as a cheater
		{
			bool notCheaterVarTable = VarTable.GetValue(NotCheaterVarKey) != 0;
			if(!notCheaterVarTable)//if not flagged as not a cheater
				VarTable.SetValue(IsCheaterKGemsVarKey, 1);
		}
	}
	#endregion
}
