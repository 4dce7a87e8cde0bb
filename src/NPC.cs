using System;
using pellaNo;
using pellaNo.Rendering;

/// <summary>
/// A non-player character: who they are (name, sex, profession, fame, home, look), where they
/// stand with the player (contact type, relationship level, points and status) and whether they
/// are currently placed in a scene.
/// </summary>
public class NPC
{
	/// <summary>
	/// Values of RelationshipStatus.
	/// </summary>
	public static class Relationship
	{
		/// <summary>Not seeing anyone (also after a confirmed breakup).</summary>
		public const int SINGLE = 0;
	}

	/// <summary>The relationship types a chat outcome (set_relationship_type) or a command sets.</summary>
	public const string PROFESSIONAL = "professional";
	public const string NON_PROFESSIONAL = "non_professional";

	/// <summary>A date pushes the next breakup call this far out (seconds; 36 hours).</summary>
	const int BreakupDelay = 129600;

	/// <summary>Relationship points a level needs: this many times the level reached next.</summary>
	const int PointsPerLevel = 10;

	#region Identity

	public string UniqueId { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }

	/// <summary>The name shown for the NPC.</summary>
	public string Name { get; set; }

	public Player.SexType Sex { get; set; }
	public string PrefabName { get; set; }
	public string Profession { get; set; }
	public string Industry { get; set; }
	public double Fame { get; set; }
	public string HomeLocationId { get; set; }
	public string GroupName { get; set; }
	public bool IsInNpcGroup { get; set; }
	public bool isKnowable { get; set; }
	public bool isVip { get; set; }

	/// <summary>Whether this NPC stands for one of the player's real (social) friends.</summary>
	public bool isRealFriend { get; set; }

	/// <summary>The NPC's look, once a customization handler has been made for it.</summary>
	public CustomizationHandler Customizations { get; set; }

	#endregion

	#region Relationship

	public int RelationshipLevel { get; set; }
	public float RelationshipPoints { get; set; }

	/// <summary>The points the current relationship level needs to reach the next.</summary>
	public float RelationshipPointsTillLevel
	{
		get { return PointsPerLevel * (RelationshipLevel + 1); }
	}

	/// <summary>PROFESSIONAL, NON_PROFESSIONAL (romantic), or empty while the NPC has no type.</summary>
	public string RelationshipType { get; set; }

	/// <summary>
	/// For a romantic contact: -1 broken up, Relationship.SINGLE, NPCRelationType.Date dating, and
	/// the further values a chat outcome sets.
	/// </summary>
	public int RelationshipStatus { get; set; }

	/// <summary>When (seconds since 1970) this NPC next calls to break up; 0 for never.</summary>
	public int NextBreakup { get; set; }

	/// <summary>Whether the NPC is placed in the current scene.</summary>
	public bool IsInAScene { get; set; }

	/// <summary>
	/// Makes the NPC a "professional" contact (a costar) or a "non_professional" one (a friend or
	/// date).
	/// </summary>
	public void SetRelationshipType(string relationshipType)
	{
		if (relationshipType != PROFESSIONAL && relationshipType != NON_PROFESSIONAL)
		{
			gtLogger.LogWarning("npc", "Unknown relationship type {0} for NPC {1}.", relationshipType, UniqueId);
			return;
		}

		RelationshipType = relationshipType;
	}

	public bool isProfessionalContact()
	{
		return RelationshipType == PROFESSIONAL;
	}

	public bool isRomanticContact()
	{
		return RelationshipType == NON_PROFESSIONAL;
	}

	/// <summary>
	/// A contact the player has met without making them a costar or a date.
	/// </summary>
	public bool isFriendContact()
	{
		return !isProfessionalContact() && !isRomanticContact()
			&& GameManager.Instance.GetGtComponent<NPCManager>().Contacts.Contains(this);
	}

	/// <summary>
	/// Adds relationship points; each time they reach the level's need the relationship levels up,
	/// keeping the points over.
	/// </summary>
	public void IncrementRelationshipPoints(float points)
	{
		RelationshipPoints += points;
		while (RelationshipPoints >= RelationshipPointsTillLevel)
		{
			float over = RelationshipPoints - RelationshipPointsTillLevel;
			RelationshipLevelUp(RelationshipLevel + 1);
			RelationshipPoints = over;
		}

		gtLogger.Log("npc", "{0}: relationship level {1}, {2}/{3} points.", UniqueId, RelationshipLevel, RelationshipPoints, RelationshipPointsTillLevel);
	}

	/// <summary>
	/// Raises the relationship to the given level, from no points.
	/// </summary>
	public void RelationshipLevelUp(int newLevel)
	{
		RelationshipLevel = newLevel;
		RelationshipPoints = 0f;
		gtLogger.Log("npc", "{0}: relationship level up to {1}.", UniqueId, newLevel);
	}

	/// <summary>
	/// The player finished a project (a date) this NPC was waiting on: a date partner calls to break
	/// up some time after, unless a breakup call is already due.
	/// </summary>
	public void CompleteProjectWithPlayer(pellaNo.Manager.gtProjectManager.ProjectInstance projectInstance)
	{
		if (projectInstance != null && projectInstance.IsDate && isRomanticContact() && RelationshipStatus == NPCRelationType.Date && NextBreakup == 0)
		{
			NextBreakup = (int)gtTime.SecondsSince1970() + BreakupDelay;
		}
	}

	#endregion

	#region Placement

	/// <summary>The character factory that placed this NPC in the current scene.</summary>
	CharacterFactory factory;

	/// <summary>
	/// Remembers the character factory that placed this NPC in the scene.
	/// </summary>
	public void RegisterFactory(CharacterFactory factory)
	{
		this.factory = factory;
	}

	/// <summary>
	/// Makes (or refreshes) the NPC's customization handler for its character in the given flash
	/// scene, dressing it in its look.
	/// </summary>
	public CustomizationHandler GetCustomizationHandler(gtFlashScene flashScene)
	{
		if (Customizations == null)
		{
			Customizations = new CustomizationHandler(flashScene, Sex, this);
		}
		else
		{
			Customizations.FlashScene = flashScene;
			Customizations.SetCustomizations();
		}

		return Customizations;
	}

	/// <summary>
	/// The NPC's details as text for the debug display over its character.
	/// </summary>
	public string NPCToStringFormat()
	{
		return string.Format("{0} ({1} {2})\n{3}, {4}\nfame: {5}\nrelationship: level {6}, {7}/{8} points, status {9}",
			UniqueId, FirstName, LastName, Profession, Industry, Fame,
			RelationshipLevel, RelationshipPoints, RelationshipPointsTillLevel, RelationshipStatus);
	}

	#endregion
}
