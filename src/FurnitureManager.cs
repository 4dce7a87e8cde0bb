using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Utilities;

/// <summary>
/// Home furniture: which pieces the player bought, which is placed on each furniture node of the
/// home scene, previews while choosing, and the furniture objects loaded so far (by furniture id).
/// It also owns the pets (PetHandler, built from the pets table).
/// When a location with furniture nodes loads, each node gets a spot the player taps to choose a
/// piece, and the piece placed on it.
/// </summary>
public class FurnitureManager : gtComponent
{
	const string SaveDataId = "FurnitureManager";
	const int currentSaveVersion = 1;
	const string PurchasedKey = "purchased";
	const string PlacedKey = "placed";
	const string PetCooldownsKey = "pet_cooldowns";
	const string SadPetsKey = "sad_pets";

	/// <summary>Where the pieces' prefabs are, one per furniture id.</summary>
	const string FurniturePrefabDir = "Prefabs/Furniture/";

	/// <summary>The pets table (pets.csv).</summary>
	[SerializeField]
	private TextAsset petsCsv = null;

	/// <summary>
	/// The furniture table: location id, node (the marker the piece stands on), furniture id,
	/// name, cash cost, K-Gems cost; rows starting with '#' are comments.
	/// </summary>
	[SerializeField]
	private TextAsset furnitureCsv = null;

	/// <summary>The spot put on each furniture node, which offers that node's pieces.</summary>
	[SerializeField]
	private FurnitureClickable furnitureSpotPrefab = null;

	/// <summary>The food bowl put beside a placed pet.</summary>
	[SerializeField]
	private FoodBowl foodBowlPrefab = null;

	private PetHandler petHandler;

	private readonly Dictionary<string, GameObject> loadedFurniture = new Dictionary<string, GameObject>();

	private readonly Dictionary<string, FurnitureDef> furnitureDefs = new Dictionary<string, FurnitureDef>();
	private readonly Dictionary<string, string> nodeOfFurniture = new Dictionary<string, string>();
	private readonly Dictionary<string, List<FurnitureDef>> nodeFurniture = new Dictionary<string, List<FurnitureDef>>();
	private readonly Dictionary<string, List<string>> locationNodes = new Dictionary<string, List<string>>();

	private readonly List<string> purchasedFurniture = new List<string>();
	private readonly Dictionary<string, string> placedFurniture = new Dictionary<string, string>();

	/// <summary>The furniture nodes of the current scene, by name.</summary>
	private readonly Dictionary<string, gtMarker> currentNodes = new Dictionary<string, gtMarker>();

	private SaveFile saveData;

	/// <summary>Loaded furniture objects by furniture id.</summary>
	public Dictionary<string, GameObject> loadedFurnitureObjs
	{
		get { return loadedFurniture; }
	}

	/// <summary>
	/// Built from the pets table on first use; null when no table is assigned.
	/// </summary>
	public PetHandler PetHandler
	{
		get
		{
			if (petHandler == null && petsCsv != null)
			{
				petHandler = new PetHandler(petsCsv);
			}
			return petHandler;
		}
	}

	#region Component hooks

	protected override void OnAwake()
	{
		ParseFurnitureCsv();
	}

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		SaveGameManager saveMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
		LoadSaveData(saveMan.GetSaveData(SaveDataId) as Dictionary<string, object>);
		saveMan.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	protected override void OnUpdate()
	{
		// Pets whose feed cooldown ran out become sad.
		if (PetHandler != null)
		{
			PetHandler.Update();
		}
	}

	public override void OnPreSceneChange(gtLocationData sceneData)
	{
		base.OnPreSceneChange(sceneData);

		// The pieces and nodes go with the scene.
		loadedFurniture.Clear();
		currentNodes.Clear();
	}

	/// <summary>
	/// Gives each furniture node of the new location its spot and its placed piece.
	/// </summary>
	public override void OnPostSceneChange(gtLocationData sceneData)
	{
		base.OnPostSceneChange(sceneData);

		List<string> nodes;
		gtLocation location = gtLocation.CurrentLocation;
		if (sceneData == null || location == null || location.mainScene == null || !locationNodes.TryGetValue(sceneData.UniqueId, out nodes))
		{
			return;
		}

		for (int i = 0; i < nodes.Count; i++)
		{
			gtMarker node = location.mainScene.FindMarkerByName(nodes[i]);
			if (node == null)
			{
				GameObject nodeObject = new GameObject(nodes[i]);
				nodeObject.tag = "Marker";
				nodeObject.transform.SetParent(location.mainScene.transform, false);
				node = nodeObject.AddComponent<gtMarker>();
			}
			currentNodes[nodes[i]] = node;

			FurnitureClickable spot = Instantiate(furnitureSpotPrefab) as FurnitureClickable;
			spot.name = nodes[i] + "_spot";
			spot.transform.SetParent(node.transform, false);
			spot.FurnitureDefs = new List<FurnitureDef>(nodeFurniture[nodes[i]]);

			string placedId;
			if (placedFurniture.TryGetValue(nodes[i], out placedId) && furnitureDefs.ContainsKey(placedId))
			{
				PlaceFurniture(furnitureDefs[placedId]);
			}
		}
	}

