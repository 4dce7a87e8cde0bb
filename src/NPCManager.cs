using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Utilities;

/// <summary>
/// Keeps the game's NPCs: every NPC by id, the ones the player has as contacts, and the ones that
/// stand for the player's social friends. Picks NPCs for scene markers and the NPC krew.
/// </summary>
public class NPCManager : gtComponent
{
	/// <summary>
	/// The display texts of the NPC professions.
	/// </summary>
	public class JobData
	{
		readonly Dictionary<string, string> displayTexts = new Dictionary<string, string>();

		/// <summary>
		/// Reads the professions' display texts: a header row, then profession,display text.
		/// </summary>
		public void Load(TextAsset jobsCsv)
		{
			displayTexts.Clear();
			if (jobsCsv == null)
			{
				gtLogger.LogError("npc", "No NPC jobs data is assigned.");
				return;
			}

			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(jobsCsv);
			for (int i = 1; i < rows.Count; i++)
			{
				if (rows[i].Count >= 2 && !string.IsNullOrEmpty(rows[i][0]))
				{
					displayTexts[rows[i][0]] = rows[i][1];
				}
			}
		}

		/// <summary>The profession's display text; the profession itself when it has none.</summary>
		public string GetJobDisplayText(string profession)
		{
			string text;
			if (!string.IsNullOrEmpty(profession) && displayTexts.TryGetValue(profession, out text))
			{
				return text;
			}

			return profession ?? string.Empty;
		}
	}

	const string SaveBucket = "NPCManager";
	const int SaveVersion = 1;
	const string SaveContacts = "contacts";

	/// <summary>
	/// The NPCs: a header row, then id, first name, last name, sex (girl/boy), prefab, fame, home
	/// location, profession, industry, krew NPC (1/0), knowable (1/0), VIP (1/0).
	/// </summary>
	[SerializeField] private TextAsset npcsCsv;

	/// <summary>The professions' display texts (JobData).</summary>
	[SerializeField] private TextAsset jobsCsv;

	readonly List<NPC> groupNpcs = new List<NPC>();
	SaveFile saveData;

	/// <summary>Raised when an NPC becomes one of the player's contacts.</summary>
	public event Action<NPC> OnContactAdded = delegate { };

	public JobData jobData = new JobData();

	readonly Dictionary<string, NPC> npcsById = new Dictionary<string, NPC>();
	readonly List<NPC> contacts = new List<NPC>();
	readonly List<NPC> friends = new List<NPC>();

	/// <summary>The NPCs the player has met and keeps as contacts.</summary>
	public List<NPC> Contacts
	{
		get { return contacts; }
	}

	/// <summary>The NPCs that stand for the player's social friends.</summary>
	public List<NPC> Friends
	{
		get { return friends; }
	}

	#region Loading and saving

	protected override void OnAwake()
	{
		base.OnAwake();
		LoadNPCs();
		jobData.Load(jobsCsv);
	}

	void LoadNPCs()
	{
		if (npcsCsv == null)
		{
			gtLogger.LogError("npc", "No NPC data is assigned.");
			return;
		}

		List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(npcsCsv);
		for (int i = 1; i < rows.Count; i++)
		{
			List<string> row = rows[i];
			if (row.Count < 12 || string.IsNullOrEmpty(row[0]))
			{
				gtLogger.LogWarning("npc", "NPC line {0} is too short; skipped.", i);
				continue;
			}

			NPC npc = new NPC();
			npc.UniqueId = row[0];
			npc.FirstName = row[1];
			npc.LastName = row[2];
			npc.Name = (row[1] + " " + row[2]).Trim();
			npc.Sex = row[3] == "boy" ? Player.SexType.boy : Player.SexType.girl;
			npc.PrefabName = row[4];
			double fame;
			double.TryParse(row[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fame);
			npc.Fame = fame;
			npc.HomeLocationId = row[6];
			npc.Profession = row[7];
			npc.Industry = row[8];
			npc.isKnowable = row[10] == "1";
			npc.isVip = row[11] == "1";
			npc.GroupName = string.Empty;
			npcsById[npc.UniqueId] = npc;
			if (row[9] == "1")
			{
				groupNpcs.Add(npc);
			}
		}

		gtLogger.Log("npc", "NPC data ready: {0} NPCs.", npcsById.Count);
	}

	/// <summary>
	/// Restores the contacts and their relationships from the save (bucket "NPCManager").
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		SaveGameManager saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loaded = saveManager.GetSaveData(SaveBucket) as Dictionary<string, object>;
		List<object> saved = loaded != null && loaded.ContainsKey(SaveContacts) ? loaded[SaveContacts] as List<object> : null;
		for (int i = 0; saved != null && i < saved.Count; i++)
		{
			Dictionary<string, object> entry = saved[i] as Dictionary<string, object>;
			NPC npc = entry != null ? GetNPCByUniqueId(Convert.ToString(entry["id"])) : null;
			if (npc == null)
			{
				continue;
			}

			npc.RelationshipType = Convert.ToString(entry["type"]);
			npc.RelationshipLevel = Convert.ToInt32(entry["level"]);
			npc.RelationshipPoints = Convert.ToSingle(entry["points"]);
			npc.RelationshipStatus = Convert.ToInt32(entry["status"]);
			npc.NextBreakup = Convert.ToInt32(entry["next_breakup"]);
			if (!contacts.Contains(npc))
			{
				contacts.Add(npc);
			}
		}

		saveData = new SaveFile(new SaveMetaData(SaveBucket, SaveVersion));
		saveData.AddToSave(SaveContacts, new List<object>());
		saveManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		SaveGameManager saveManager = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<SaveGameManager>() : null;
		if (saveManager != null)
		{
			saveManager.OnGameSaveHighestTriggered -= OnSaveTriggered;
		}
	}

