/*
 * Builds the gacha catalogue from two CSV text assets: giftbox definitions, each followed by its
 * item rows, and per-giftbox avatar outfit lists. LoadData must run before Giftboxes or
 * AvatarOutfits are read; it fills Giftboxes from the first file and AvatarOutfits from the
 * second. Each loader first asks the asset bundle manager for a file with the same asset name and
 * uses it in place of the inspector asset when one is found. Parsed entries are stored in classes
 * with private-set properties, keyed by id, so a later row with a repeated id replaces the earlier
 * one.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Utilities;
using pellaNo.Manager;

public class GachaDataManager
{
    public enum ItemType
    {
        Clothing,
        Energy,
        Cash,
        Gems,
        Sticker,
    }

    /// <summary>
    /// One giftbox definition plus its items keyed by item id. DailyTimerLength takes the
    /// constructor's dailyWeight argument; GachaGifter multiplies it by 3600 and treats it as the
    /// number of hours between daily gifts.
    /// </summary>
    public class Giftbox
    {
        public Giftbox(string uniqueId, int openCost, string giftboxIcon, bool isEventBox, int[] revealCategories, uint startTime, uint endTime, 
                        int dailyWeight, string backingColor, Dictionary<string, GiftboxItem> giftboxItems)
        {
            UniqueId = uniqueId;
            OpenCost = openCost;
            GiftboxIcon = giftboxIcon;
            IsEventBox = isEventBox;
            RevealCategories = revealCategories;
            StartTime = startTime;
            EndTime = endTime;
            GiftboxItems = giftboxItems;
            BackingColor = backingColor;
            DailyTimerLength = dailyWeight;
        }

        public string UniqueId { get; private set; }
        public int OpenCost { get; private set; }
        public string GiftboxIcon { get; private set; }
        public bool IsEventBox { get; private set; }
        /// <summary>
        /// The loader fills exactly three entries, from the three reveal_category columns of the
        /// add_giftbox row.
        /// </summary>
        public int[] RevealCategories { get; private set; }
        public uint StartTime { get; private set; }
        public uint EndTime { get; private set; }
        public int DailyTimerLength { get; private set; }
        public string BackingColor { get; private set; }
        public Dictionary<string, GiftboxItem> GiftboxItems { get; private set; }
    }

    /// <summary>
    /// One reward row; GiftboxId links it back to the giftbox whose add_giftbox row came before it.
    /// </summary>
    public class GiftboxItem
    {
        public GiftboxItem(string giftboxId, string itemId, ItemType itemType, int revealCategory, int rewardPriority, int threshold, int weight, 
                            int quantity, bool isReusable, string itemIcon, int fanfare, Player.SexType sex, string replacement, int replacementMin, int replacementMax)
        {
            GiftboxId = giftboxId;
            ItemId = itemId;
            ItemType = itemType;
            RevealCategory = revealCategory;
            RewardPriority = rewardPriority;
            Threshold = threshold;
            Weight = weight;
            Quantity = quantity;
            IsReusable = isReusable;
            ItemIcon = itemIcon;
            Fanfare = fanfare;
            Sex = sex;
            Replacement = replacement;
            ReplacementMin = replacementMin;
            ReplacementMax = replacementMax;
        }

        public string GiftboxId { get; private set; }
        public string ItemId { get; private set; }
        public ItemType ItemType { get; private set; }
        public int RevealCategory { get; private set; }
        public int RewardPriority { get; private set; }
        public int Threshold { get; private set; }
        public int Weight { get; private set; }
        public int Quantity { get; private set; }
        public bool IsReusable { get; private set; }
        public string ItemIcon { get; private set; }
        public int Fanfare { get; private set; }
        public Player.SexType Sex { get; private set; }
        public string Replacement { get; private set; }
        public int ReplacementMin { get; private set; }
        public int ReplacementMax { get; private set; }
    }

    /// <summary>
    /// Item id lists for the girl and boy avatars of one giftbox, split from semicolon-separated
    /// cells.
    /// </summary>
    public class AvatarOutfit
    {
        public AvatarOutfit(string giftboxId, List<string> itemsGirl, List<string> itemsBoy)
        {
            GiftboxId = giftboxId;
            ItemsGirl = itemsGirl;
            ItemsBoy = itemsBoy;
        }

        public string GiftboxId { get; private set; }
        public List<string> ItemsGirl { get; private set; }
        public List<string> ItemsBoy { get; private set; }
    }

    public Dictionary<string, Giftbox> Giftboxes { get; private set; }
    public Dictionary<string, AvatarOutfit> AvatarOutfits { get; private set; }

    public const string GiftboxIconPath = "GiftboxIcons";
    public const string GiftboxIconPath2x = "GiftboxIcons2x";

    /// <summary>
    /// Giftboxes is replaced with a new dictionary and AvatarOutfits is rebuilt, so a second call
    /// discards the earlier data.
    /// </summary>
    public void LoadData(TextAsset giftboxesCSV, TextAsset avatarItemsCsv)
    {
        Giftboxes = LoadGiftboxesCSV(giftboxesCSV);
        LoadAvatarOutfitsCSV(avatarItemsCsv);
    }

    /// <summary>
    /// Walks the rows with a manual index because each add_giftbox row also consumes the
    /// add_giftbox_item rows after it. Rows that are comments, blank, or start with any other
    /// command are skipped one at a time. Returns an empty dictionary when no file is available.
    /// </summary>
    private Dictionary<string, Giftbox> LoadGiftboxesCSV(TextAsset giftboxCSV)
    {
        Dictionary<string, Giftbox> ret = new Dictionary<string, Giftbox>();

        // try and load csv from asset bundles and override if needed
        TextAsset abGiftboxCSV = gtAssetBundleManager.LoadFile<TextAsset>(giftboxCSV.name);
        if (abGiftboxCSV != null)
        {
            giftboxCSV = abGiftboxCSV;
        }

        // Reached when neither the bundle nor the inspector supplied a file; the caller then gets
        // an empty dictionary.
        if (giftboxCSV == null)
        {
            gtLogger.LogError("Gacha", "Gacha is missing a giftbox csv reference in the inspector.");
            return ret;
        }

        // A null parse result also yields an empty dictionary.
        List<List<string>> input = gtCSV.GetCSVDataFromTextAsset(giftboxCSV);
        if (input != null)
        {
            int i = 0;
            while (i < input.Count)
            {
                List<string> row = input[i];
                // Rows whose first cell is empty or starts with '#' are comments or spacers.
                if ((row[0].Length > 0 && row[0][0] == '#') || string.IsNullOrEmpty(row[0]))
                {
                    ++i;
                    continue;
                }
                else if (row[0] == "add_giftbox")
                {
                    // giftbox
                    int c = 1;
                    // Every add_giftbox field is read by fixed position: 1 id, 2 icon, 3 open
                    // cost, 4 event flag, 5 to 7 reveal categories, 8 start time, 9 end time, 10
                    // daily timer, 11 backing colour. The row therefore needs at least 12 cells. A
                    // failed parse is logged but does not skip the row. i is the row index within
                    // the parsed list.
                    string gachaGiftBoxIndex = string.Empty;
                    string giftboxIcon = string.Empty;
                    int openCost = 0;
                    bool isEventBox = false;
                    int[] revealCategories = new int[3];
                    uint startTime = 0;
                    uint endTime = 0;
                    int dailyTimer = 0;
                    string backingColor = string.Empty;

                    gachaGiftBoxIndex = row[c];
                    if (string.IsNullOrEmpty(gachaGiftBoxIndex))
                    {
                        gtLogger.LogWarning("Gacha", "Blank giftbox id in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    ++c;
                    giftboxIcon = row[c];
                    if (string.IsNullOrEmpty(giftboxIcon))
                    {
                        gtLogger.LogWarning("Gacha", "Blank giftboxIcon string in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    ++c;
                    if (!int.TryParse(row[c], out openCost))
                    {
                        gtLogger.LogWarning("Gacha", "Failed to parse giftbox open cost in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    ++c;
                    // The event flag is true only for exactly 1: '1' gives true, while '0' or '2'
                    // give false. A blank cell leaves it false with no warning.
                    int tempInt = 0;
                    if (!int.TryParse(row[c], out tempInt))
                    {
                        if (row[c] != string.Empty)
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse isEventBox in: {0}, line {1}", giftboxCSV.name, i);
                        }
                    }
                    else
                    {
                        isEventBox = tempInt == 1 ? true : false;
                    }
                    ++c;
                    // These three columns warn even when blank; a failed parse stores 0 because
                    // TryParse resets tempInt.
                    if (!int.TryParse(row[c], out tempInt))
                    {
                        gtLogger.LogWarning("Gacha", "Failed to parse reveal_category1 in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    revealCategories[0] = tempInt;
                    ++c;
                    if (!int.TryParse(row[c], out tempInt))
                    {
                        gtLogger.LogWarning("Gacha", "Failed to parse reveal_category2 in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    revealCategories[1] = tempInt;
                    ++c;
                    if (!int.TryParse(row[c], out tempInt))
                    {
                        gtLogger.LogWarning("Gacha", "Failed to parse reveal_category3 in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    revealCategories[2] = tempInt;
                    ++c;
                    // Blank start, end and daily timer cells are accepted silently and become 0. A
                    // non-blank value that fails to parse logs a warning and also becomes 0.
                    if (!uint.TryParse(row[c], out startTime) && row[c] != string.Empty)
                    {
                        gtLogger.LogWarning("Gacha", "Failed to parse startTime in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    ++c;
                    if (!uint.TryParse(row[c], out endTime) && row[c] != string.Empty)
                    {
                        gtLogger.LogWarning("Gacha", "Failed to parse endTime in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    ++c;
                    if (!int.TryParse(row[c], out dailyTimer) && row[c] != string.Empty)
                    {
                        gtLogger.LogWarning("Gacha", "Failed to parse dailyTimer in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    ++c;
                    backingColor = row[c];
                    if (string.IsNullOrEmpty(backingColor))
                    {
                        gtLogger.LogWarning("Gacha", "Blank backingColor string in: {0}, line {1}", giftboxCSV.name, i);
                    }

                    // add giftbox items
                    ++i;

                    // Items are collected from the rows that directly follow. The first row with a
                    // different command stops the inner loop without advancing i, so the outer
                    // loop examines that row next; it may be the next add_giftbox.
                    Dictionary<string, GiftboxItem> giftboxItems = new Dictionary<string, GiftboxItem>();

                    while (i < input.Count)
                    {
                        row = input[i];
                        c = 1;

                        if (row[0] != "add_giftbox_item")
                        {
                            break;
                        }

                        // parse
                        string itemId = string.Empty;
                        // Item columns by position: 1 item id, 2 icon, 3 extra data, 4 type, 5
                        // reveal category, 6 reward priority, 7 threshold, 8 weight, 9 quantity,
                        // 10 reusable flag, 11 fanfare, 12 sex, 13 replacement, 14 and 15
                        // replacement min and max. A row must reach index 15. Only itemType
                        // (Cash), isReusable (true) and sex (girl) keep these defaults after a
                        // failed parse. Fields parsed straight into their own variable, such as
                        // revealCategory and fanfare, become 0 because TryParse writes 0.
                        string itemIcon = string.Empty;
                        string extraDataStr = string.Empty;
                        ItemType itemType = ItemType.Cash;
                        int revealCategory = 1;
                        int rewardPriority = 0;
                        int threshold = 0;
                        int weight = 0;
                        int quantity = 0;
                        bool isReusable = true;
                        int fanfare = 1;
                        Player.SexType sex = Player.SexType.girl;
                        string replacement = string.Empty;
                        int replacementMin = 0;
                        int replacementMax = 0;

                        itemId = row[c];
                        if (string.IsNullOrEmpty(itemId))
                        {
                            gtLogger.LogWarning("Gacha", "Blank giftbox id in: {0}, line {1}", giftboxCSV.name, i);
                        }
                        ++c;
                        itemIcon = row[c];
                        if (string.IsNullOrEmpty(itemIcon))
                        {
                            gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", giftboxCSV.name, i);
                        }
                        ++c;

                        // extra data string - only used in clothing items
                        extraDataStr = row[c];
                        ++c;

                        if (!int.TryParse(row[c], out tempInt))
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse item type: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        else
                        {
                            // The number is cast to ItemType in declaration order: 0 Clothing, 1
                            // Energy, 2 Cash, 3 Gems, 4 Sticker. A number outside that range is
                            // still cast and kept as an unnamed enum value.
                            itemType = (ItemType)tempInt;
                        }
                        ++c;
                        if (!int.TryParse(row[c], out revealCategory))
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse revealCategory: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;
                        // Reward priority, threshold and quantity may be blank without a warning.
                        // Reveal category and weight log a warning when blank, because an empty
                        // cell fails to parse.
                        if (!int.TryParse(row[c], out rewardPriority) && row[c] != string.Empty)
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse rewardPriority: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;
                        if (!int.TryParse(row[c], out threshold) && row[c] != string.Empty)
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse threshold: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;
                        if (!int.TryParse(row[c], out weight))
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse weight: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;
                        if (!int.TryParse(row[c], out quantity) && row[c] != string.Empty)
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse quanity: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;
                        if (!int.TryParse(row[c], out tempInt))
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse isReusable: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        else
                        {
                            // Only 1 means reusable and any other number turns it off, while an
                            // unparsable cell keeps the default of true.
                            isReusable = tempInt == 1 ? true : false;
                        }
                        ++c;

                        if (!int.TryParse(row[c], out fanfare))
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse fanfare: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;

                        // sex - only used for clothing items
                        string sexString = row[c];
                        // Only the exact text of the boy enum name matches; any other value,
                        // including blank, means girl.
                        if (sexString == Player.SexType.boy.ToString())
                        {
                            sex = Player.SexType.boy;
                        }
                        else
                        {
                            sex = Player.SexType.girl;
                        }
                        ++c;

                        // replacement
                        replacement = row[c];
                        ++c;

                        // replacement min
                        if (!int.TryParse(row[c], out replacementMin) && row[c] != string.Empty)
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse replacementMin: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;

                        // replacement max
                        if (!int.TryParse(row[c], out replacementMax) && row[c] != string.Empty)
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse replacementMax: '{0}' in: {1}, line {2}, collumn {3}", row[c], giftboxCSV.name, i, c);
                        }
                        ++c;

                        GiftboxItem item = new GiftboxItem(gachaGiftBoxIndex, itemId, itemType, revealCategory, rewardPriority, threshold, weight, quantity, isReusable, itemIcon, fanfare, sex, replacement, replacementMin, replacementMax);
                        // A repeated item id within the same giftbox replaces the earlier item.
                        giftboxItems[itemId] = item;

                        ++i;
                    }

                    // A giftbox with no following item rows is still added, with an empty item
                    // dictionary.
                    Giftbox giftbox = new Giftbox(gachaGiftBoxIndex, openCost, giftboxIcon, isEventBox, revealCategories, startTime, endTime, dailyTimer, backingColor, giftboxItems);
                    // A repeated giftbox id replaces the earlier giftbox together with all its
                    // items.
                    ret[gachaGiftBoxIndex] = giftbox;
                }
                else
                {
                    // Rows with any other first cell are ignored, including add_giftbox_item rows
                    // that do not directly follow a giftbox or its items.
                    ++i;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Unlike the giftbox file, these rows have no command cell: column 0 is the giftbox id, column
    /// 1 the girl item ids and column 2 the boy item ids, so each row needs three cells.
    /// AvatarOutfits is set to an empty dictionary first, so it is non-null even when no file is
    /// found.
    /// </summary>
    private void LoadAvatarOutfitsCSV(TextAsset avatarOutfitsCSV)
    {
        AvatarOutfits = new Dictionary<string, AvatarOutfit>();

        // try and load csv from asset bundles and override if needed
        TextAsset abAvatarOutfitCSV = gtAssetBundleManager.LoadFile<TextAsset>(avatarOutfitsCSV.name);
        if (abAvatarOutfitCSV != null)
        {
            avatarOutfitsCSV = abAvatarOutfitCSV;
        }

        if (avatarOutfitsCSV == null)
        {
            gtLogger.LogError("Gacha", "Gacha is missing an avatar outfits csv reference in the inspector.");
            return;
        }

        List<List<string>> input = gtCSV.GetCSVDataFromTextAsset(avatarOutfitsCSV);
        if (input != null)
        {
            for (int i = 0; i < input.Count; ++i)
            {
                List<string> row = input[i];
                if ((row[0].Length > 0 && row[0][0] == '#') || string.IsNullOrEmpty(row[0]))
                {
                    continue;
                }

                string giftboxId = string.Empty;
                List<string> girlItems = new List<string>();
                List<string> boyItems = new List<string>();

                int j = 0;
                giftboxId = row[j];
                if (string.IsNullOrEmpty(giftboxId))
                {
                    gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", avatarOutfitsCSV.name, i);
                }
                ++j;

                // The cell holds semicolon-separated ids: 'top;skirt' becomes two entries. Split
                // keeps empty pieces, so 'a;;b' gives three entries, one of them empty. A blank
                // cell logs a warning and leaves the list empty.
                string itemIDs = row[j];
                if (string.IsNullOrEmpty(itemIDs))
                {
                    gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", avatarOutfitsCSV.name, i);
                }
                else
                {
                    string[] girlItemsArray = itemIDs.Split(';');
                    girlItems.AddRange(girlItemsArray);
                }
                ++j;

                itemIDs = row[j];
                if (string.IsNullOrEmpty(itemIDs))
                {
                    gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", avatarOutfitsCSV.name, i);
                }
                else
                {
                    string[] boyItemsArray = itemIDs.Split(';');
                    boyItems.AddRange(boyItemsArray);
                }

                AvatarOutfit outfit = new AvatarOutfit(giftboxId, girlItems, boyItems);
                // A repeated giftbox id replaces the earlier outfit.
                AvatarOutfits[giftboxId] = outfit;
            }
        }
    }
}
