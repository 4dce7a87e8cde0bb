using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Manager;
using pellaNo.Objects;

namespace pellaNo.Rendering
{
	/// <summary>
	/// An animated 2D scene built from a "bl2d" data file: a location's backdrop, a character, a
	/// gift box or a scene addition. It holds which piece each customization slot shows
	/// (serializedCustomizations), its markers (child gtMarkers), and is placed on a marker of
	/// another scene through its own "_placement_marker". Drawing is left to the renderer, so the
	/// sprites of a scene are ready as soon as it is initialised.
	/// </summary>
	public class gtFlashScene : MonoBehaviour
	{
		#region Fields

		/// <summary>The scene's bl2d data file.</summary>
		public TextAsset sceneFile;

		/// <summary>What each customization slot shows, by slot.</summary>
		public List<SerializedCust> serializedCustomizations = new List<SerializedCust>();

		/// <summary>Mirror the whole scene horizontally.</summary>
		public bool flipX;

		/// <summary>Keep the sprites loaded (instances made by a character factory are masked
		/// with them).</summary>
		public bool permanentSprites;

		/// <summary>Rebuild the meshes on the next update (set when the language changes).</summary>
		public bool generateMeshesFlag;

		/// <summary>Tint over every sprite (locked selfie characters are greyed).</summary>
		public Color tintColour = Color.white;

		gtFlashSceneData sceneData;
		Canvas uiCanvas;
		readonly List<Predicate<string>> hiddenSprites = new List<Predicate<string>>();

		#endregion

		#region Properties

		/// <summary>True once InitFlashScene has run.</summary>
		public bool Initialized { get; private set; }

		/// <summary>True once the sprites of the current initialisation are loaded.</summary>
		public bool doneLoadingSprites { get; private set; }

		/// <summary>
		/// Raised when the sprites have finished loading; the argument tells whether they loaded
		/// asynchronously.
		/// </summary>
		public event Action<bool> OnSpritesFinishedLoading;

		/// <summary>The canvas that holds the scene's UI elements, or null.</summary>
		public Canvas UICanvas
		{
			get
			{
				if (uiCanvas == null)
				{
					uiCanvas = GetComponentInChildren<Canvas>();
				}

				return uiCanvas;
			}
		}

		#endregion

		#region Setup

		/// <summary>
		/// Initialises the scene from its data with the given slot selections (null keeps the ones
		/// it has), then reports its sprites loaded.
		/// </summary>
		public void InitFlashScene(List<SerializedCust> customizations)
		{
			if (customizations != null)
			{
				serializedCustomizations = customizations;
			}

			CreateMarkers(GetSceneData());

			Initialized = true;
			doneLoadingSprites = true;

			if (OnSpritesFinishedLoading != null)
			{
				OnSpritesFinishedLoading(false);
			}
		}

		/// <summary>
		/// Stops a sprite load in progress. Loads finish within InitFlashScene here, so there is
		/// never one to stop.
		/// </summary>
		public void AbortAsyncLoad()
		{
			doneLoadingSprites = Initialized;
		}

		/// <summary>
		/// The scene's data (slots and customizations), loaded through the game manager's cache on
		/// first use; null when the scene has no data file.
		/// </summary>
		public gtFlashSceneData GetSceneData()
		{
			if (sceneData == null && sceneFile != null && gtGameManager.Instance != null)
			{
				sceneData = gtGameManager.Instance.LoadFlashSceneData(sceneFile);
			}

			return sceneData;
		}

		#endregion

		#region Customizations

