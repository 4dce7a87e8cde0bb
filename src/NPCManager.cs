using System;
using System.Collections.Generic;
using pellaNo.Objects;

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
		public string GetJobDisplayText(string profession)
		{
			throw new NotImplementedException();
		}
	}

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
		throw new NotImplementedException();
	}

	/// <summary>
	/// The NPCs of the player's NPC krew.
	/// </summary>
	public List<NPC> GetGroupNpcs()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Offers to make up with an NPC the player broke up with.
	/// </summary>
	public void TriggerMakeupPopup(NPC npc)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// A random NPC with at most the given fame (debug commands).
	/// </summary>
	public NPC DebugGetRandomNPC(long maxFame)
	{
		throw new NotImplementedException();
	}
}
