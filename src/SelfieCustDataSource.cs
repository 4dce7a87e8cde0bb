using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Utilities;
using pellaNo.Manager;

using SaveData = System.Collections.Generic.Dictionary<string, object>;

/// <summary>
/// Selfie cust data source.
/// </summary>
public class SelfieCustDataSource : gtStaticComponent<SelfieCustDataSource>
{
	private const string LoggerTag = "selfie cust data source";

	public const string CategoryString = "selfie_category_";

	/// <summary>
	/// Written into the save metadata each time the save file is created or rebuilt from loaded
	/// data.
	/// </summary>
	private const int currentSaveVersion = 1;
	private const string SaveFileName = "SelfieData";
	private readonly string optionsDictString = "options";
	private readonly string purchasedDictString = "purchased";

	/// <summary>
	/// The cust type to differentiate the containing data *without* having to
	/// explicitly check types.
	/// </summary>
	public enum CustType
	{
		Background = 0,
		Emotion = 1,
		KrewVIP = 2,
		Sticker = 3,
		Chat = 4
	}

	[SerializeField]
	private TextAsset generalCustomizationsCsv;

	[SerializeField]
	private TextAsset krewVipEmotionsCsv;

	// This is for debugging purposes only.
	private bool debugUnlockOptions = false;
	/// <summary>
	/// Gets or sets a value indicating whether [debug unlock options].
	/// </summary>
	/// <value><c>true</c> if [debug unlock options]; otherwise, <c>false</c>.</value>
	public bool DebugUnlockOptions
	{
		get
		{
			// Outside debug builds this always reads false, whatever was assigned.
			return gtApplication.IsDebugBuild() ? this.debugUnlockOptions : false;
		}
		set
		{
			this.debugUnlockOptions = value;
		}
	}

	/// <summary>
	/// Gets a value indicating whether player chose dordania in the tutorial.
	/// </summary>
	public bool TutChoseDordania
	{
		get
		{
			return GameManager.Instance.GetGtComponent<VariableTable>().GetValue("tut_chose_dordania") == 1;
		}
	}

	/// <summary>
	/// Gets a value indicating whether player chose syvania in the tutorial.
	/// </summary>
	public bool TutChoseSyvania
	{
		get
		{
			return GameManager.Instance.GetGtComponent<VariableTable>().GetValue("tut_chose_syvania") == 1;
		}
	}

	/// <summary>
	/// List of all customization options.
	/// </summary>
	/// <value>All cust options.</value>
	public List<ISelfieCustData> AllCustOptions { get; private set; }

	/// <summary>
	/// Purchase identifiers of the options that have been purchased.
	/// </summary>
	private List<string> purchasedCustOptions = new List<string>();

	private UIManager uiManager;
	private SaveGameManager saveGameManager;
	private SaveFile saveData;
	private HashSet<string> optionsHashSet;
	private KrewVipOption[] npcEmotions;

