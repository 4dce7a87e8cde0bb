using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Utilities;

/// <summary>
/// The wardrobe store: the clothing and colour items on sale for each sex, which of them a
/// character can wear or still has to buy, equipping and unequipping them on a character's
/// customization handler, the "tights" pairing (an item and its "_flat" twin), featured items and
/// the new-item callouts. It also holds how likely each slot is left empty when an NPC is dressed
/// at random.
/// </summary>
public class CustomizationEngine : gtComponent
{
	/// <summary>
	/// Names for GiftingType values: the character being customized is another player.
	/// </summary>
	public static class CustomizeCharType
	{
		public const GiftingType Player = GiftingType.FriendWrap;
	}

	private readonly Dictionary<string, int> boySlotNoneChance = new Dictionary<string, int>();
	private readonly Dictionary<string, int> girlSlotNoneChance = new Dictionary<string, int>();
	private readonly Dictionary<string, List<StoreColourItem>> storeColourItems = new Dictionary<string, List<StoreColourItem>>();
	private readonly Dictionary<Player.SexType, Dictionary<string, List<StoreItem>>> storeItems = new Dictionary<Player.SexType, Dictionary<string, List<StoreItem>>>();
	private readonly List<KeyValuePair<Player.SexType, StoreItem>> storeItemRows = new List<KeyValuePair<Player.SexType, StoreItem>>();
	private readonly List<StoreColourItem> storeColourRows = new List<StoreColourItem>();
	private readonly List<FeaturedItem> featuredItems = new List<FeaturedItem>();

	/// <summary>The store items, one row per item and sex.</summary>
	[SerializeField]
	private TextAsset storeItemsCsv;

	/// <summary>The colours, one row per colour.</summary>
	[SerializeField]
	private TextAsset storeColoursCsv;

	/// <summary>The featured collections (their items name them as PromoId).</summary>
	[SerializeField]
	private TextAsset featuredItemsCsv;

	/// <summary>The category CustScreen asks for when it shows a featured collection.</summary>
	private const string FeaturedCategory = "featured";
	private const string TightsSlot = "tights";
	private const string ShoesSlot = "shoes";
	private const string FlatSuffix = "_flat";
	/// <summary>The notification tray item whose pop-in opens the wardrobe.</summary>
	private const string NewCustTrayItem = "new_customization";

	/// <summary>Percent chance, by slot name, that a randomly dressed male NPC leaves the slot empty.</summary>
	public Dictionary<string, int> BoySlotNoneChance
	{
		get { return boySlotNoneChance; }
	}

	/// <summary>Percent chance, by slot name, that a randomly dressed female NPC leaves the slot empty.</summary>
	public Dictionary<string, int> GirlSlotNoneChance
	{
		get { return girlSlotNoneChance; }
	}

	/// <summary>Colour items by colour category.</summary>
	public Dictionary<string, List<StoreColourItem>> StoreColourItems
	{
		get { return storeColourItems; }
	}

	/// <summary>Store items of one sex, by category id.</summary>
	public Dictionary<string, List<StoreItem>> GetStoreItems(Player.SexType sex)
	{
		Dictionary<string, List<StoreItem>> items;
		if (!storeItems.TryGetValue(sex, out items))
		{
			items = new Dictionary<string, List<StoreItem>>();
			storeItems[sex] = items;
		}
		return items;
	}

	/// <summary>The store item of that name for the sex, or null.</summary>
	public StoreItem GetStoreItem(Player.SexType sex, string itemName)
	{
		foreach (KeyValuePair<string, List<StoreItem>> category in GetStoreItems(sex))
		{
			for (int i = 0; i < category.Value.Count; ++i)
			{
				if (category.Value[i].Name == itemName)
				{
					return category.Value[i];
				}
			}
		}
		return null;
	}