	#endregion

	#region Furniture

	public bool IsFurniturePurchased(string furnitureId)
	{
		return purchasedFurniture.Contains(furnitureId);
	}

	public void PurchaseFurniture(string furnitureId)
	{
		if (!purchasedFurniture.Contains(furnitureId))
		{
			purchasedFurniture.Add(furnitureId);
		}
		gtLogger.Log("furniture", "Purchased {0}", furnitureId);
		GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
	}

	/// <summary>Puts the piece on the current furniture node for good.</summary>
	public void PlaceFurniture(FurnitureDef furnitureDef)
	{
		string nodeName = GetNodeName(furnitureDef);
		if (nodeName == null)
		{
			return;
		}

		// Whatever stood on the node before makes way.
		string previousId;
		if (placedFurniture.TryGetValue(nodeName, out previousId) && previousId != furnitureDef.Id && loadedFurniture.ContainsKey(previousId))
		{
			loadedFurniture[previousId].SetActive(false);
		}
		placedFurniture[nodeName] = furnitureDef.Id;

		GameObject furnitureObj = GetFurnitureObj(furnitureDef.Id);
		if (furnitureObj == null)
		{
			furnitureObj = PreviewFurniture(furnitureDef);
			if (furnitureObj == null)
			{
				return;
			}
			loadedFurniture[furnitureDef.Id] = furnitureObj;
		}
		furnitureObj.SetActive(true);
		gtLogger.Log("furniture", "Placed {0} on {1}", furnitureDef.Id, nodeName);

		// A pet gets its food bowl; one that was never fed has its first meal.
		PetHandler pets = PetHandler;
		if (pets != null && pets.IsFurniturePet(furnitureDef.Id) && furnitureObj.GetComponentInChildren<FoodBowl>() == null)
		{
			bool neverFed = !pets.PetFeedCooldowns.ContainsKey(furnitureDef.Id) && !pets.SadPets.Contains(furnitureDef.Id);
			pets.SetupPet(furnitureDef.Id, foodBowlPrefab, neverFed);
		}

		GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
	}

	/// <summary>Shows the piece on the current node while the player is choosing; returns its object.</summary>
	public GameObject PreviewFurniture(FurnitureDef furnitureDef)
	{
		string nodeName = GetNodeName(furnitureDef);
		gtMarker node;
		if (nodeName == null || !currentNodes.TryGetValue(nodeName, out node) || node == null)
		{
			gtLogger.LogWarning("furniture", "{0} has no furniture node in this scene.", furnitureDef.Id);
			return null;
		}

		GameObject prefab = gtFileManager.LoadResource<GameObject>(new AssetPath(FurniturePrefabDir, furnitureDef.Id, ".prefab"));
		if (prefab == null)
		{
			return null;
		}

		GameObject furnitureObj = Instantiate(prefab) as GameObject;
		furnitureObj.name = furnitureDef.Id;
		furnitureObj.transform.SetParent(node.transform, false);

		FurnitureItem item = furnitureObj.AddComponent<FurnitureItem>();
		item.FurnitureDef = furnitureDef;

		pellaNo.Rendering.gtFlashScene scene = furnitureObj.GetComponent<pellaNo.Rendering.gtFlashScene>();
		if (scene != null && !scene.Initialized)
		{
			scene.InitFlashScene(null);
		}
		return furnitureObj;
	}

	/// <summary>Shows again the piece placed on the piece's node (after a preview).</summary>
	public void ShowFurnitureOnCurrentNode(FurnitureDef furnitureDef)
	{
		GameObject placedObj = GetPlacedObj(furnitureDef);
		if (placedObj != null)
		{
			placedObj.SetActive(true);
		}
	}

	/// <summary>Hides the piece placed on the piece's node (while another is previewed).</summary>
	public void HideFurnitureOnCurrentNode(FurnitureDef furnitureDef)
	{
		GameObject placedObj = GetPlacedObj(furnitureDef);
		if (placedObj != null)
		{
			placedObj.SetActive(false);
		}
	}