	protected override void OnAwake()
	{
		base.OnAwake();
		// Find the CSV.
		TextAsset textAsset = gtFileManager.LoadResource<TextAsset>(new AssetPath(string.Empty, this.generalCustomizationsCsv.name, string.Empty));
		if (textAsset != null)
		{
			this.generalCustomizationsCsv = textAsset;
		}
		
		textAsset = gtFileManager.LoadResource<TextAsset>(new AssetPath(string.Empty, this.krewVipEmotionsCsv.name, string.Empty));
		if (textAsset != null)
		{
			this.krewVipEmotionsCsv = textAsset;
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void OnUpdate()
	{
		if (BottomHUD.IsButtonLocked("Selfie") &&
		    GameManager.Instance.GetGtComponent<VariableTable>().GetValue("selfie_menu") == 1)
		{
			BottomHUD.ShowButtonCallout("Selfie");
		}
	}

	/// <summary>
	/// Wire up PostLoadInit.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		uiManager = GameManager.Instance.GetGtComponent<UIManager>();

		saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		// Save data must be loaded before LoadData runs, because LoadData compares against the
		// saved option ids to decide which new options get breadcrumb callouts.
		SaveData loadedData = (SaveData)saveGameManager.GetSaveData(SelfieCustDataSource.SaveFileName);
		if (loadedData != null)
		{
			if (!this.LoadSavedData(loadedData))
			{
				this.SetupSaveData();
			}
		}
		else
		{
			this.SetupSaveData();
			gtLogger.LogWarning(SelfieCustDataSource.SaveFileName, "No save data was loaded, does it exist?");
		}
		// Registered before the catalogue loads, so a save fired in between still writes the
		// purchases that were loaded.
		saveGameManager.OnGameSaveHighestTriggered += this.OnSaveTriggered;

		this.LoadData(this.generalCustomizationsCsv, this.krewVipEmotionsCsv);

		// LOAD THE NPC EMOTIONS
		NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		List<NPC> npcList = npcManager.Contacts;
		List<ISelfieCustData> emotionList = this.AllCustOptions.FindAll(
			delegate (ISelfieCustData data) 
			{
				return data.OptionType == SelfieCustDataSource.CustType.Emotion;
			});
		// Every NPC contact shares this one array. Each entry is bought under "npc_<emotion id>",
		// so buying an emotion for one NPC counts for all of them.
		this.npcEmotions = new KrewVipOption[emotionList.Count];
		for (int i = 0; i < emotionList.Count; i++)
		{
			this.npcEmotions[i] = new KrewVipOption("npc", emotionList[i].Id, emotionList[i].Id, 0, 0, 0, null, null);	
		}

		// Existing contacts are added here and later ones through the event. KrewVIP entries are
		// added after LoadData, so they get no emotions from the table and take no part in the
		// new-option breadcrumbs.
		for (int i = 0; i < npcList.Count; i++)
		{
			this.HandleOnContactAdded(npcList[i]);
		}
		npcManager.OnContactAdded += this.HandleOnContactAdded;
	}

	/// <summary>
	/// Wires up dynamically loaded contacts.
	/// </summary>
	/// <param name="npc">Npc.</param>
	private void HandleOnContactAdded(NPC npc)
	{
		SelfieCustOption baseData = new SelfieCustOption(CustType.KrewVIP, npc.UniqueId, 0, 0, 0, null, null);
		this.AllCustOptions.Add(new KrewVipData(baseData, this.npcEmotions));
	}

	/// <summary>
	/// Gets an option by identifier.
	/// </summary>
	/// <returns>The option by identifier.</returns>
	/// <param name="itemId">Item identifier.</param>
	public ISelfieCustData GetOptionById(string itemId)
	{
		foreach (ISelfieCustData option in this.AllCustOptions)
		{
			// Returns the first match only. KrewVIP rows and chat variants can share an Id with
			// other entries.
			if (option.Id == itemId)
			{
				return option;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Determines if option has been purchased.
	/// </summary>
	/// <returns><c>true</c> if option has been purchased; otherwise, <c>false</c>.</returns>
	/// <param name="option">Option.</param>
	public bool IsOptionPurchased(ISelfieCustData option)
	{
		return this.purchasedCustOptions.Contains(option.GetPurchaseIdentifier());
	}

	/// <summary>
	/// Purchases an option.
	/// </summary>
	/// <param name="option">Option.</param>
	public void PurchaseOption(ISelfieCustData option)
	{
		if (!this.IsOptionPurchased(option))
		{
			// The guard keeps the purchase list free of duplicates, because the list is written to
			// the save as it stands.
			this.purchasedCustOptions.Add(option.GetPurchaseIdentifier());
		}
	}

	/// <summary>
	/// Determines whether this option is locked. Based on if the current level is higher
	/// or equal to the level requirement.
	/// </summary>
	/// <returns><c>true</c> if this option is locked; otherwise, <c>false</c>.</returns>
	/// <param name="option">Option.</param>
	public bool IsOptionLocked(ISelfieCustData option)
	{
		if (this.DebugUnlockOptions)
		{
			return false;
		}

		// Locked if any one rule holds. Level is above the player's, or a named variable is below
		// 1, or an unbought option has any cost. Options that are free, have no variable and have
		// a met level are always unlocked.
		return (option.LevelRequirement > GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel ||
			(!string.IsNullOrEmpty(option.LockedOnVariable) && GameManager.Instance.GetGtComponent<VariableTable>().GetValue(option.LockedOnVariable) < 1) ||
			(!this.IsOptionPurchased(option) && (option.HardCost > 0 || option.SoftCost > 0)));
	}

	/// <summary>
	/// Checks to see if there are any customization options available for the player's current level.
	/// (Generally intended to be run on level up)
	/// </summary>
	public List<string> CheckForUnlockedCustomizations()
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		List<string> options = new List<string>();
		
		if (player)
		{
			PlayerData playerData = player.Data;
			
			if (playerData != null)
			{
				foreach (ISelfieCustData option in this.AllCustOptions)
				{
					// Uses exact equality, so only options unlocked at exactly this level are
					// reported; options from skipped levels are not.
					if (option.LevelRequirement == playerData.CurrentLevel)
					{
						options.Add(option.Id);
					}
				}
			}
		}
		
		return options;
	}

	/// <summary>
	/// Sets a specified item id have a new callout.
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	public void SetCallouts(string itemId)
	{
		ISelfieCustData data = this.GetOptionById(itemId);
		// The callout key is the category prefix plus the enum name, for example
		// "selfie_category_Sticker". This throws if itemId matches no option.
		string backerKey = CategoryString + data.OptionType;
		this.uiManager.EnableCalloutVisibility(backerKey, true);
	}

	private enum DataColumns
	{
		OptionType = 0,
		Id,
		LevelReq,
		SoftCost,
		HardCost,
		LockOnVariable,
		AdditionalInfo
	}

	private enum KrewVipEmotionsColumns
	{
		Id = 0,
		Emotion,
		Emoticon,
		LevelReq,
		SoftCost,
		HardCost,
		LockOnVariable
	}
	
	/// <summary>
	/// Loads the data.
	/// </summary>
	/// <param name="generalOptionsCsv">General options CSV.</param>
	/// <param name="krewVipCsv">Krew vip CSV.</param>
	private void LoadData(TextAsset generalOptionsCsv, TextAsset krewVipCsv)
	{
		List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(generalOptionsCsv);
		
		// Init members.
		this.AllCustOptions = new List<ISelfieCustData>(rows.Count);
		// Every row must have exactly as many cells as DataColumns has entries (7); rows with any
		// other count are skipped.
		int numOfColumns = System.Enum.GetNames(typeof(DataColumns)).Length;
		// Skip the information in the first row, at index 0.
		for (int rowIdx = 1; rowIdx < rows.Count; rowIdx++)
		{
			List<string> row = rows[rowIdx];
			if (row.Count != numOfColumns)
			{
				gtLogger.LogError(LoggerTag, "Row not formatted correctly: " + rowIdx);
				continue;
			}
			
			// Convert the data.
			// First Column: option type.
			CustType type = (CustType)System.Enum.Parse(typeof(CustType), row[(int)DataColumns.OptionType]);
			
			// Yepp, just leaving these in as strings.
			string id = row[(int)DataColumns.Id];
			
			int levelReq = 0;
			if (!string.IsNullOrEmpty(row[(int)DataColumns.LevelReq]))
			{
				levelReq = int.Parse(row[(int)DataColumns.LevelReq]);
			}
			
			int softCost = 0;
			if (!string.IsNullOrEmpty(row[(int)DataColumns.SoftCost]))
			{
				softCost = int.Parse(row[(int)DataColumns.SoftCost]);
			}
			
			int hardCost = 0;
			if (!string.IsNullOrEmpty(row[(int)DataColumns.HardCost]))
			{
				hardCost = int.Parse(row[(int)DataColumns.HardCost]);
			}
			
			string lockOnVariable = row[(int)DataColumns.LockOnVariable];
			string additional = row[(int)DataColumns.AdditionalInfo];
			
			// Although you shouldn't have more than 1 cost type defined in the data
			// (ie. trying to sell an item for both hard and soft currency)
			// let's do a sanity check here.
			int numCosts = (hardCost > 0 ? 1 : 0) + (softCost > 0 ? 1 : 0);
			// This is only logged. The option keeps both prices, and either one makes it locked
			// until bought.
			if (numCosts > 1)
			{
				gtLogger.LogError(LoggerTag, "Must not have more than 1 cost type! Id: " + id);
			}

			SelfieCustOption baseOption = new SelfieCustOption(type, id, levelReq, softCost, hardCost, lockOnVariable, additional);

			// Branch on options that have to create multiple options with different parameters.
			if (type == CustType.Chat)
			{
				// One Chat row can produce several options, so the list can end up longer than the
				// row count.
				this.AllCustOptions.AddRange(ChatBubbleOption.GenerateChatBubbleOptions(baseOption));
			}
			else if (type == CustType.Emotion)
			{
				this.AllCustOptions.Add(new EmotionOption(baseOption));
			}
			else
			{
				this.AllCustOptions.Add(baseOption);
			}
		}

		// now the emotions
		Dictionary<string, List<KrewVipOption>> emotionsDataDict = new Dictionary<string, List<KrewVipOption>>();
		numOfColumns = System.Enum.GetNames(typeof(KrewVipEmotionsColumns)).Length;
		rows = gtCSV.GetCSVDataFromTextAsset(krewVipCsv);
		// Skip the information in the first row, at index 0.
		for (int rowIdx = 1; rowIdx < rows.Count; rowIdx++)
		{
			List<string> row = rows[rowIdx];
			if (row.Count != numOfColumns)
			{
				gtLogger.LogError(LoggerTag, "Row not formatted correctly: " + rowIdx);
				continue;
			}
			
			string id = row[(int)KrewVipEmotionsColumns.Id];
			string emotion = row[(int)KrewVipEmotionsColumns.Emotion];
			if (string.IsNullOrEmpty(emotion))
			{
				gtLogger.LogError(LoggerTag, "Must have emotion on krew emotion data! id: " + id);
			}

			string emoticon = row[(int)KrewVipEmotionsColumns.Emoticon];
			if (string.IsNullOrEmpty(emoticon))
			{
				gtLogger.LogError(LoggerTag, "Must have emoticon on krew emoticon data! id: " + id);
			}
			
			int levelReq = 0;
			if (!string.IsNullOrEmpty(row[(int)KrewVipEmotionsColumns.LevelReq]))
			{
				levelReq = int.Parse(row[(int)KrewVipEmotionsColumns.LevelReq]);
			}
			
			int softCost = 0;
			if (!string.IsNullOrEmpty(row[(int)KrewVipEmotionsColumns.SoftCost]))
			{
				softCost = int.Parse(row[(int)KrewVipEmotionsColumns.SoftCost]);
			}
			
			int hardCost = 0;
			if (!string.IsNullOrEmpty(row[(int)KrewVipEmotionsColumns.HardCost]))
			{
				hardCost = int.Parse(row[(int)KrewVipEmotionsColumns.HardCost]);
			}
			
			string lockOnVariable = row[(int)KrewVipEmotionsColumns.LockOnVariable];

			List<KrewVipOption> emotions = null;
			if (!emotionsDataDict.TryGetValue(id, out emotions))
			{
				emotions = new List<KrewVipOption>();
				emotionsDataDict[id] = emotions;
			}
			// Rows are grouped by krew id in table order. Missing emotion or emoticon cells are
			// logged but the row is still added.
			emotions.Add(new KrewVipOption(id, emotion, emoticon, levelReq, softCost, hardCost, lockOnVariable, null));
		}

		List<ISelfieCustData> krewVipList = this.AllCustOptions.FindAll(delegate (ISelfieCustData option) {
			return option.OptionType == CustType.KrewVIP;
		});
		for (int i = 0; i < krewVipList.Count; i++)
		{
			ISelfieCustData krewVip = krewVipList[i];
			// KrewVIP entries are swapped in place for wrappers, so their position in the list
			// stays the same.
			int listIndex = this.AllCustOptions.IndexOf(krewVip);

			KrewVipOption[] emotions = null;
			if (emotionsDataDict.ContainsKey(krewVip.Id))
			{
				emotions = emotionsDataDict[krewVip.Id].ToArray();
			}
			else
			{
				gtLogger.LogError(LoggerTag, "No emotions associated with id: " + krewVip.Id);
				emotions = new KrewVipOption[0];
			}

			this.AllCustOptions[listIndex] = new KrewVipData(krewVip, emotions);
		}

		// With no saved ids, this run only records the current ids. Breadcrumbs appear only for
		// ids that are new compared with a non-empty saved set.
		if (this.optionsHashSet != null && this.optionsHashSet.Count > 0)
		{
			foreach (ISelfieCustData option in this.AllCustOptions)
			{
				if (this.optionsHashSet.Contains(option.Id) == false)
				{
					this.uiManager.ActivateBreadCrumbCallouts("Selfie", option.Id);
					this.optionsHashSet.Add(option.Id);
				}
			}
		}
		else
		{
			this.optionsHashSet = new HashSet<string>();
			foreach (ISelfieCustData option in this.AllCustOptions)
			{
				this.optionsHashSet.Add(option.Id);
			}
		}
	}

	/// <summary>
	/// Loads the saved data.
	/// </summary>
	/// <returns><c>true</c>, if saved data was loaded, <c>false</c> otherwise.</returns>
	/// <param name="loadedData">Loaded data.</param>
	private bool LoadSavedData(SaveData loadedData)
	{
		// Without a "META" entry the loaded data is ignored, nothing is set up here and false is
		// returned.
		if (loadedData.ContainsKey("META"))
		{
			this.saveData = new SaveFile(new SaveMetaData(SelfieCustDataSource.SaveFileName, currentSaveVersion), loadedData);

			// Write stuffs from save data into the right places.
			this.optionsHashSet = new HashSet<string>();
			if (loadedData.ContainsKey(optionsDictString))
			{
				foreach (string each in (IEnumerable)loadedData[optionsDictString])
				{
					this.optionsHashSet.Add(each);
				}
			}
			
			if (loadedData.ContainsKey(purchasedDictString))
			{
				foreach (string each in (IEnumerable)loadedData[purchasedDictString])
				{
					this.purchasedCustOptions.Add(each);
				}
			}
			return true;
		}
		return false;
	}
	
	private void SetupSaveData()
	{
		this.saveData = new SaveFile(new SaveMetaData(SelfieCustDataSource.SaveFileName, currentSaveVersion));

		// The option ids start empty and are filled in by UpdateSaveData on the next save.
		string[] placeholder = new string[0];
		this.saveData.AddToSave(optionsDictString, placeholder);
		this.saveData.AddToSave(purchasedDictString, this.purchasedCustOptions);
	}
	
	private void UpdateSaveData()
	{
		if (this.saveData != null && this.optionsHashSet != null)
		{
			string[] optionsStrs = new string[this.optionsHashSet.Count];
			// HashSet order is not defined, so the saved order of ids can change between saves.
			optionsHashSet.CopyTo(optionsStrs);

			saveData.UpdateInSave(optionsDictString, optionsStrs, false);
			saveData.UpdateInSave(purchasedDictString, this.purchasedCustOptions, false);
		}
	}

	private bool OnSaveTriggered(string bucket)
	{
		this.UpdateSaveData();
		
		if (this.saveData != null)
		{
			// The dirty flag is read before DoFinalize, which may change it.
			bool wasDirty = this.saveData.Dirty;
			if (this.saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(this.saveData, bucket, wasDirty);
				return true;
			}
		}
		gtLogger.LogWarning("SelfieCustDataSource", "Failed to finalize save data!");
		return false;
	}
}
