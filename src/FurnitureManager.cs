using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// Home furniture: which pieces the player bought, which is placed on each furniture node of the
/// home scene, previews while choosing, and the furniture objects loaded so far (by furniture id).
/// It also owns the pets (PetHandler, built from the pets table).
/// </summary>
public class FurnitureManager : gtComponent
{
	/// <summary>The pets table (pets.csv).</summary>
	[SerializeField]
	private TextAsset petsCsv = null;

	private PetHandler petHandler;

	private readonly Dictionary<string, GameObject> loadedFurniture = new Dictionary<string, GameObject>();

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

	public bool IsFurniturePurchased(string furnitureId)
	{
		throw new NotImplementedException();
	}

	public void PurchaseFurniture(string furnitureId)
	{
		throw new NotImplementedException();
	}

	/// <summary>Puts the piece on the current furniture node for good.</summary>
	public void PlaceFurniture(FurnitureDef furnitureDef)
	{
		throw new NotImplementedException();
	}

	/// <summary>Shows the piece on the current node while the player is choosing; returns its object.</summary>
	public GameObject PreviewFurniture(FurnitureDef furnitureDef)
	{
		throw new NotImplementedException();
	}

	public void ShowFurnitureOnCurrentNode(FurnitureDef furnitureDef)
	{
		throw new NotImplementedException();
	}

	public void HideFurnitureOnCurrentNode(FurnitureDef furnitureDef)
	{
		throw new NotImplementedException();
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
}
