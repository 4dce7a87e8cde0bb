using UnityEngine;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo;
using pellaNo.Utilities;
using System;

/// <summary>
/// One row of the pets CSV. FeedVarName is the variable set to 1 when fed and to 0 when sad.
/// </summary>
public class PetDef
{
	public string Id;
	public string FeedVarName;
	public int FeedCooldown; // in seconds
    public bool IsDog;
}

public class PetHandler
{
	const string HAPPYTRIGGER = "happy";
	const string SADTRIGGER = "sad";

	/// <summary>
	/// Pets whose cooldown has run out leave petFeedCooldowns and join SadPets; feeding moves them
	/// back.
	/// </summary>
	Dictionary<string, PetDef> petDefs;

	//cases
	// pet is happy and stays happy
	// put is sad and stays sad
	// petid exists in both feed cooldown and sad list, cooldown takes precedent
	// petid exists only in cooldowns, put in cooldown.
	// petId exists only in sad pets, put in sad pets
	Dictionary<string, int> petFeedCooldowns;

	public PetHandler(TextAsset petCsv)
	{
		petFeedCooldowns = new Dictionary<string, int>();
		SadPets = new HashSet<string>();
		ParsePetCsv(petCsv);
	}

	public Dictionary<string, int> PetFeedCooldowns
	{
		get
		{ return petFeedCooldowns; }
		set
		{ petFeedCooldowns = value; }
	}

	public HashSet<string> SadPets
	{
		get;
		private set;
	}

	/// <summary>
	/// Call regularly. Expired entries are collected first and removed after the loop, since a
	/// dictionary cannot be changed while it is being enumerated.
	/// </summary>
	public void Update()
	{
		List<string> toRemove = null;
		foreach(KeyValuePair<string, int> item in PetFeedCooldowns)
		{
			// past's cooldown is over
			if(item.Value <= gtTime.SecondsSince1970())
			{
				string cooldownId = item.Key;
				//add to removed list
				if(toRemove == null)
				{
					toRemove = new List<string>();
				}
				toRemove.Add(cooldownId);
				//pet becomes sad
				PetBecameSad(cooldownId);
			}
		}

		if(toRemove != null)
		{
			while(toRemove.Count > 0)
			{
				PetFeedCooldowns.Remove(toRemove[0]);
				toRemove.RemoveAt(0);
			}
		}
	}

	public bool IsFurniturePet(string furnitureId)
	{
		return petDefs.ContainsKey(furnitureId);
	}

	public bool IsPetDog(string furnitureId)
    {
        // Checks membership first, so an unknown id returns false instead of throwing.
        return IsFurniturePet(furnitureId) && petDefs[furnitureId].IsDog;
    }

	public void SetupPet(string petId, FoodBowl foodBowlPrefab, bool feed = false)
	{
		//find pet
		var pet = GetPetObj(petId);
		if(pet != null)
		{
			gtCharacterAnimator ca = pet.GetComponent<gtCharacterAnimator>();
			if(ca != null)
			{
				// Turns off the character animator so the Animator triggers used for happy and sad
				// take effect.
				ca.enabled = false;
			}
		}
		// Looks for the _feed_taskmarker child when the pet object exists.
		Transform markerTransform = pet != null ? pet.transform.FindChild("_feed_taskmarker") : null;
		gtMarker taskMarker = markerTransform != null ? markerTransform.GetComponent<gtMarker>() : null;
		
		//make foodbowl and initalize it - model will appear on the taskMarker screen position.
		if(taskMarker != null)
		{
			CreateFoodBowl(taskMarker, foodBowlPrefab, pet);
		}

		if(feed)
		{
			FeedPet(petId);
		}

		// pet is sad already and needs to be shown as sad when ur first playing the finnish-up with the null state, make them sad
		if(SadPets.Contains(petId))
		{
			PetBecameSad(petId);
		}
	}

	public void FeedPet(string petId)
	{
		if(!petDefs.ContainsKey(petId))
		{
			gtLogger.LogError("pets", "Tried to feed a pet that does not have a definition in pets.csv");
			return;
		}

		//get mapping to pet (var name)
		PetDef petDef = petDefs[petId];

		//insert cooldown time.
		PetFeedCooldowns[petId] = (int)gtTime.SecondsSince1970() + petDef.FeedCooldown;

		//pet based on cooldown
		PetBecameHappy(petId);
	}