	/// <summary>The loaded object of a piece, or null when it is not loaded.</summary>
	public GameObject GetFurnitureObj(string furnitureId)
	{
		GameObject furnitureObj;
		if (furnitureId != null && loadedFurniture.TryGetValue(furnitureId, out furnitureObj))
		{
			return furnitureObj;
		}
		return null;
	}

	private string GetNodeName(FurnitureDef furnitureDef)
	{
		string nodeName;
		if (furnitureDef == null || !nodeOfFurniture.TryGetValue(furnitureDef.Id, out nodeName))
		{
			gtLogger.LogWarning("furniture", "{0} is not in the furniture table.", furnitureDef != null ? furnitureDef.Id : "null");
			return null;
		}
		return nodeName;
	}

	private GameObject GetPlacedObj(FurnitureDef furnitureDef)
	{
		string nodeName = GetNodeName(furnitureDef);
		string placedId;
		if (nodeName != null && placedFurniture.TryGetValue(nodeName, out placedId))
		{
			return GetFurnitureObj(placedId);
		}
		return null;
	}

	private void ParseFurnitureCsv()
	{
		if (furnitureCsv == null)
		{
			gtLogger.LogError("furniture", "FurnitureManager is missing a furniture csv reference in the inspector.");
			return;
		}

		List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(furnitureCsv);
		for (int i = 0; i < rows.Count; i++)
		{
			List<string> row = rows[i];
			if (row.Count == 0 || row[0].Length == 0 || row[0][0] == '#')
			{
				continue;
			}
			if (row.Count < 6)
			{
				gtLogger.LogWarning("furniture", "Furniture row {0} has {1} fields, 6 needed.", i + 1, row.Count);
				continue;
			}

			FurnitureDef def = new FurnitureDef();
			def.Id = row[2];
			def.Name = row[3];
			int.TryParse(row[4], out def.SoftCost);
			int.TryParse(row[5], out def.HardCost);

			string location = row[0];
			string node = row[1];
			furnitureDefs[def.Id] = def;
			nodeOfFurniture[def.Id] = node;
			if (!nodeFurniture.ContainsKey(node))
			{
				nodeFurniture[node] = new List<FurnitureDef>();
				if (!locationNodes.ContainsKey(location))
				{
					locationNodes[location] = new List<string>();
				}
				locationNodes[location].Add(node);
			}
			nodeFurniture[node].Add(def);
		}
	}

	#endregion

	#region Save

	private void LoadSaveData(Dictionary<string, object> loadedData)
	{
		if (loadedData != null && loadedData.ContainsKey("META") && new SaveMetaData((Dictionary<string, object>)loadedData["META"]).Version == currentSaveVersion)
		{
			List<object> purchased = loadedData.ContainsKey(PurchasedKey) ? loadedData[PurchasedKey] as List<object> : null;
			if (purchased != null)
			{
				foreach (object id in purchased)
				{
					purchasedFurniture.Add(Convert.ToString(id));
				}
			}

			Dictionary<string, object> placed = loadedData.ContainsKey(PlacedKey) ? loadedData[PlacedKey] as Dictionary<string, object> : null;
			if (placed != null)
			{
				foreach (KeyValuePair<string, object> item in placed)
				{
					placedFurniture[item.Key] = Convert.ToString(item.Value);
				}
			}

			if (PetHandler != null)
			{
				Dictionary<string, object> cooldowns = loadedData.ContainsKey(PetCooldownsKey) ? loadedData[PetCooldownsKey] as Dictionary<string, object> : null;
				if (cooldowns != null)
				{
					foreach (KeyValuePair<string, object> item in cooldowns)
					{
						PetHandler.PetFeedCooldowns[item.Key] = Convert.ToInt32(item.Value);
					}
				}

				List<object> sadPets = loadedData.ContainsKey(SadPetsKey) ? loadedData[SadPetsKey] as List<object> : null;
				if (sadPets != null)
				{
					foreach (object id in sadPets)
					{
						PetHandler.SadPets.Add(Convert.ToString(id));
					}
				}
			}
		}

		saveData = new SaveFile(new SaveMetaData(SaveDataId, currentSaveVersion));
	}

	private bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			saveData.UpdateInSave(PurchasedKey, new List<string>(purchasedFurniture), false);
			saveData.UpdateInSave(PlacedKey, new Dictionary<string, string>(placedFurniture), false);
			if (PetHandler != null)
			{
				saveData.UpdateInSave(PetCooldownsKey, new Dictionary<string, int>(PetHandler.PetFeedCooldowns), false);
				saveData.UpdateInSave(SadPetsKey, new List<string>(PetHandler.SadPets), false);
			}

			bool wasDirty = saveData.Dirty;
			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
				return true;
			}
		}

		gtLogger.LogWarning("FurnitureManager", "Failed to finalize save data!");
		return false;
	}

	#endregion
}