	/// <summary>The colour of that id in the colour category, or null.</summary>
	public StoreColourItem GetStoreColourItem(string colourCategory, string colourId)
	{
		List<StoreColourItem> colours;
		if (colourCategory == null || !storeColourItems.TryGetValue(colourCategory, out colours))
		{
			return null;
		}

		for (int i = 0; i < colours.Count; ++i)
		{
			if (colours[i].ColourId == colourId)
			{
				return colours[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The items of the category ("featured": the items featured now, of every category) that the
	/// character's flash scene has a piece for, in store order.
	/// </summary>
	public List<StoreItem> GetEquippableStoreItems(CustomizationHandler handler, string categoryId)
	{
		List<StoreItem> equippable = new List<StoreItem>();
		gtFlashSceneData sceneData = handler.FlashScene != null ? handler.FlashScene.GetSceneData() : null;
		if (sceneData == null)
		{
			gtLogger.LogWarning("customization", "No character scene to find equippable items for \"{0}\".", categoryId);
			return equippable;
		}

		foreach (KeyValuePair<string, List<StoreItem>> category in GetStoreItems(handler.Sex))
		{
			for (int i = 0; i < category.Value.Count; ++i)
			{
				StoreItem item = category.Value[i];
				bool inCategory = categoryId == FeaturedCategory ? StoreItemIsFeatured(item) : item.CategoryId == categoryId;
				if (inCategory && sceneData.GetCustomization(item.Name) != null)
				{
					equippable.Add(item);
				}
			}
		}
		return equippable;
	}

	/// <summary>
	/// The colours of the category that go with what the character wears (a colour is left out
	/// while an item it excludes is worn); null when the category has no colours.
	/// </summary>
	public List<StoreColourItem> GetEquippableStoreColourItems(CustomizationHandler handler, string colourCategory)
	{
		List<StoreColourItem> colours;
		if (string.IsNullOrEmpty(colourCategory) || !storeColourItems.TryGetValue(colourCategory, out colours))
		{
			return null;
		}

		List<StoreColourItem> equippable = new List<StoreColourItem>();
		for (int i = 0; i < colours.Count; ++i)
		{
			bool excluded = false;
			if (colours[i].Excludes != null)
			{
				foreach (string worn in handler.EquippedCustomizations.Values)
				{
					excluded |= colours[i].Excludes.Contains(worn);
				}
			}

			if (!excluded)
			{
				equippable.Add(colours[i]);
			}
		}
		return equippable;
	}

	/// <summary>Equipped items the character has not bought yet.</summary>
	public List<StoreItem> GetUnpurchasedStoreItems(CustomizationHandler handler)
	{
		List<StoreItem> unpurchased = new List<StoreItem>();
		foreach (string itemName in handler.EquippedCustomizations.Values)
		{
			if (string.IsNullOrEmpty(itemName) || handler.IsItemUnlocked(itemName))
			{
				continue;
			}

			StoreItem item = GetStoreItem(handler.Sex, itemName);
			if (item != null)
			{
				unpurchased.Add(item);
			}
		}
		return unpurchased;
	}

	/// <summary>Equipped colours the character has not bought yet.</summary>
	public List<StoreColourItem> GetUnpurchasedStoreColourItems(CustomizationHandler handler)
	{
		List<StoreColourItem> unpurchased = new List<StoreColourItem>();
		foreach (KeyValuePair<string, string> colour in handler.EquippedColours)
		{
			if (string.IsNullOrEmpty(colour.Value) || handler.IsItemUnlocked(colour.Key, colour.Value))
			{
				continue;
			}

			StoreColourItem item = GetStoreColourItem(colour.Key, colour.Value);
			if (item != null)
			{
				unpurchased.Add(item);
			}
		}
		return unpurchased;
	}

	/// <summary>Item name by slot, as the flash scene shows them now ("" for an empty slot).</summary>
	public Dictionary<string, string> GetEquippedCustomizations(gtFlashScene flashScene)
	{
		Dictionary<string, string> equipped = new Dictionary<string, string>();
		gtFlashSceneData sceneData = flashScene != null ? flashScene.GetSceneData() : null;
		if (sceneData == null)
		{
			return equipped;
		}

		foreach (SerializedCust selection in flashScene.serializedCustomizations)
		{
			CustomizationSlot slot = sceneData.GetSlot(selection.SlotName);
			if (slot == null)
			{
				continue;
			}

			bool shows = selection.SelectedCust > 0 && selection.SelectedCust <= slot.customizations.Count;
			equipped[slot.name] = shows ? slot.customizations[selection.SelectedCust - 1].name : string.Empty;
		}
		return equipped;
	}

	/// <summary>
	/// Colour id by colour category, as the flash scene shows them now: the store colour its slots
	/// are tinted with, else the category's first colour.
	/// </summary>
	public Dictionary<string, string> GetEquippedColours(gtFlashScene flashScene)
	{
		Dictionary<string, string> equipped = new Dictionary<string, string>();
		gtFlashSceneData sceneData = flashScene != null ? flashScene.GetSceneData() : null;
		if (sceneData == null)
		{
			return equipped;
		}

		foreach (SerializedCust selection in flashScene.serializedCustomizations)
		{
			CustomizationSlot slot = sceneData.GetSlot(selection.SlotName);
			List<StoreColourItem> colours;
			if (slot == null || equipped.ContainsKey(slot.ColourCategory) || !storeColourItems.TryGetValue(slot.ColourCategory, out colours) || colours.Count == 0)
			{
				continue;
			}

			StoreColourItem shown = colours.Find(colour => colour.Colour == selection.SelectedColour);
			equipped[slot.ColourCategory] = (shown != null ? shown : colours[0]).ColourId;
		}
		return equipped;
	}

	/// <summary>
	/// Puts the piece on the character: it takes its slot, empties the slots it hides and takes off
	/// the worn items the store item excludes (and the pieces that came with the slot's previous
	/// item); the pieces the store item requires are put on with it. The flash scene then shows the
	/// look, unless the look is being randomized (the randomizer shows it when done).
	/// </summary>
	public void EquipCustomization(CustomizationHandler handler, Customization customization, StoreItem storeItem, bool randomizing = false)
	{
		if (customization == null)
		{
			gtLogger.LogWarning("customization", "No piece to equip for item \"{0}\".", storeItem != null ? storeItem.Name : string.Empty);
			return;
		}

		Dictionary<string, string> equipped = handler.EquippedCustomizations;
		TakeOffRequired(handler, customization.slot);
		equipped[customization.slot] = customization.name;

		for (int i = 0; i < customization.excludeSlots.Count; ++i)
		{
			if (equipped.ContainsKey(customization.excludeSlots[i]))
			{
				equipped[customization.excludeSlots[i]] = string.Empty;
			}
		}

		// A worn piece that hides this slot comes off (a top put on takes off the dress).
		gtFlashSceneData sceneData = handler.FlashScene != null ? handler.FlashScene.GetSceneData() : null;
		foreach (string slotName in new List<string>(equipped.Keys))
		{
			Customization worn = sceneData != null ? sceneData.GetCustomization(equipped[slotName]) : null;
			bool hidesThis = worn != null && worn.excludeSlots.Contains(customization.slot);
			bool excluded = storeItem != null && storeItem.ExcludedCusts != null && Array.IndexOf(storeItem.ExcludedCusts, equipped[slotName]) >= 0;
			if (hidesThis || excluded)
			{
				equipped[slotName] = string.Empty;
			}
		}

		if (storeItem != null && storeItem.RequiredCusts != null && storeItem.RequiredCusts.Length > 0 && sceneData != null)
		{
			for (int i = 0; i < storeItem.RequiredCusts.Length; ++i)
			{
				Customization required = sceneData.GetCustomization(storeItem.RequiredCusts[i]);
				if (required != null)
				{
					equipped[required.slot] = required.name;
				}
			}
			handler.RequiredCustomizations[customization.slot] = storeItem.RequiredCusts;
		}

		if (!randomizing)
		{
			ShowLook(handler);
		}
	}

	/// <summary>
	/// Empties the slot (and takes off the pieces that came with its item); a mandatory slot keeps
	/// its piece.
	/// </summary>
	public void UnequipCustomization(CustomizationHandler handler, string slotName)
	{
		SerializedCust selection = handler.FlashScene != null ? handler.FlashScene.GetSlot(slotName) : null;
		if (selection != null && selection.Manditory)
		{
			gtLogger.LogWarning("customization", "Slot {0} must show something; it is not emptied.", slotName);
			return;
		}

		TakeOffRequired(handler, slotName);
		if (handler.EquippedCustomizations.ContainsKey(slotName))
		{
			handler.EquippedCustomizations[slotName] = string.Empty;
		}

		ShowLook(handler);
	}

	/// <summary>Tints the colour's category on the character.</summary>
	public void EquipColour(CustomizationHandler handler, StoreColourItem colour)
	{
		if (colour == null)
		{
			return;
		}

		handler.EquippedColours[colour.ColourCategory] = colour.ColourId;
		if (handler.FlashScene != null)
		{
			handler.FlashScene.ColourAllCategories(colour.ColourCategory, colour.Colour);
		}
	}

	/// <summary>
	/// The item the "tights" slot must change to when this item is equipped, or null. Tights come
	/// in pairs, "x" and "x_flat": a girl in flat shoes (a shoe item named "..._flat") wears the
	/// flat version, otherwise the regular one.
	/// </summary>
	public string TightsFix(Customization customization, StoreItem storeItem, CustomizationHandler handler, Player.SexType sex)
	{
		if (sex != Player.SexType.girl || customization == null || customization.slot != TightsSlot)
		{
			return null;
		}

		string regularName = customization.name.EndsWith(FlatSuffix) ? customization.name.Substring(0, customization.name.Length - FlatSuffix.Length) : customization.name;
		string shoes;
		handler.EquippedCustomizations.TryGetValue(ShoesSlot, out shoes);
		string fixedName = !string.IsNullOrEmpty(shoes) && shoes.EndsWith(FlatSuffix) ? regularName + FlatSuffix : regularName;

		gtFlashSceneData sceneData = handler.FlashScene != null ? handler.FlashScene.GetSceneData() : null;
		if (fixedName == customization.name || sceneData == null || sceneData.GetCustomization(fixedName) == null)
		{
			return null;
		}
		return fixedName;
	}

	/// <summary>Puts on the tights a TightsFix answered, if any.</summary>
	public void ApplyTightsFix(string tightsFix, CustomizationHandler handler, Player.SexType sex)
	{
		if (string.IsNullOrEmpty(tightsFix) || handler.FlashScene == null)
		{
			return;
		}

		Customization tights = handler.FlashScene.GetSceneData().GetCustomization(tightsFix);
		EquipCustomization(handler, tights, GetStoreItem(sex, tightsFix));
	}

	/// <summary>True when the item belongs to a featured collection on show now.</summary>
	public bool StoreItemIsFeatured(StoreItem storeItem)
	{
		if (storeItem == null || string.IsNullOrEmpty(storeItem.PromoId))
		{
			return false;
		}

		uint now = gtTime.SecondsSince1970();
		for (int i = 0; i < featuredItems.Count; ++i)
		{
			FeaturedItem featured = featuredItems[i];
			if (featured.featuredId == storeItem.PromoId && now >= featured.startTime && (featured.endTime == 0 || now < featured.endTime))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>The wardrobe background of the featured collection, or null.</summary>
	public Sprite GetFeaturedCustBackground(string featuredType)
	{
		FeaturedItem featured = featuredItems.Find(item => item.featuredId == featuredType);
		if (featured == null || string.IsNullOrEmpty(featured.custBackground))
		{
			return null;
		}

		return GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(featured.custBackground);
	}

	/// <summary>
	/// Builds the store's option lists (items by sex and category, colours by category) from the
	/// loaded rows.
	/// </summary>
	public void PopulateOptionsList()
	{
		storeItems.Clear();
		for (int i = 0; i < storeItemRows.Count; ++i)
		{
			Player.SexType sex = storeItemRows[i].Key;
			StoreItem item = storeItemRows[i].Value;
			Dictionary<string, List<StoreItem>> categories = GetStoreItems(sex);
			if (!categories.ContainsKey(item.CategoryId))
			{
				categories[item.CategoryId] = new List<StoreItem>();
			}
			categories[item.CategoryId].Add(item);
		}

		storeColourItems.Clear();
		for (int i = 0; i < storeColourRows.Count; ++i)
		{
			StoreColourItem colour = storeColourRows[i];
			if (!storeColourItems.ContainsKey(colour.ColourCategory))
			{
				storeColourItems[colour.ColourCategory] = new List<StoreColourItem>();
			}
			storeColourItems[colour.ColourCategory].Add(colour);
		}

		gtLogger.Log("customization", "Store: {0} items, {1} colours, {2} featured collections.", storeItemRows.Count, storeColourRows.Count, featuredItems.Count);
	}

	/// <summary>Tells the player new clothes are in the wardrobe (the tray's pop-in opens it).</summary>
	public void ShowNewCustNotification()
	{
		NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();
		if (tray != null)
		{
			tray.QueueItem(NewCustTrayItem);
		}
	}

	/// <summary>Hides the new-item callouts of the player's store items (the wardrobe was seen).</summary>
	public void DeactivateItemCallouts()
	{
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		Player player = GameManager.Instance.GetGtComponent<Player>();
		foreach (KeyValuePair<string, List<StoreItem>> category in GetStoreItems(player.Sex))
		{
			for (int i = 0; i < category.Value.Count; ++i)
			{
				uiManager.EnableCalloutVisibility(category.Value[i].Name, false);
			}
		}
	}

	#region Loading

	protected override void OnAwake()
	{
		base.OnAwake();

		LoadStoreItems(LoadOverride(storeItemsCsv));
		LoadStoreColours(LoadOverride(storeColoursCsv));
		LoadFeaturedItems(LoadOverride(featuredItemsCsv));
		PopulateOptionsList();
	}

	/// <summary>A copy of the file in a loaded asset bundle wins over the assigned one.</summary>
	static TextAsset LoadOverride(TextAsset asset)
	{
		if (asset == null)
		{
			return null;
		}

		TextAsset fromBundle = gtAssetBundleManager.LoadFile<TextAsset>(asset.name);
		return fromBundle != null ? fromBundle : asset;
	}

	static bool IsComment(List<string> row)
	{
		return row[0].Length == 0 || row[0][0] == '#';
	}

	static int Int(List<string> row, int cell)
	{
		int value;
		return cell < row.Count && int.TryParse(row[cell], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
	}

	static string Text(List<string> row, int cell)
	{
		return cell < row.Count ? row[cell].Trim() : string.Empty;
	}

	static string[] List(List<string> row, int cell)
	{
		return Text(row, cell).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// store items: sex (boy/girl), category, name, level, hidden, soft, hard, sale soft, sale hard,
	/// gift soft, gift hard, npc soft, npc hard, colour category, required items, excluded items
	/// (';'-separated), promo id, special icon, header icon, no npc, npc relationship value, npc
	/// wearable, weight, third party, currency bonus.
	/// </summary>
	void LoadStoreItems(TextAsset csv)
	{
		storeItemRows.Clear();
		foreach (List<string> row in gtCSV.GetCSVDataFromTextAsset(csv))
		{
			if (IsComment(row) || row.Count < 7)
			{
				continue;
			}

			StoreItem item = new StoreItem();
			item.CategoryId = Text(row, 1);
			item.Name = Text(row, 2);
			item.Level = Int(row, 3);
			item.Hidden = Int(row, 4);
			item.SoftCost = Int(row, 5);
			item.HardCost = Int(row, 6);
			item.SaleSoftCost = Int(row, 7);
			item.SaleHardCost = Int(row, 8);
			item.GiftSoftCost = Int(row, 9);
			item.GiftHardCost = Int(row, 10);
			item.NpcSoftCost = Int(row, 11);
			item.NpcHardCost = Int(row, 12);
			item.ColourCategory = Text(row, 13);
			item.RequiredCusts = List(row, 14);
			item.ExcludedCusts = List(row, 15);
			item.PromoId = Text(row, 16);
			item.SpecialIcon = Text(row, 17);
			item.HeaderIcon = Text(row, 18);
			item.NoNpc = Int(row, 19) == 1;
			item.NpcRelValue = Int(row, 20);
			item.NpcWearable = Int(row, 21) == 1;
			item.Weight = Int(row, 22);
			item.ThirdPartyItem = Int(row, 23) == 1;
			double bonus;
			item.CurrencyBonus = double.TryParse(Text(row, 24), NumberStyles.Float, CultureInfo.InvariantCulture, out bonus) ? bonus : 0;

			storeItemRows.Add(new KeyValuePair<Player.SexType, StoreItem>(Text(row, 0) == "boy" ? Player.SexType.boy : Player.SexType.girl, item));
		}
	}

	/// <summary>
	/// store colours: unique id, colour category, colour id, colour (hex), level, soft, hard,
	/// excluded items (';'-separated), exclude (1 = not offered in the picker), weight.
	/// </summary>
	void LoadStoreColours(TextAsset csv)
	{
		storeColourRows.Clear();
		foreach (List<string> row in gtCSV.GetCSVDataFromTextAsset(csv))
		{
			if (IsComment(row) || row.Count < 4)
			{
				continue;
			}

			StoreColourItem colour = new StoreColourItem();
			colour.UniqueId = Text(row, 0);
			colour.ColourCategory = Text(row, 1);
			colour.ColourId = Text(row, 2);
			colour.Colour = gtHelpers.Colour_FromHexString(Text(row, 3));
			colour.Level = Int(row, 4);
			colour.SoftCost = Int(row, 5);
			colour.HardCost = Int(row, 6);
			colour.Excludes = new List<string>(List(row, 7));
			colour.Exclude = Int(row, 8) == 1;
			colour.Weight = Int(row, 9);
			storeColourRows.Add(colour);
		}
	}

	/// <summary>featured collections: featured id, wardrobe background icon, start, end (Unix seconds, 0 = open).</summary>
	void LoadFeaturedItems(TextAsset csv)
	{
		featuredItems.Clear();
		foreach (List<string> row in gtCSV.GetCSVDataFromTextAsset(csv))
		{
			if (IsComment(row) || row.Count < 2)
			{
				continue;
			}

			uint start;
			uint end;
			uint.TryParse(Text(row, 2), out start);
			uint.TryParse(Text(row, 3), out end);
			featuredItems.Add(new FeaturedItem(Text(row, 0), Text(row, 1), start, end));
		}
	}

	#endregion

	/// <summary>Takes off the pieces that were put on with the slot's item.</summary>
	void TakeOffRequired(CustomizationHandler handler, string slotName)
	{
		string[] required;
		if (!handler.RequiredCustomizations.TryGetValue(slotName, out required))
		{
			return;
		}

		gtFlashSceneData sceneData = handler.FlashScene != null ? handler.FlashScene.GetSceneData() : null;
		for (int i = 0; i < required.Length && sceneData != null; ++i)
		{
			Customization piece = sceneData.GetCustomization(required[i]);
			string worn;
			if (piece != null && handler.EquippedCustomizations.TryGetValue(piece.slot, out worn) && worn == piece.name)
			{
				handler.EquippedCustomizations[piece.slot] = string.Empty;
			}
		}
		handler.RequiredCustomizations.Remove(slotName);
	}

	/// <summary>Shows the handler's look on its flash scene.</summary>
	static void ShowLook(CustomizationHandler handler)
	{
		if (handler.FlashScene != null)
		{
			CustomizationHandler.SetCustomizations(handler.FlashScene, handler.EquippedCustomizations, handler.EquippedColours);
		}
	}
}
