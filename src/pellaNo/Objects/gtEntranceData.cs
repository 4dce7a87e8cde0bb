using System;

namespace pellaNo.Objects
{
	/// <summary>
	/// One way out of a location, shown on a navigation button: where it leads (a location id, or
	/// "Link" / "Wardrobe" for the special entrances), what it costs, from which level it opens,
	/// and how its button looks.
	/// </summary>
	[Serializable]
	public class gtEntranceData
	{
		public enum EntranceButtonTypes
		{
			DEFAULT,
			LOCKED,
			DATE,
			PROJECT,
			AIR_TRAVEL
		}

		/// <summary>Id of the entrance itself (logged with its travel costs).</summary>
		public string locationId = string.Empty;

		/// <summary>Location id the entrance leads to, or "Link" / "Wardrobe".</summary>
		public string targetLocation = string.Empty;

		public string buttonText = string.Empty;

		public EntranceButtonTypes buttonAppearance = EntranceButtonTypes.DEFAULT;

		public int softCost;

		public int hardCost;

		public int engeryCost;

		public int minLevel;

		/// <summary>Url a "Link" entrance opens.</summary>
		public string androidLink = string.Empty;

		/// <summary>What a "Wardrobe" entrance opens the customization screen with.</summary>
		public string wardrobeLink = string.Empty;

		/// <summary>Variable that must be 1 for the entrance to open (empty: no such lock).</summary>
		public string unlockVariable = string.Empty;

		public bool isAvailable = true;

		public bool isLocked;

		public bool isNotVarLocked = true;
	}
}
