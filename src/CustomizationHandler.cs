/*
 * Holds one character's customization state (the item equipped in each slot, the colour ID chosen
 * for each colour category, and the set of unlocked item IDs) and pushes it into a gtFlashScene. A
 * handler is built either from a live scene, reading the equipped state through
 * CustomizationEngine and unlocking starter items, or from save data through CreateFromSaveData,
 * and it writes itself back through UpdateSaveData. The optional save callback gets the handler
 * after scene construction, after locks and unlocks, and after committed edits. Edits follow a
 * StartEditing/EndEditing pair: while editing, EquippedCustomizations and EquippedColours expose
 * copies that EndEditing either drops or commits, sending gifts, analytics and quest progress on
 * commit. Randomize rebuilds the whole look from weighted random picks, and unlock IDs are
 * identifiers joined with ";", so a colour is stored as "category;colourId".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.Rendering;

public class CustomizationHandler
{
    /// <summary>
    /// Receives this handler whenever its state should be persisted, so the receiver can pass it on
    /// to UpdateSaveData.
    /// </summary>
    public delegate void UpdateSaveCallback(CustomizationHandler handler);

    /// <summary>
    /// Save-data keys. CreateFromSaveData needs the first three to be present, while the required
    /// customizations entry is optional on load and is written only when non-empty.
    /// </summary>
    private const string REQUIRED_CUSTOMIZATIONS_KEY = "required_customizations";
    private const string UNLOCKED_ITEMS_KEY = "unlocked_items";
    private const string EQUIPPED_COLOURS_KEY = "equipped_colours";
    private const string EQUIPPED_CUSTOMIZATIONS_KEY = "equipped_customizations";

    /// <summary>
    /// Stays null for handlers loaded from save data until FlashScene is assigned. FlashSceneData,
    /// RefreshEquipped, SetCustomizations and Randomize all dereference it.
    /// </summary>
    private gtFlashScene flashScene = null;
    /// <summary>
    /// A non-null npc makes the scene constructor unlock what the NPC already wears, and in
    /// Randomize it supplies the sex passed to the tights fix.
    /// </summary>
    private NPC npc = null;
    private Player.SexType sex;
    /// <summary>
    /// Slot name to equipped item name, where an empty string means the slot is empty
    /// (SetCustomizationsToNone and SetCustomizations both rely on this).
    /// </summary>
    private Dictionary<string, string> equippedCustomizations = null;
    /// <summary>
    /// Colour category to colour ID. Gift and unlock IDs for a colour combine both parts as
    /// "category;colourId".
    /// </summary>
    private Dictionary<string, string> equippedColours = null;
    /// <summary>
    /// Holds IDs built by GetUnlockItemId, so lookups must pass identifiers split the same way they
    /// were unlocked.
    /// </summary>
    private HashSet<string> unlockedItems = null;
    /// <summary>
    /// This class only loads this map from save data and writes it back. Loading sets one entry per
    /// saved key.
    /// </summary>
    private Dictionary<string,string[]> requiredCustomizations = new Dictionary<string, string[]>();

    /// <summary>
    /// While true, the edited copies hold pending changes and the Equipped properties return them.
    /// Outside an edit session both copies are null.
    /// </summary>
    private bool editing = false;
    private Dictionary<string, string> editedCustomizations = null;
    private Dictionary<string, string> editedColours = null;

    private UpdateSaveCallback saveCallback = null;

    /// <summary>
    /// The callback is assigned before RefreshEquipped and the unlock passes, so every newly added
    /// unlock fires it, and it fires once more at the end. RefreshEquipped must run first because
    /// InitUnlockedForNpc unlocks exactly what the equipped maps hold. InitUnlockedForPlayer runs
    /// for NPCs as well.
    /// </summary>
    public CustomizationHandler(gtFlashScene flashScene, Player.SexType sex, NPC npc = null, UpdateSaveCallback saveCallback = null) {
        this.flashScene = flashScene;
        this.sex = sex;
        this.saveCallback = saveCallback;
        this.npc = npc;

        unlockedItems = new HashSet<string>();

        RefreshEquipped();
        InitUnlockedForPlayer();

        if(npc != null) {
            InitUnlockedForNpc();
        }

        if(saveCallback != null) {
            saveCallback(this);
        }
    }

    /// <summary>
    /// Leaves flashScene and npc null and does not invoke the callback. Assign FlashScene before
    /// using any scene-dependent member.
    /// </summary>
    public CustomizationHandler(Player.SexType sex, Dictionary<string, object> loadedData, UpdateSaveCallback saveCallback) {
        this.sex = sex;
        this.saveCallback = saveCallback;

        equippedCustomizations = new Dictionary<string, string>();
        equippedColours = new Dictionary<string, string>();
        unlockedItems = new HashSet<string>();

        // Load equipped customizations
        Dictionary<string, object> equippedCustomizationData = loadedData[EQUIPPED_CUSTOMIZATIONS_KEY] as Dictionary<string, object>;
        foreach(KeyValuePair<string, object> entry in equippedCustomizationData) {
            // Convert.ToString turns deserialized objects into strings and turns null into an
            // empty string, which this class reads as an empty slot.
            equippedCustomizations.Add(entry.Key, System.Convert.ToString(entry.Value));
        }

        // Load equipped colours
        Dictionary<string, object> equippedColourData = loadedData[EQUIPPED_COLOURS_KEY] as Dictionary<string, object>;
        foreach(KeyValuePair<string, object> entry in equippedColourData) {
            equippedColours.Add(entry.Key, System.Convert.ToString(entry.Value));
        }

        // Load unlocked items
        IEnumerable unlockedItemData = (IEnumerable)loadedData[UNLOCKED_ITEMS_KEY];
        // Each element is cast to string as it is enumerated, so the saved list must contain only
        // strings.
        foreach(string entry in unlockedItemData) {
            unlockedItems.Add(entry);
        }
        // Optional section. A value that is not a dictionary only logs a warning, but each value
        // inside a valid dictionary must be an enumerable of strings.
        if(loadedData.ContainsKey(REQUIRED_CUSTOMIZATIONS_KEY)) {
            Dictionary<string, object> requiredData = loadedData[REQUIRED_CUSTOMIZATIONS_KEY] as Dictionary<string,object>;
            if(requiredData == null) {
                gtLogger.LogWarning("customization", "loadedData contained bad required customizations data");
            }
            else {
                foreach(KeyValuePair<string, object> pair in requiredData) {
                    IEnumerable values = (IEnumerable)pair.Value;
                    List<string> list = new List<string>();
                    foreach(string value in values) {
                        list.Add(value);
                    }
                    RequiredCustomizations[pair.Key] = list.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Returns null when any of the three required sections is missing, so callers must handle
    /// null, for example by building the handler from a scene instead.
    /// </summary>
    public static CustomizationHandler CreateFromSaveData(Player.SexType sex, Dictionary<string, object> loadedData, UpdateSaveCallback saveCallback) {
        if(!loadedData.ContainsKey(EQUIPPED_CUSTOMIZATIONS_KEY) || !loadedData.ContainsKey(EQUIPPED_COLOURS_KEY) || !loadedData.ContainsKey(UNLOCKED_ITEMS_KEY)) {
            return null;
        }

        return new CustomizationHandler(sex, loadedData, saveCallback);
    }

    /// <summary>
    /// Applies the given maps to a scene that is already set up. Any unfinished asynchronous sprite
    /// load is aborted first. Each colour ID is resolved to a Color through the engine's store
    /// colour item for that category.
    /// </summary>
    public static void SetCustomizations(gtFlashScene flashScene, Dictionary<string, string> equippedCustomizations, Dictionary<string, string> equippedColours) {
        if(!flashScene.doneLoadingSprites) {
            flashScene.AbortAsyncLoad();
        }

        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

        foreach(KeyValuePair<string, string> item in equippedCustomizations) {
            // The dictionary key is the slot name. An empty item name deselects that slot instead
            // of selecting something.
            string message = item.Key;
            string value = item.Value;

            if(!string.IsNullOrEmpty(value)) {
                flashScene.SelectCustomization(value, message, true);
            }
            else {
                flashScene.DeselectCustomization(message);
            }
        }
        foreach(KeyValuePair<string, string> item in equippedColours) {
            string colourCategory = item.Key;
            Color color = engine.GetStoreColourItem(colourCategory, item.Value).Colour;
            flashScene.ColourAllCategories(colourCategory, color);
        }
    }

    /// <summary>
    /// Writes selections into the scene's serialized customizations and then initialises the scene
    /// with that same list. SelectedCust is a 1-based index into slot.customizations, with 0
    /// meaning none: an item at index 2 gives SelectedCust 3.
    /// </summary>
    public static void SetCustomizationsForInit(gtFlashScene flashScene, Dictionary<string, string> equippedCustomizations, Dictionary<string, string> equippedColours) {
        if(!flashScene.doneLoadingSprites) {
            flashScene.AbortAsyncLoad();
        }

        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        List<SerializedCust> serializedCustomizations = flashScene.serializedCustomizations;
        foreach(SerializedCust serializedCustomization in serializedCustomizations) {
            // Serialized entries whose slot is missing from the scene data are left untouched.
            if(flashScene.GetSceneData().slots.Contains(serializedCustomization.SlotName)) {
                CustomizationSlot slot = (CustomizationSlot)flashScene.GetSceneData().slots[serializedCustomization.SlotName];

                // Set Colour
                if(equippedColours.ContainsKey(slot.ColourCategory)) {
                    serializedCustomization.SelectedColour = engine.GetStoreColourItem(slot.ColourCategory, equippedColours[slot.ColourCategory]).Colour;
                }

                // Set the Customization
                if(equippedCustomizations.ContainsKey(slot.name)) {
                    // An empty name sets 0 on the first pass. A name that matches no
                    // customization, or a slot with no customizations, leaves SelectedCust as it
                    // was.
                    for(int j = 0; j < slot.customizations.Count; ++j) {
                        if(equippedCustomizations[slot.name] == string.Empty) {
                            serializedCustomization.SelectedCust = 0;
                            break;
                        }
                        else if(slot.customizations[j].name == equippedCustomizations[slot.name]) {
                            serializedCustomization.SelectedCust = j + 1;
                            break;
                        }
                    }
                }
                else {
                    // Slots absent from the equipped map are reset to none.
                    serializedCustomization.SelectedCust = 0;
                }
            }
        }

        // The list was updated in place above, so the scene receives the new selections.
        flashScene.InitFlashScene(serializedCustomizations);
    }

    public gtFlashScene FlashScene {
        get { return flashScene; }
        set { flashScene = value; }
    }

    /// <summary>
    /// Requires FlashScene to be set, because it reads the scene directly.
    /// </summary>
    public gtFlashSceneData FlashSceneData {
        get { return flashScene.GetSceneData(); }
    }

    public Player.SexType Sex {
        get { return sex; }
        set { sex = value; }
    }

    public HashSet<string> UnlockedItems {
        get { return unlockedItems; }
    }

    public UpdateSaveCallback SaveCallback {
        get { return saveCallback; }
        set { saveCallback = value; }
    }

    public Dictionary<string, string[]> RequiredCustomizations {
        get { return requiredCustomizations; }
        set { requiredCustomizations = value; }
    }

    /// <summary>
    /// During an edit session, reads and writes go to the pending copy. Otherwise they go to the
    /// committed map, and the setter replaces whichever map is active.
    /// </summary>
    public Dictionary<string, string> EquippedCustomizations {
        get { return editing ? editedCustomizations : equippedCustomizations; }
        set { if(editing) editedCustomizations = value; else equippedCustomizations = value; }
    }

    public Dictionary<string, string> EquippedColours {
        get { return editing ? editedColours : equippedColours; }
        set { if(editing) editedColours = value; else equippedColours = value; }
    }

    /// <summary>
    /// Replaces both committed maps with what the engine reads from the current scene, discarding
    /// whatever values they held.
    /// </summary>
    public void RefreshEquipped() {
        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        equippedCustomizations = engine.GetEquippedCustomizations(flashScene);
        equippedColours = engine.GetEquippedColours(flashScene);
    }

    /// <summary>
    /// Uses the committed maps, not the edited copies, even while an edit session is open.
    /// </summary>
    public void SetCustomizations() {
        SetCustomizations(flashScene, equippedCustomizations, equippedColours);
    }

    public void SetCustomizationsForInit() {
        SetCustomizationsForInit(flashScene, equippedCustomizations, equippedColours);
    }

    /// <summary>
    /// False outside an edit session. Otherwise it compares the pending and committed values for
    /// one slot, relying on the edited copy sharing the committed keys as StartEditing's copy
    /// provides.
    /// </summary>
    public bool HasCustomizationChange(string part) {
        return editing && equippedCustomizations.ContainsKey(part) && editedCustomizations[part] != equippedCustomizations[part];
    }
    public bool HasColourChanges(string part) {
        return editing && equippedColours.ContainsKey(part) && editedColours[part] != equippedColours[part];
    }
    /// <summary>
    /// Must be called while editing, since it reads the edited copies. It compares by value, not
    /// per key: it returns true as soon as some committed value appears nowhere in the edited copy.
    /// For example, a committed hat "a" edited to "b", with no other slot holding "a", gives true.
    /// </summary>
    public bool HasAnyChanges() {
        foreach(KeyValuePair<string, string> current in equippedCustomizations) {
            if(!editedCustomizations.ContainsValue(current.Value)) {
                return true;
            }
        }
        foreach(KeyValuePair<string, string> current in equippedColours) {
            if(!editedColours.ContainsValue(current.Value)) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Checks only the committed items. Values with no store item, such as empty slots, are
    /// skipped.
    /// </summary>
    public bool HasEquippedThirdPartyItems() {
        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        foreach(KeyValuePair<string, string> current in equippedCustomizations) {
            StoreItem item = engine.GetStoreItem(Sex, current.Value);
            if(item != null && item.ThirdPartyItem) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The copies are independent of the committed maps because their string values are immutable.
    /// A second call only warns and keeps the existing pending edits.
    /// </summary>
    public void StartEditing() {
        if(editing) {
            gtLogger.LogWarning("customization", "Calling StartEditing while we are already editing.");
            return;
        }

        editedCustomizations = new Dictionary<string, string>(equippedCustomizations);
        editedColours = new Dictionary<string, string>(equippedColours);

        editing = true;
    }

    /// <summary>
    /// Returns false only when gifted items were sent, and true otherwise, including on revert or
    /// when no session was open. An open session is always closed and its copies dropped. Reverting
    /// commits nothing and fires no callback.
    /// </summary>
    public bool EndEditing(bool revertChanges) {
        bool result = true;

        if(!editing) {
            gtLogger.LogWarning("customization", "Calling EndEditing when StartEditing was never called");
            return result;
        }

        if(!revertChanges) {
            // While gifting is active, every changed non-empty item and every changed colour
            // counts as a gift rather than just a change of outfit.
            GiftingEngine giftingEngine = GameManager.Instance.GetGtComponent<GiftingEngine>();
            if(giftingEngine.IsActive) {
                List<string> giftItems = new List<string>();
                Dictionary<string, string> customizationData = new Dictionary<string, string>();
                // Check for unlockable items
                foreach(KeyValuePair<string, string> current in editedCustomizations) {
                    if(current.Value != equippedCustomizations[current.Key] && current.Value != string.Empty) {
                        giftItems.Add(current.Value);
                        customizationData.Add(current.Key, current.Value);
                    }
                }
                foreach(KeyValuePair<string, string> current in editedColours) {
                    if(current.Value != equippedColours[current.Key]) {
                        // Colour gifts use the unlock ID form, for example "hair_colour;red".
                        giftItems.Add(GetUnlockItemId(new string[]{current.Key, current.Value}));
                        customizationData.Add(current.Key, current.Value);
                    }
                }
                // Analytics are sent only for FriendWrap gifting. Keys and values are each joined
                // with a trailing ";": {hat: a, hair_colour: red} gives item_category
                // "hat;hair_colour;" and item "a;red;".
                if(customizationData.Count > 0 && giftingEngine.CustCharType == GiftingType.FriendWrap) {

                    // Save Player Data
                    Dictionary<string, object> myDict = new Dictionary<string, object> ();
            
                    AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    string item = string.Empty;
                    string item_category = string.Empty;

                    foreach(KeyValuePair<string, string> curPair in customizationData) {
                        item_category += curPair.Key + ";";
                        item += curPair.Value + ";";
                    }

                    myDict ["item"] = item;
                    myDict ["item_category"] = item_category;
                    analytics.AddPlayerData (myDict);

                    int level = GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel;
                    analytics.LogEvent("GIFT_SENT", "SOCIAL", "GIFT_SENT", null, level, 0, myDict);
                }


                // give items if we have some
                if(giftItems.Count > 0) {
                    // The full edited maps travel with the gift IDs so the receiver sees the whole
                    // outfit.
                    giftingEngine.SendGiftedItems(giftItems.ToArray(), editedCustomizations, editedColours);
                    result = false;
                }
            }

            // The pending state is committed whether or not gifts were sent. Copying keeps later
            // edits from changing the committed maps.
            equippedCustomizations = new Dictionary<string, string>(editedCustomizations);
            equippedColours = new Dictionary<string, string>(editedColours);

            // Quest progress counts only outside gifting. The equip_item goal is checked once for
            // each committed item by hashed name.
            if(!giftingEngine.IsActive) {
                QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
                foreach(KeyValuePair<string, string> current in equippedCustomizations) {
                    questManager.Data.GoalProgressCheck(gtHelpers.Hash("equip_item"), gtHelpers.Hash(current.Value), 0, 0);
                }
                // change hair code
                VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
                const string changeHairQuestKey = "change_top";
                string changeHairInVarTable = varTable.GetString(changeHairQuestKey);
                // The change_top variable is removed after its goal check, so that goal progresses
                // once per time the variable is set.
                if(!string.IsNullOrEmpty(changeHairInVarTable)) {
                    questManager.Data.GoalProgressCheck(gtHelpers.Hash(changeHairQuestKey), 0, 0, 0);
                    varTable.RemoveString(changeHairQuestKey);
                }
            }

            // The callback fires only on the commit path, after the maps have been replaced.
            if(saveCallback != null) {
                saveCallback(this);
            }
        }

        editedCustomizations = null;
        editedColours = null;
        editing = false;

        return result;
    }

    /// <summary>
    /// Removes the joined ID if present and fires the callback even when nothing was removed.
    /// </summary>
    public void LockItem(params string[] itemIdentifiers) {
        string itemId = GetUnlockItemId(itemIdentifiers);

        if(unlockedItems.Contains(itemId)) {
            unlockedItems.Remove(itemId);
        }

        if(saveCallback != null) {
            saveCallback(this);
        }
    }

    /// <summary>
    /// An empty joined ID, or one already unlocked, returns without firing the callback. Required
    /// items from the store entry are unlocked as well, but not their own requirements. The
    /// callback fires once per successful unlock.
    /// </summary>
    public void UnlockItem(params string[] itemIdentifiers) {
        string itemId = GetUnlockItemId(itemIdentifiers);

        if(string.IsNullOrEmpty(itemId) || unlockedItems.Contains(itemId)) {
            return;
        }

        unlockedItems.Add(itemId);
        // Check for required item id
        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        if(engine != null) {
            StoreItem item = engine.GetStoreItem(sex, itemId);
            if(item != null && item.RequiredCusts != null && item.RequiredCusts.Length > 0) {
                for(int i = 0; i < item.RequiredCusts.Length; ++i) {
                    if(!unlockedItems.Contains(item.RequiredCusts[i])) {
                        unlockedItems.Add(item.RequiredCusts[i]);
                    }
                }
            }
        }

        if(saveCallback != null) {
            saveCallback(this);
        }
    }

    /// <summary>
    /// Joins identifiers the same way UnlockItem does: ("hair_colour", "red") matches an unlock of
    /// ("hair_colour", "red") or of "hair_colour;red".
    /// </summary>
    public bool IsItemUnlocked(params string[] itemIdentifiers) {
        string itemId = GetUnlockItemId(itemIdentifiers);
        if(!unlockedItems.Contains(itemId)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs in phases: it groups slots so that mutually excluding slots yield one pick, clears
    /// every equipped value, picks a weighted item for each kept slot, then picks one weighted
    /// colour per colour category. npcRandomize ignores unlock state and filters out items that are
    /// not NPC-wearable.
    /// </summary>
    public void Randomize(bool npcRandomize = false) {

        HashSet<string> savedUnlocked = unlockedItems;

        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

        List<CustomizationSlot> randomSlotsGrouped = new List<CustomizationSlot>();
        List<CustomizationSlot> firstStageSlots = new List<CustomizationSlot>();
        foreach(DictionaryEntry current in this.FlashSceneData.slots) {
            firstStageSlots.Add((CustomizationSlot)(current.Value));
        }

        // Randomize groups
        while(firstStageSlots.Count > 0) {
            CustomizationSlot currentSlot = firstStageSlots[0];

            List<Customization> currentCustomizations = currentSlot.customizations;
            // check if the default (customization 0) has groups
            if(currentCustomizations[0].excludeSlots.Count != 0) {
                List<CustomizationSlot> excludeSlots = GetPossibleExcludeSlots(currentCustomizations[0].excludeSlots, firstStageSlots);
                excludeSlots.Add(currentSlot);
                // The integer Random.Range excludes its maximum, so every candidate, including the
                // current slot, is equally likely.
                CustomizationSlot chosenExcludeSlot = excludeSlots[Random.Range(0, excludeSlots.Count)];
                randomSlotsGrouped.Add(chosenExcludeSlot);
                RemoveExcludeSlots(chosenExcludeSlot, firstStageSlots);
            }
            else {
                randomSlotsGrouped.Add(currentSlot);
                firstStageSlots.Remove(currentSlot);
            }
        }

        // Clears values but keeps the keys, so any slot or category not re-equipped below stays
        // empty.
        SetCustomizationsToNone();

        for(int i = 0; i < randomSlotsGrouped.Count; ++i) {
            CustomizationSlot currentSlot = randomSlotsGrouped[i];
            SerializedCust serializedCustomization = FlashScene.GetSlot(currentSlot.name);

            List<string> randomCustomizations = new List<string>();
            for(int j = 0; j < currentSlot.customizations.Count; ++j) {
                bool addToRandom = true;

                // For NPCs, items whose store entry is not NPC-wearable are dropped, while
                // "default" and items without a store entry stay. For the player, only unlocked
                // items are candidates.
                if(npcRandomize && currentSlot.customizations[j].name != "default") {
                    StoreItem storeItem = engine.GetStoreItem(sex, currentSlot.customizations[j].name);
                    if(storeItem != null && !storeItem.NpcWearable) {
                        addToRandom = false;
                    }
                }

                if(addToRandom) {
                    if(IsItemUnlocked(currentSlot.customizations[j].name) || npcRandomize) {
                        randomCustomizations.Add(currentSlot.customizations[j].name);
                    }
                }
            }

            // Non-mandatory slots also get an empty-string candidate.
            if(!serializedCustomization.Manditory) {
                randomCustomizations.Add(string.Empty);
            }

            // Nothing to do
            if(randomCustomizations.Count == 0) {
                continue;
            }

            // add none chance
            int noneChance = 0;
            if(sex == Player.SexType.boy) {
                if(engine.BoySlotNoneChance.ContainsKey(currentSlot.name)) {
                    noneChance = engine.BoySlotNoneChance[currentSlot.name];
                }
            }
            else {
                if(engine.GirlSlotNoneChance.ContainsKey(currentSlot.name)) {
                    noneChance = engine.GirlSlotNoneChance[currentSlot.name];
                }
            }

            string customization = "None";
            // val runs from 0 to 99, so a noneChance of 30 leaves a 70% chance of picking an item.
            // A chance of 0 always picks, and 100 or more never picks.
            int val = Random.Range(0, 100);
            if(val >= noneChance) {
                // Cumulative weighted pick over candidates that have a store item, excluding
                // "default". With weights 1 and 3 the thresholds are 25 and 100, so a roll of 40
                // picks the second item. If every weight is zero the comparisons fail and the slot
                // stays "None".
                int totalSlotWeights = 0;
                for(int curCustomization = 0; curCustomization < randomCustomizations.Count; curCustomization++) {
                    if(randomCustomizations[curCustomization].ToLower() != "default") {
                        StoreItem storeItem = engine.GetStoreItem(sex, randomCustomizations[curCustomization]);
                        if(storeItem != null) {
                            totalSlotWeights += storeItem.Weight;
                        }
                    }
                }
                float randomValue = Random.Range(0f, 100f);
                int curSlotWeights = 0;
                for(int i2 = 0; i2 < randomCustomizations.Count; i2++) {
                    if(randomCustomizations[i2].ToLower() != "default") {
                        StoreItem storeItem = engine.GetStoreItem(sex, randomCustomizations[i2]);
                        if(storeItem != null) {
                            curSlotWeights += storeItem.Weight;

                            // check and see if we should pick this one.
                            if(randomValue <= (((float)curSlotWeights / (float)totalSlotWeights) * 100)) {
                                customization = storeItem.Name;
                                break;
                            }
                        }
                    }
                }
            }

            // Handle case when we got none
            if(string.IsNullOrEmpty(customization) || customization == "None") {
                // An empty result unequips the slot through the engine.
                engine.UnequipCustomization(this, currentSlot.name);
            }
            else {

                // The tights fix result is computed before equipping and applied afterwards. An
                // NPC passes its own sex, while the player path passes girl.
                Customization flashCustomization = FlashSceneData.GetCustomization(customization);
                StoreItem storeCustomization = engine.GetStoreItem(sex, customization);
                if(storeCustomization != null) {
                    string temp;

                    //Tights Fix
                    if(npc != null) {
                        temp = engine.TightsFix(flashCustomization, storeCustomization, this, npc.Sex);
                    }
                    else {
                        temp = engine.TightsFix(flashCustomization, storeCustomization, this, Player.SexType.girl);
                    }

                    // do not push makeup through in a normal situation
                    if(flashCustomization.slot == "makeup") {
                        string attemptedMakeup = MakeupHack(flashCustomization, flashCustomization.slot, true);

                        if(attemptedMakeup != null) {
                            // This is the visual interface, and not the store interface.
                            SerializedCust serializedCust = FlashScene.GetSlot("eye");
                            CustomizationSlot slot = FlashSceneData.GetSlot("eye");
                            Customization matchedEye = slot.customizations[serializedCust.SelectedCust - 1];

                            ApplyMakeupHack(attemptedMakeup, matchedEye);
                        }
                    }
                    else {
                        engine.EquipCustomization(this, flashCustomization, storeCustomization, npcRandomize);
                    }

                    // Apply the tights fix
                    if(npc != null) {
                        engine.ApplyTightsFix(temp, this, npc.Sex);
                    }
                    else {
                        engine.ApplyTightsFix(temp, this, Player.SexType.girl);
                    }
                }
            }
        }
        // Each colour category is handled once, through the processed set. Categories with no
        // store colours are skipped. The cache lets categories that share a colour reuse the item
        // chosen earlier.
        Dictionary<string, StoreColourItem> colourIdCache = new Dictionary<string, StoreColourItem>();
        HashSet<string> processed = new HashSet<string>();
        foreach(DictionaryEntry entry in FlashSceneData.slots) {
            CustomizationSlot slot = (CustomizationSlot) entry.Value;
            if(string.IsNullOrEmpty(slot.ColourCategory) || !engine.StoreColourItems.ContainsKey(slot.ColourCategory) || processed.Contains(slot.ColourCategory)) {
                continue;
            }
            else {
                StoreColourItem colour = null;
                if(!colourIdCache.ContainsKey(slot.ColourCategory)) {
                    // Uniqueify the colour picking
                    List<StoreColourItem> items = engine.GetEquippableStoreColourItems(this, slot.ColourCategory);
                    // The same cumulative weighted pick as for items. An empty list or zero total
                    // weight leaves colour null, and then nothing is equipped for that category.
                    int totalWeights = 0;
                    for(int i = 0; i < items.Count; ++i) {
                        totalWeights += items[i].Weight;
                    }
                    float randVal = Random.Range(0, 100f);
                    int curWeights = 0;
                    for(int i = 0; i < items.Count; ++i) {
                        curWeights += items[i].Weight;
                        if(randVal <= ((float)curWeights / (float)totalWeights) * 100.0f) {
                            colour = items[i];
                            break;
                        }

                    }


                    // fix hair color and eyebrow
                    if(colour != null && (slot.ColourCategory == "hair_colour" || slot.ColourCategory == "eyebrow_colour" || slot.ColourCategory == "beard_colour")) {

                        // hair part
                        List<StoreColourItem> hairs = engine.GetEquippableStoreColourItems(this, "hair_colour");
                        StoreColourItem hairColourItem = null;
                        foreach(StoreColourItem item in hairs) {
                            if(item.Colour == colour.Colour) {
                                hairColourItem = item;
                                break;
                            }
                        }

                        // if we've just selected a new hair colour item, add it to the colourIdCache
                        if(hairColourItem != null) {
                            colourIdCache["hair_colour"] = hairColourItem;
                        }

                        // eyebrow part
                        List<StoreColourItem> brows = engine.GetEquippableStoreColourItems(this, "eyebrow_colour");
                        StoreColourItem eyebrowColourItem = null;
                        foreach(StoreColourItem item in brows) {
                            if(item.Colour == colour.Colour) {
                                eyebrowColourItem = item;
                                break;
                            }
                        }

                        // if we've just selected a new eyebrow colour item, add it to the colourIdCache
                        if(eyebrowColourItem != null) {
                            colourIdCache["eyebrow_colour"] = eyebrowColourItem;
                        }

                        // beard part
                        List<StoreColourItem> beards = engine.GetEquippableStoreColourItems(this, "beard_colour");
                        StoreColourItem beardColourItem = null;
                        foreach(StoreColourItem item in beards) {
                            if(item.Colour == colour.Colour) {
                                beardColourItem = item;
                                break;
                            }
                        }

                        // if we've just selected a new beard colour item, add it to the colourIdCache
                        if(beardColourItem != null) {
                            colourIdCache["beard_colour"] = beardColourItem;
                        }
                    }
                    else {
                        // Add is safe here because this branch only runs for categories not yet
                        // cached.
                        colourIdCache.Add(slot.ColourCategory, colour);
                    }
                }
                else {
                    colour = colourIdCache[slot.ColourCategory];
                }
                processed.Add(slot.ColourCategory);

                if(colour != null) {
                    engine.EquipColour(this, colour);
                }
            }
        }

        // For NPCs, everything just equipped is marked unlocked.
        if(npcRandomize) {
            InitUnlockedForNpc();
            foreach(string item in savedUnlocked) {
                unlockedItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Returns the part of the selected customization's name in slot suffixOf from its first "_"
    /// onward: "lips_red" gives "_red". It returns null unless makeup is set or the given
    /// customization sits in the mouth or eye slot, or when that slot is missing. The slot must
    /// have a selection and the name must contain "_".
    /// </summary>
    public string MakeupHack(Customization customization, string suffixOf, bool makeup = false) {
        if(makeup || customization.slot == "mouth" || customization.slot == "eye") {
            gtFlashSceneData sceneData = FlashScene.GetSceneData();
            SerializedCust serializedCust = this.FlashScene.GetSlot(suffixOf);
            CustomizationSlot slot = sceneData.GetSlot(suffixOf);
            if(slot != null && serializedCust != null) {
                Customization custThing = (Customization)slot.customizations[serializedCust.SelectedCust - 1];
                string prefix = custThing.name.Substring(custThing.name.IndexOf('_'));
                return prefix;
            }
        }
        return null;
    }
    /// <summary>
    /// Builds the target ID from the customization name up to its first "_" plus the suffix:
    /// "eyeA_x" with "_red" gives "eyeA_red". A missing store item only logs a warning. The item is
    /// equipped only if it is already unlocked.
    /// </summary>
    public void ApplyMakeupHack(string makeupSuffix, Customization customization) {
        if(string.IsNullOrEmpty(makeupSuffix)) {
            return;
        }

        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

        // Get the target ID for the cosmetic
        string targetCosmeticBase = customization.name.Substring(0, customization.name.IndexOf('_'));

        string suffix = targetCosmeticBase + makeupSuffix;
        StoreItem target = engine.GetStoreItem(Sex, suffix);
        if(target == null) {
            gtLogger.LogWarning("customization", "Makeup hack failed, could not find the StoreItem for the makeup \"{0}\"", suffix);
            return;
        }

        if(IsItemUnlocked(suffix)) {
            // Unlock the equip if our player unlocked it.
            gtFlashSceneData fssd = this.FlashScene.GetSceneData();
            Customization targetCust = fssd.GetCustomization(suffix);
            engine.EquipCustomization(this, targetCust, target);
        }
    }

    /// <summary>
    /// Each key is added if absent and then updated. The unlocked set is copied into a list for
    /// storage. Required customizations are written only when the map is non-empty.
    /// </summary>
    public void UpdateSaveData(SaveFile saveFile) {
        List<string> unlockedItemList = new List<string>();

        foreach(string item in unlockedItems) {
            unlockedItemList.Add(item);
        }

        if(!saveFile.Data.ContainsKey(EQUIPPED_CUSTOMIZATIONS_KEY)) {
            saveFile.AddToSave(EQUIPPED_CUSTOMIZATIONS_KEY, equippedCustomizations);
        }

        if(!saveFile.Data.ContainsKey(EQUIPPED_COLOURS_KEY)) {
            saveFile.AddToSave(EQUIPPED_COLOURS_KEY, equippedColours);
        }

        if(!saveFile.Data.ContainsKey(UNLOCKED_ITEMS_KEY)) {
            saveFile.AddToSave(UNLOCKED_ITEMS_KEY, unlockedItemList);
        }
        if(RequiredCustomizations.Count > 0) {
            if(!saveFile.Data.ContainsKey(REQUIRED_CUSTOMIZATIONS_KEY)) {
                saveFile.AddToSave(REQUIRED_CUSTOMIZATIONS_KEY, RequiredCustomizations);
            }

            saveFile.UpdateInSave(REQUIRED_CUSTOMIZATIONS_KEY, RequiredCustomizations, false);
        }

        saveFile.UpdateInSave(EQUIPPED_CUSTOMIZATIONS_KEY, equippedCustomizations, false);
        saveFile.UpdateInSave(EQUIPPED_COLOURS_KEY, equippedColours, false);
        saveFile.UpdateInSave(UNLOCKED_ITEMS_KEY, unlockedItemList, false);
    }

    /// <summary>
    /// Unlocks store items that are not hidden and have level 1 or lower, and colours of level 1 or
    /// lower under their "category;colourId" ID. Each new unlock fires the save callback.
    /// </summary>
    private void InitUnlockedForPlayer() {
        CustomizationEngine engine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        foreach(KeyValuePair<string, List<StoreItem>> current in engine.GetStoreItems(sex)) {
            List<StoreItem> category = current.Value;
            for(int i = 0; i < category.Count; ++i) {
                if(category[i].Hidden == 0 && category[i].Level <= 1) {
                    UnlockItem(category[i].Name);
                }
            }
        }

        foreach(KeyValuePair<string, List<StoreColourItem>> current in engine.StoreColourItems) {
            List<StoreColourItem> colourList = current.Value;
            for(int i = 0; i < colourList.Count; i++) {
                StoreColourItem item = colourList[i];
                if(item.Level <= 1) {
                    UnlockItem(item.ColourCategory, item.ColourId);
                }
            }
        }
    }

    /// <summary>
    /// Unlocks each worn item by name and each worn colour as "category;colourId". Empty item
    /// values are ignored by UnlockItem.
    /// </summary>
    private void InitUnlockedForNpc() {
        foreach(KeyValuePair<string, string> current in equippedCustomizations) {
            UnlockItem(current.Value);
        }

        foreach(KeyValuePair<string, string> current in equippedColours) {
            UnlockItem(current.Key, current.Value);
        }
    }

    /// <summary>
    /// Joins with ";" between parts: ("hair_colour", "red") gives "hair_colour;red", a single part
    /// is returned unchanged, and no parts give an empty string.
    /// </summary>
    private string GetUnlockItemId(params string[] ids) {
        string result = string.Empty;
        for(int i = 0; i < ids.Length; ++i) {
            if(i > 0) {
                result += ";";
            }
            result += ids[i];
        }
        return result;
    }

    /// <summary>
    /// Returns, in the order of excludes, the first slot in slots matching each name. Names with no
    /// remaining slot are skipped.
    /// </summary>
    private List<CustomizationSlot> GetPossibleExcludeSlots(List<string> excludes, List<CustomizationSlot> slots) {
        List<CustomizationSlot> possibleExcludeSlots = new List<CustomizationSlot>();

        for(int i = 0; i < excludes.Count; ++i) {
            for(int j = 0; j < slots.Count; ++j) {
                if(excludes[i] == slots[j].name) {
                    possibleExcludeSlots.Add(slots[j]);
                    break;
                }
            }
        }

        return possibleExcludeSlots;
    }

    /// <summary>
    /// Removes the chosen slot, then the first remaining slot matching each name its default
    /// customization excludes.
    /// </summary>
    private void RemoveExcludeSlots(CustomizationSlot slot, List<CustomizationSlot> slots) {
        slots.Remove(slot);
        List<string> excludes = slot.customizations[0].excludeSlots;

        for(int i = 0; i < excludes.Count; ++i) {
            for(int j = 0; j < slots.Count; ++j) {
                if(excludes[i] == slots[j].name) {
                    slots.RemoveAt(j);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Keys are collected first because assigning through the indexer while enumerating a
    /// Dictionary invalidates the enumerator.
    /// </summary>
    private void SetCustomizationsToNone() {
        List<string> cats = new List<string>();
        foreach(KeyValuePair<string, string> p in equippedCustomizations) {
            cats.Add(p.Key);
        }
        for(int i = 0; i < cats.Count; i++) {
            equippedCustomizations[cats[i]] = string.Empty;
        }
        cats.Clear();
        foreach(KeyValuePair<string, string> p in equippedColours) {
            cats.Add(p.Key);
        }
        for(int i = 0; i < cats.Count; i++) {
            equippedColours[cats[i]] = string.Empty;
        }
    }
}