		/// <summary>
		/// The stored selection of the named slot, or null when the scene has no such slot.
		/// </summary>
		public SerializedCust GetSlot(string slotName)
		{
			for (int i = 0; i < serializedCustomizations.Count; ++i)
			{
				if (serializedCustomizations[i] != null && serializedCustomizations[i].SlotName == slotName)
				{
					return serializedCustomizations[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Shows the named piece in the named slot. With createSlot, a slot the scene has no
		/// selection entry for yet gets one.
		/// </summary>
		public void SelectCustomization(string customizationName, string slotName, bool createSlot)
		{
			SerializedCust selection = GetSlot(slotName);
			if (selection == null)
			{
				if (!createSlot)
				{
					gtLogger.LogWarning("flash", "Scene {0} has no slot {1}.", gameObject.name, slotName);
					return;
				}

				selection = new SerializedCust();
				selection.SlotName = slotName;
				serializedCustomizations.Add(selection);
			}

			int index = FindCustomizationIndex(slotName, customizationName);
			if (index < 0)
			{
				gtLogger.LogWarning("flash", "Slot {0} of scene {1} has no piece {2}.", slotName, gameObject.name, customizationName);
				return;
			}

			selection.SelectedCust = index + 1;
		}

		/// <summary>
		/// Empties the named slot, unless the slot is mandatory.
		/// </summary>
		public void DeselectCustomization(string slotName)
		{
			SerializedCust selection = GetSlot(slotName);
			if (selection != null && !selection.Manditory)
			{
				selection.SelectedCust = 0;
			}
		}

		/// <summary>
		/// Tints every slot whose colour category is the given one.
		/// </summary>
		public void ColourAllCategories(string colourCategory, Color colour)
		{
			gtFlashSceneData data = GetSceneData();
			for (int i = 0; i < serializedCustomizations.Count; ++i)
			{
				SerializedCust selection = serializedCustomizations[i];
				if (selection == null)
				{
					continue;
				}

				CustomizationSlot slot = data != null ? data.GetSlot(selection.SlotName) : null;
				if (slot != null && slot.ColourCategory == colourCategory)
				{
					selection.SelectedColour = colour;
				}
			}
		}

		/// <summary>
		/// Hides every sprite whose name matches (party sprites of a location, for example).
		/// </summary>
		public void HideSprite(Predicate<string> spriteNameMatches)
		{
			if (spriteNameMatches != null)
			{
				hiddenSprites.Add(spriteNameMatches);
			}
		}

		int FindCustomizationIndex(string slotName, string customizationName)
		{
			gtFlashSceneData data = GetSceneData();
			CustomizationSlot slot = data != null ? data.GetSlot(slotName) : null;
			if (slot == null)
			{
				return -1;
			}

			for (int i = 0; i < slot.customizations.Count; ++i)
			{
				if (slot.customizations[i] != null && slot.customizations[i].name == customizationName)
				{
					return i;
				}
			}

			return -1;
		}

		#endregion

		#region Markers

		/// <summary>
		/// Gives the scene a child object for each marker of its data that it lacks: tagged
		/// "Marker", carrying a gtMarker with the marker's scale and sorting, at its place.
		/// </summary>
		void CreateMarkers(gtFlashSceneData data)
		{
			if (data == null)
			{
				return;
			}

			for (int i = 0; i < data.markers.Count; ++i)
			{
				gtFlashSceneData.MarkerData markerData = data.markers[i];
				if (FindMarkerByName(markerData.name) != null)
				{
					continue;
				}

				GameObject markerObject = new GameObject(markerData.name);
				markerObject.tag = "Marker";
				markerObject.transform.SetParent(transform, false);
				markerObject.transform.localPosition = markerData.position;
				gtMarker marker = markerObject.AddComponent<gtMarker>();
				marker.markerScale = markerData.scale;
				marker.sortingLayer = markerData.sortingLayer;
				marker.sortOrder = markerData.sortOrder;
			}
		}

		/// <summary>
		/// The scene's marker of that name (searched through its children), or null.
		/// </summary>
		public gtMarker FindMarkerByName(string markerName)
		{
			gtMarker[] markers = GetComponentsInChildren<gtMarker>();
			for (int i = 0; i < markers.Length; ++i)
			{
				if (markers[i] != null && markers[i].gameObject.name == markerName)
				{
					return markers[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Places the scene on a marker of another scene: it becomes the marker's child and is moved
		/// so that its own placement marker (if any) lies on the target. With useMarkerSorting it
		/// takes the target's sorting order (plus sortOrderOffset); with useMarkerScale its scale (a
		/// mirrored marker mirrors the scene); with useMarkerColour its tint.
		/// </summary>
		public void AttachToMarker(gtMarker target, gtMarker placementMarker, bool useMarkerSorting = false, int sortOrderOffset = 0, bool useMarkerScale = true, bool useMarkerColour = true)
		{
			if (target == null)
			{
				gtLogger.LogWarning("flash", "Cannot attach scene {0} to a missing marker.", gameObject.name);
				return;
			}

			transform.SetParent(target.transform, false);
			transform.localPosition = Vector3.zero;

			if (useMarkerScale)
			{
				transform.localScale = target.MarkerScale;
			}

			if (placementMarker != null && placementMarker.GetParentFlashScene() == this)
			{
				transform.position = transform.position - (placementMarker.transform.position - transform.position);
			}

			if (useMarkerColour)
			{
				tintColour = target.markerColour;
			}

			if (useMarkerSorting)
			{
				Canvas canvas = UICanvas;
				if (canvas != null)
				{
					canvas.sortingLayerName = target.sortingLayer;
					canvas.sortingOrder = target.sortOrder + sortOrderOffset;
				}
			}
		}

		#endregion
	}
}