	bool OnSaveTriggered(string bucket)
	{
		List<object> saved = new List<object>();
		foreach (NPC npc in contacts)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["id"] = npc.UniqueId;
			entry["type"] = npc.RelationshipType ?? string.Empty;
			entry["level"] = npc.RelationshipLevel;
			entry["points"] = npc.RelationshipPoints;
			entry["status"] = npc.RelationshipStatus;
			entry["next_breakup"] = npc.NextBreakup;
			saved.Add(entry);
		}

		saveData.UpdateInSave(SaveContacts, saved);
		bool wasDirty = saveData.Dirty;
		if (saveData.DoFinalize())
		{
			GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
			return true;
		}

		gtLogger.LogWarning("npc", "Failed to finalize save data!");
		return false;
	}

	#endregion

	/// <summary>
	/// The NPC with this id, or null.
	/// </summary>
	public NPC GetNPCByUniqueId(string uniqueId)
	{
		NPC npc;
		if (!string.IsNullOrEmpty(uniqueId) && npcsById.TryGetValue(uniqueId, out npc))
		{
			return npc;
		}

		return null;
	}

	/// <summary>
	/// The name of the NPC with this id, or an empty string when there is none.
	/// </summary>
	public string GetNPCName(string uniqueId)
	{
		NPC npc = GetNPCByUniqueId(uniqueId);
		if (npc == null)
		{
			gtLogger.LogWarning("npc", "No NPC with id {0} to name.", uniqueId);
			return string.Empty;
		}

		return npc.Name;
	}

	/// <summary>
	/// Makes the NPC one of the player's contacts, once; a null NPC is ignored.
	/// </summary>
	public void AddNPCtoContacts(NPC npc)
	{
		if (npc == null || contacts.Contains(npc))
		{
			return;
		}

		contacts.Add(npc);
		OnContactAdded(npc);
	}

	/// <summary>
	/// Makes (or updates) the NPC that stands for a social friend from the friend's record.
	/// </summary>
	public void AddOrUpdateSocialFriend(Friend friend)
	{
		if (friend == null || string.IsNullOrEmpty(friend.Id))
		{
			return;
		}

		NPC npc = GetNPCByUniqueId(friend.Id);
		if (npc == null)
		{
			npc = new NPC();
			npc.UniqueId = friend.Id;
			npc.isRealFriend = true;
			npc.isKnowable = true;
			npcsById[friend.Id] = npc;
		}

		npc.FirstName = friend.Name;
		npc.Name = friend.Name;
		npc.Sex = friend.Sex;
		npc.PrefabName = friend.Sex == Player.SexType.girl ? "girl" : "boy";
		npc.Fame = friend.Fame;
		npc.GroupName = friend.GroupName;
		if (!friends.Contains(npc))
		{
			friends.Add(npc);
		}
	}

	/// <summary>
	/// Refreshes the friend NPCs after the friends list changed.
	/// </summary>
	public void UpdateSocialFriends()
	{
		SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
		if (socialManager == null)
		{
			return;
		}

		List<string> friendIds = new List<string>();
		foreach (Friend friend in socialManager.Friends)
		{
			AddOrUpdateSocialFriend(friend);
			friendIds.Add(friend.Id);
		}

		foreach (NPC npc in friends.ToArray())
		{
			if (!friendIds.Contains(npc.UniqueId))
			{
				RemoveNPCFriend(npc.UniqueId);
			}
		}
	}

	/// <summary>
	/// Drops a friend NPC; false when it could not be removed.
	/// </summary>
	public bool RemoveNPCFriend(string friendId)
	{
		NPC npc = GetNPCByUniqueId(friendId);
		if (npc != null && !npc.isRealFriend && contacts.Contains(npc))
		{
			// A deleted contact is reset as if the player had never met them.
			contacts.Remove(npc);
			npc.RelationshipType = string.Empty;
			npc.RelationshipLevel = 0;
			npc.RelationshipPoints = 0f;
			npc.RelationshipStatus = NPC.Relationship.SINGLE;
			npc.NextBreakup = 0;
			return true;
		}

		if (npc == null || !npc.isRealFriend)
		{
			gtLogger.LogWarning("npc", "No friend NPC with id {0} to remove.", friendId);
			return false;
		}

		friends.Remove(npc);
		contacts.Remove(npc);
		npcsById.Remove(friendId);
		return true;
	}

	/// <summary>
	/// Picks an NPC for a scene marker, following the marker's rules and the location's fame cap.
	/// </summary>
	public NPC GetRandomNPCUsingRules(string markerName, double maxFame)
	{
		List<NPC> candidates = new List<NPC>();
		List<NPC> anyFame = new List<NPC>();
		foreach (NPC npc in npcsById.Values)
		{
			if (npc.isRealFriend || !npc.isKnowable || npc.IsInAScene)
			{
				continue;
			}

			anyFame.Add(npc);
			if (npc.Fame <= maxFame)
			{
				candidates.Add(npc);
			}
		}

		// Past the location's fame cap only when no NPC under it is free.
		if (candidates.Count == 0)
		{
			candidates = anyFame;
		}

		if (candidates.Count == 0)
		{
			gtLogger.LogError("npc", "No free NPC to place on {0}.", markerName);
			return null;
		}

		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	/// <summary>
	/// The NPCs of the player's NPC krew.
	/// </summary>
	public List<NPC> GetGroupNpcs()
	{
		return new List<NPC>(groupNpcs);
	}

	/// <summary>
	/// Offers to make up with an NPC the player broke up with.
	/// </summary>
	public void TriggerMakeupPopup(NPC npc)
	{
		if (npc == null)
		{
			return;
		}

		int makeupCost = (int)Math.Ceiling(npc.Fame / 10.0);
		GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert("Make Up?",
			string.Format("Make up with {0} {1} for {2} K-Gems?", npc.FirstName, npc.LastName, makeupCost),
			"Yes", "No", AcceptMakeup, null, "popup_generic", npc.UniqueId);
	}

	/// <summary>
	/// The makeup was accepted: the Contacts screen makes up when it is open, else it is done here
	/// as it does it (gems, dating again, the next breakup 36 hours out).
	/// </summary>
	void AcceptMakeup(Alert alert)
	{
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		ContactsScreen screen = uiManager.CurrentUIScreen != null ? uiManager.CurrentUIScreen.GetComponent<ContactsScreen>() : null;
		if (screen != null)
		{
			screen.AcceptMakeup(alert);
			return;
		}

		NPC npc = GetNPCByUniqueId(alert.AdditionalData);
		if (npc == null)
		{
			return;
		}

		int makeupCost = (int)Math.Ceiling(npc.Fame / 10.0);
		if (GameManager.Instance.CheckCost("gems", makeupCost))
		{
			GameManager.Instance.SpendCost("gems", makeupCost);
			npc.RelationshipStatus = NPCRelationType.Date;
			npc.NextBreakup = (int)gtTime.SecondsSince1970() + 129600;
		}
		else
		{
			GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency("gems", makeupCost,
				string.Format("You do not have enough K-Gems to make up with {0} {1}.", npc.FirstName, npc.LastName));
		}
	}

	/// <summary>
	/// A random NPC with at most the given fame (debug commands).
	/// </summary>
	public NPC DebugGetRandomNPC(long maxFame)
	{
		List<NPC> candidates = new List<NPC>();
		foreach (NPC npc in npcsById.Values)
		{
			if (!npc.isRealFriend && npc.Fame <= maxFame && !contacts.Contains(npc))
			{
				candidates.Add(npc);
			}
		}

		return candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : null;
	}
}