	public void PlayHappyAnim(string petId)
	{
		GameObject petObj = GetPetObj(petId);
		if(petObj != null)
		{
			petObj.GetComponent<Animator>().ResetTrigger(SADTRIGGER);
			petObj.GetComponent<Animator>().SetTrigger(HAPPYTRIGGER);
		}
	}

	public void PlaySadAnim(string petId)
	{
		GameObject petObj = GetPetObj(petId);
		if(petObj != null)
		{
			petObj.GetComponent<Animator>().ResetTrigger(HAPPYTRIGGER);
			petObj.GetComponent<Animator>().SetTrigger(SADTRIGGER);
		}
	}

	public void CreateFoodBowl(gtMarker feedMarker, FoodBowl foodBowlPrefab, GameObject petObj)
	{
		FoodBowl bowl = GameObject.Instantiate(foodBowlPrefab) as FoodBowl;
		bowl.transform.SetParent(feedMarker.transform);
		// Doubles the bowl's scale when 2x assets are in use, to match the double-size art.
		if(!gtScreen.Use2xAssets())
		{
			bowl.transform.localScale = Vector3.one;
		}
		else
		{
			bowl.transform.localScale = new Vector3(2,2,1);
		}
		bowl.transform.localPosition = Vector2.zero;
		bowl.TaskMarker = feedMarker.gameObject;
		bowl.PetObj = petObj;
	}

	private void PetBecameHappy(string petId)
	{
		//no longer sad if they are due to feed
		SadPets.Remove(petId);
		//mark pet as happy
		GameManager.Instance.GetGtComponent<VariableTable>().SetValue(petDefs[petId].FeedVarName, 1);
		//mark pet as happy, graphically
		PlayHappyAnim(petId);
	}

	private void PetBecameSad(string petId)
	{
		SadPets.Add(petId);
		//mark pet as sad
		GameManager.Instance.GetGtComponent<VariableTable>().SetValue(petDefs[petId].FeedVarName, 0);
		//mark pet as sad, graphically
		PlaySadAnim(petId);
	}

	private GameObject GetPetObj(string petId)
	{
		return GameManager.Instance.GetGtComponent<FurnitureManager>().GetFurnitureObj(petId);
	}

	/// <summary>
	/// Prefers a same-named file from the asset bundle over the inspector reference. Row 0 is a
	/// header; empty rows and rows starting with '#' are skipped. Later duplicate ids overwrite
	/// earlier ones.
	/// </summary>
	private void ParsePetCsv(TextAsset petCsv)
	{
		// Try to load the asset bundle version first, fall back to local  version if it doesn't exist
		TextAsset textAsset = petCsv != null ? gtAssetBundleManager.LoadFile< TextAsset >( petCsv.name ) : null;
		if( textAsset != null ) {
			petCsv = textAsset;
		}
		
		if(petCsv == null)
		{
			gtLogger.LogError("Pets", "FurnitureManager is missing a pets csv reference in the inspector.");
			return;
		}
		
		petDefs = new Dictionary<string, PetDef>();
		List<List<string>> defs = gtCSV.GetCSVDataFromTextAsset(petCsv);
		
		// Start off at one to ignore the header row in the csv
		for(int i = 1; i < defs.Count; i++) {
			
			List<string> curRow = defs[i];
			
			if(curRow.Count <= 0) {
				continue;
			}
			
			if(curRow[0].Length > 0 && curRow[0][0] == '#') {
				continue;
			}
			
			PetDef petDef = new PetDef();
			int j = 0;
			petDef.Id				= curRow[j++];
			petDef.FeedVarName 		= curRow[j++];
			// Throws if the cooldown is not an integer, and the indexing throws on rows with fewer
			// than three fields.
			petDef.FeedCooldown 	= Convert.ToInt32(curRow[j++]);
            petDef.IsDog			= false;
            // A missing or unparsable IsDog logs a warning; TryParse leaves it false in both
            // cases.
            if(curRow.Count <= j || !bool.TryParse(curRow[j++], out petDef.IsDog)) {
                gtLogger.LogWarning("Pets", "Pets CSV missing \"IsDog\" field. Defaulting to false.");
            }
			petDefs[petDef.Id] = petDef;
		}
	}
}
