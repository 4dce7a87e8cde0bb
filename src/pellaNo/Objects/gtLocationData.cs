using System;
using System.Collections.Generic;

namespace pellaNo.Objects
{
	/// <summary>
	/// One location of the game (a scene the player can be in, or a UI screen treated as one): its
	/// ids and names, its neighbours for path finding, the entrances on each of its markers, and
	/// what the location does on arrival (music category, task category, who may appear).
	/// </summary>
	[Serializable]
	public class gtLocationData
	{
		/// <summary>
		/// Whether the party sprites of the location's flash scene are shown: always, never, or
		/// only while a project runs there.
		/// </summary>
		public enum PartyPeopleVisibility
		{
			Visible,
			Hidden,
			ProjectOnly
		}

		public gtLocationData(string uniqueId, string sceneName, string userFacingSceneName, bool isUIScreen)
		{
			UniqueId = uniqueId;
			SceneName = sceneName;
			UserFacingSceneName = userFacingSceneName;
			this.isUIScreen = isUIScreen;
			assetFileName = sceneName;
		}

		/// <summary>Location id, used by saves, quests, entrances and projects.</summary>
		[field: UnityEngine.SerializeField]
		public string UniqueId { get; private set; }

		/// <summary>Name of the Unity scene loaded for the location.</summary>
		[field: UnityEngine.SerializeField]
		public string SceneName { get; private set; }

		/// <summary>Name shown to the player.</summary>
		[field: UnityEngine.SerializeField]
		public string UserFacingSceneName { get; private set; }

		/// <summary>Name of the scene's asset file (what scene lists, e.g. hidden-in lists, name).</summary>
		public string assetFileName;

		/// <summary>A UI screen (customization, player select...) rather than a place: never saved
		/// as the player's location and left out of path finding.</summary>
		public bool isUIScreen;

		/// <summary>NPCs placed here may be random social NPCs.</summary>
		public bool isSocial;

		/// <summary>Highest fame of the random NPCs placed here.</summary>
		public double maxFame;

		public string label = string.Empty;

		/// <summary>Text shown while travelling to the location.</summary>
		public string text = string.Empty;

		/// <summary>Background music category.</summary>
		public string soundCatagory = string.Empty;

		/// <summary>Task category run while the player is here.</summary>
		public string taskCatagory = string.Empty;

		public PartyPeopleVisibility partyPeopleVisibility = PartyPeopleVisibility.Visible;

		/// <summary>Ids of the locations reachable from here.</summary>
		public List<string> Adjacent = new List<string>();

		/// <summary>The entrances on each marker of the location's scene, by marker name.</summary>
		public Dictionary<string, List<gtEntranceData>> LocationMarkersList = new Dictionary<string, List<gtEntranceData>>();

		/// <summary>Path finding: hops from the current location (int.MaxValue = not reached).</summary>
		public int distance = int.MaxValue;

		/// <summary>Path finding: the location this one is reached from on the way from the current one.</summary>
		public string parent;
	}
}
