/*
 * Spawns a character prefab at this object's marker and dresses it as the player, an NPC, a friend
 * or a chosen sex. Every placement goes through PlaceCharacter. It reuses the current instance
 * when its GameObject name matches the prefab name. Otherwise it swaps to a cached instance, or
 * destroys the current one and loads a new one from the asset bundle, falling back to Resources.
 * With caching on, instances are kept by prefab name, and their names are kept in a list ordered
 * from least to most recently used, capped at five. The customization methods then apply outfits
 * through CustomizationHandler, taking the init path or the live path depending on whether the
 * scene is already initialized.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.GameSystems;
using pellaNo.Rendering;
using pellaNo.Manager;

public class PlacedCharacter : gtCharacterFactory
{
	/// <summary>
	/// Cap on cached instances; placing a sixth distinct prefab destroys the least recently used
	/// one.
	/// </summary>
	private const int maxCachedCharacters = 5;

	private bool cacheCharacters = false;
	private gtFlashScene placeFlashScene;

    public bool CacheCharacters { get { return cacheCharacters; } set { cacheCharacters = value; } }

	/// <summary>
	/// Instances kept by prefab name while caching is on; any cached instance that is not the
	/// placed one is left inactive.
	/// </summary>
	private Dictionary<string, gtFlashScene> cachedCharcters;
	/// <summary>
	/// Usage order of the cached names: index 0 is the oldest and is evicted first, and a reused
	/// name is moved to the end.
	/// </summary>
	private List<string> cachedPrefabs;

    public gtFlashScene FlashScene { get { return placeFlashScene; } }

    /// <summary>
    /// Attempts to find the PlacedCharacter in the scene with the given marker name and places the given friend's avatar on it
    /// </summary>
    public static void FindAndPlaceGigCharacter(Friend friend, string markerName)
    {
        // Matches on the GameObject name and the first match wins; when nothing matches, only an
        // error is logged.
        PlacedCharacter[] placedCharacters = Object.FindObjectsOfType<PlacedCharacter>();

        for (int i = 0; i < placedCharacters.Length; i++)
        {
            if(markerName == placedCharacters[i].name)
            {
                placedCharacters[i].PlaceFriendCharacter(friend);
                return;
            }
        }

        gtLogger.LogError("gig", "There is no PlacedCharacter attached to the marker \"{0}\"", markerName);
    }

    public override void Awake()
	{
		// Both collections must exist before placement, since RemovePlacedCharacter reads the
		// dictionary even with caching off.
		cachedCharcters = new Dictionary<string, gtFlashScene>();
		cachedPrefabs = new List<string>();
	}

	public override void Start()
	{
	}

	public override void Update()
	{
	}

	public void ApplyCustomizations(CustomizationHandler custHandler)
	{
		// Needs a character already placed, because placeFlashScene is read without a null check;
		// an uninitialized scene takes the init-time path.
		if (placeFlashScene.Initialized)
		{
			CustomizationHandler.SetCustomizations(placeFlashScene, custHandler.EquippedCustomizations, custHandler.EquippedColours);
		}
		else
		{
			CustomizationHandler.SetCustomizationsForInit(placeFlashScene, custHandler.EquippedCustomizations, custHandler.EquippedColours);
		}
	}

	public gtFlashScene PlaceCustomAvatar(Player.SexType sex)
	{
		PlaceCharacter(sex == Player.SexType.girl ? "girl" : "boy");
		return placeFlashScene;
	}

    public CustomizationHandler PlacePlayerCharacter(bool usePlayerHandler = true)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();

        PlaceCharacter(player.Sex == Player.SexType.girl ? "girl" : "boy");

        if (placeFlashScene.Initialized)
        {
            CustomizationHandler.SetCustomizations(placeFlashScene, player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);
        }
        else
        {
            CustomizationHandler.SetCustomizationsForInit(placeFlashScene, player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);
        }

        if(usePlayerHandler)
        {
            return player.CustomizationHandler;
        }
        else
        {
            // The new handler is bound to this placed scene instead of returning the player's own
            // handler.
            return new CustomizationHandler(placeFlashScene, player.Sex, null, null);
        }
    }
    public void PlaceNPCCharacter(NPC npc)
    {
        // NPCs choose their prefab by name rather than by sex, and the NPC builds its own handler
        // from the placed scene.
        PlaceCharacter(npc.PrefabName);
        npc.GetCustomizationHandler(FlashScene);
    }

    /// <summary>
    /// Places the character and gives it all the customizations of the Friend, doesn't give an empty category the player owns a random customization
    /// </summary>
    public void PlaceFriendCharacter(Friend friend)
	{
		PlaceCharacter(friend.Sex == Player.SexType.girl ? "girl" : "boy");

		// Missing dictionaries are replaced on the Friend itself, so later calls see empty
		// collections instead of null.
		if(friend.Customizations == null)
		{
			gtLogger.LogWarning("character", "Friend does not have any Customizations.");
			friend.Customizations = new Dictionary<string, string>();
        }

        if (friend.CustomizationColours == null)
        {
            gtLogger.LogWarning("character", "Friend does not have any CustomizationColours.");
            friend.CustomizationColours = new Dictionary<string, string>();
        }

        CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

        List<SerializedCust> serializedCusts = FlashScene.serializedCustomizations;
        Dictionary<string, string> customizations = new Dictionary<string, string>(friend.Customizations); // Copy the customization so that we can perform work on it without editing the Friend's customizations to create invalid em. states.
        // Keys are copied to a list because entries are overwritten inside the loop, which would
        // invalidate an enumerator over the dictionary's Keys.
        List<string> customizationKeys = new List<string>(customizations.Keys);

        for(int i = 0; i < customizationKeys.Count; i++)
        {
            string currKey = customizationKeys[i];
            if (!string.IsNullOrEmpty(customizations[currKey]) // Check if the category is null.
                && currKey != "iris" // Don't randomize iris, body or feet because those are for specific clothing only.
                && currKey != "body" 
                && currKey != "feet") 
            {
                Dictionary<string, List<StoreItem>> storeItems = customizationEngine.GetStoreItems(friend.Sex);

                bool playerOwns = false;
                foreach(KeyValuePair<string, List<StoreItem>> category in storeItems)
                {
                    // An item counts as owned if its name appears in any store category for the
                    // friend's sex; the search stops at the first hit.
                    playerOwns = category.Value.Exists(obj => obj.Name == customizations[currKey]);

                    if(playerOwns)
                    {
                        break;
                    }
                }

                if(!playerOwns)
                { 
                    SerializedCust slot = serializedCusts.Find(obj => obj.SlotName == currKey);
                    if (slot != null)
                    {
                        CustomizationSlot custSlot = FlashScene.GetSceneData().GetSlot(currKey);

                        if (custSlot != null)
                        {
                            // A value not found in the store is replaced by the scene's serialized
                            // selection for that slot; for example, a friend's unknown hat becomes
                            // whatever hat the prefab has selected.
                            customizations[currKey] = custSlot.CustomizationNames[slot.SelectedCust];
                            // When a girl's top resolves to None, the dresses entry is also set
                            // from the scene's serialized dress selection, even if the friend had
                            // no dress entry.
                            if (friend.Sex == Player.SexType.girl
                                && currKey == "tops"
                                && customizations[currKey] == "None")
                            {
                                // Special case for girl.
                                string dressKey = "dresses";
                                SerializedCust dressSlot = serializedCusts.Find(obj => obj.SlotName == dressKey);
                                if (dressSlot != null)
                                {
                                    CustomizationSlot custDressSlot = FlashScene.GetSceneData().GetSlot(dressKey);
                                    if (custDressSlot != null)
                                    {
                                        customizations[dressKey] = custDressSlot.CustomizationNames[dressSlot.SelectedCust];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (placeFlashScene.Initialized)
        {
            CustomizationHandler.SetCustomizations(placeFlashScene, customizations, friend.CustomizationColours);
        }
        else
        {
            CustomizationHandler.SetCustomizationsForInit(placeFlashScene, customizations, friend.CustomizationColours);
        }
    }

    public gtFlashScene PlaceCharacter(string prefabName)
	{
		// The name check relies on each instance being renamed to its prefab name below, since
		// Instantiate alone appends (Clone).
		if (placeFlashScene != null && placeFlashScene.gameObject.name != prefabName)
		{
			if (cacheCharacters)
			{
				placeFlashScene.gameObject.SetActive(false);
				// A cache miss leaves placeFlashScene null so the load path runs; the old instance
				// stays cached, only hidden.
				placeFlashScene = cachedCharcters.ContainsKey(prefabName) ? cachedCharcters[prefabName] : null;
			}
			else
			{
				RemovePlacedCharacter();
			}
		}

		if (placeFlashScene != null)
		{
			if (cacheCharacters)
			{
				// Removing then re-adding moves the name to the end of the usage order, marking it
				// most recently used.
				cachedPrefabs.Remove(placeFlashScene.gameObject.name);
				cachedPrefabs.Add(placeFlashScene.gameObject.name);
			}

			placeFlashScene.gameObject.SetActive(true);
			return placeFlashScene;
		}

		// Handles loading of the character prefabs
		GameObject characterPrefab = gtAssetBundleManager.LoadFile<GameObject>(prefabName + ".prefab");
		if (characterPrefab == null)
		{
			// The asset bundle is tried first, then the Characters folder in Resources; if both
			// fail, null is returned and the previous character is already hidden or destroyed.
			characterPrefab = Resources.Load<GameObject>(string.Format("Characters/{0}", prefabName));
		}

		if (characterPrefab == null)
		{
			gtLogger.LogError("character", "Could not load character from resources using prefab name \"{0}\"", prefabName);
			return null;
		}

		placeFlashScene = Instantiate(characterPrefab).GetComponent<gtFlashScene>();
        displayPrefabInstance = placeFlashScene.gameObject;
        SetCharacterFlip();

        placeFlashScene.gameObject.name = prefabName;
		// Attaches the instance to this object's gtMarker using the prefab's own
		// _placement_marker.
		placeFlashScene.AttachToMarker(gameObject.GetComponent<gtMarker>(), placeFlashScene.FindMarkerByName("_placement_marker"));

		if (cacheCharacters)
		{
			// Eviction example: with A, B, C, D and E cached and F loaded, A at index 0 is
			// destroyed and F is appended, keeping five.
			if (cachedPrefabs.Count >= maxCachedCharacters)
			{
				string prefabToDestroy = cachedPrefabs[0];
				cachedPrefabs.RemoveAt(0);
				Destroy(cachedCharcters[prefabToDestroy].gameObject);
				cachedCharcters.Remove(prefabToDestroy);
			}

			cachedCharcters[prefabName] = placeFlashScene;
			cachedPrefabs.Add(prefabName);
		}
		return placeFlashScene;
	}

	public void RemovePlacedCharacter()
	{
		if (placeFlashScene != null)
		{
			string placedName = placeFlashScene.gameObject.name;
			// Only drops the cache entry if it points at this exact instance, so a different
			// cached instance under the same name is left alone.
			if (cachedCharcters.ContainsKey(placedName) && cachedCharcters[placedName] == placeFlashScene)
			{
				cachedCharcters.Remove(placedName);
				cachedPrefabs.Remove(placedName);
			}
			Destroy(placeFlashScene.gameObject);
			placeFlashScene = null;
		}
	}
}
