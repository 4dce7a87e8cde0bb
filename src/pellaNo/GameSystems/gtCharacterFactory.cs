using UnityEngine;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.torveLio;

namespace pellaNo.GameSystems
{
	/// <summary>
	/// Sits on a scene marker and places a character there: an instance of DisplayPrefab (a flash
	/// scene), attached to the marker through the character's "_placement_marker" and mirrored when
	/// FlipInX is set. Start initialises the factory (subclasses decide who stands here); the NPC
	/// info debug toggle of the console shows or hides npcDebugDisplay.
	/// </summary>
	public class gtCharacterFactory : MonoBehaviour
	{
		#region Fields

		/// <summary>The character prefab placed on the marker.</summary>
		public GameObject DisplayPrefab;

		/// <summary>Id of the NPC standing here ("player" for the player's avatar).</summary>
		public string NPCUniqueId = string.Empty;

		/// <summary>Mirror the placed character horizontally.</summary>
		public bool FlipInX;

		/// <summary>The placed instance of DisplayPrefab, or null.</summary>
		protected GameObject displayPrefabInstance;

		/// <summary>Log category of the factory's messages.</summary>
		protected string loggingTag = "gtCharacterFactory";

		/// <summary>Debug text over the character (NPC info), shown with the console's NPC info toggle.</summary>
		[SerializeField]
		protected KeyboardText npcDebugDisplay;

		GameObject placedPrefab;

		#endregion

		#region Properties

		/// <summary>Name of the marker the factory sits on.</summary>
		public string MarkerName
		{
			get { return gameObject.name; }
		}

		#endregion

		#region Unity messages

		public virtual void Awake()
		{
			torveLioCommands commands = torveLioCommands.Instance;
			if (commands != null)
			{
				commands.OnNPCInfoToggle += OnNPCInfoDebug;
			}

			if (npcDebugDisplay != null)
			{
				npcDebugDisplay.gameObject.SetActive(false);
			}
		}

		public virtual void Start()
		{
			InitializeFactory();
		}

		public virtual void Update() { }

		public virtual void OnDestroy()
		{
			torveLioCommands commands = torveLioCommands.Instance;
			if (commands != null)
			{
				commands.OnNPCInfoToggle -= OnNPCInfoDebug;
			}
		}

		#endregion

		#region Placement

		/// <summary>
		/// Decides who stands here and places them; the base places DisplayPrefab when one is set.
		/// </summary>
		protected virtual void InitializeFactory()
		{
			if (DisplayPrefab != null)
			{
				PlaceCharacter(false);
			}
		}

		/// <summary>
		/// Places DisplayPrefab on the marker. An instance of the same prefab is kept (and shown)
		/// unless destroyExisting; an instance of another prefab is replaced.
		/// </summary>
		public virtual void PlaceCharacter(bool destroyExisting = false)
		{
			if (displayPrefabInstance != null)
			{
				if (!destroyExisting && placedPrefab == DisplayPrefab)
				{
					displayPrefabInstance.SetActive(true);
					return;
				}

				Destroy(displayPrefabInstance);
				displayPrefabInstance = null;
				placedPrefab = null;
			}

			if (DisplayPrefab == null)
			{
				gtLogger.LogWarning(loggingTag, "No character prefab to place on {0}.", MarkerName);
				return;
			}

			displayPrefabInstance = Instantiate(DisplayPrefab);
			placedPrefab = DisplayPrefab;

			gtFlashScene flashScene = displayPrefabInstance.GetComponent<gtFlashScene>();
			gtMarker marker = GetComponent<gtMarker>();
			if (flashScene != null && marker != null)
			{
				flashScene.AttachToMarker(marker, flashScene.FindMarkerByName("_placement_marker"));
			}
			else
			{
				displayPrefabInstance.transform.SetParent(transform, false);
				displayPrefabInstance.transform.localPosition = Vector3.zero;
			}

			SetCharacterFlip();
		}

		/// <summary>
		/// Removes the placed character and initialises the factory again.
		/// </summary>
		public virtual void SafeRestartFactory()
		{
			if (displayPrefabInstance != null)
			{
				Destroy(displayPrefabInstance);
				displayPrefabInstance = null;
				placedPrefab = null;
			}

			InitializeFactory();
		}

		public GameObject GetDisplayObjectInstance()
		{
			return displayPrefabInstance;
		}

		/// <summary>
		/// Mirrors the placed character when FlipInX is set.
		/// </summary>
		protected void SetCharacterFlip()
		{
			if (displayPrefabInstance == null)
			{
				return;
			}

			gtFlashScene flashScene = displayPrefabInstance.GetComponent<gtFlashScene>();
			if (flashScene != null)
			{
				flashScene.flipX = FlipInX;
			}
		}

		#endregion

		#region Debug

		protected virtual void OnNPCInfoDebug(bool visible)
		{
			if (npcDebugDisplay != null)
			{
				npcDebugDisplay.gameObject.SetActive(visible);
			}
		}

		#endregion
	}
}
