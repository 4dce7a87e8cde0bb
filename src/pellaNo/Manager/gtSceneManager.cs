using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Utilities;

namespace pellaNo.Manager
{
	/// <summary>
	/// Knows the game's locations (with their entrances, from the entrances file) and moves the
	/// player between them. A transition fades out (components get OnPreSceneChange), loads the
	/// location's Unity scene, initialises the scene's gtLocation and main flash scene, puts a
	/// navigation button on each marker with entrances, lets every component react
	/// (OnPostSceneChange, before the scene's objects start), waits for the
	/// flash scenes' sprites, then fades in (OnPreFadeIn, OnPostFadeIn) and reports the change done.
	/// </summary>
	public class gtSceneManager : gtStaticComponent<gtSceneManager>
	{
		#region Types

		/// <summary>Where the current transition stands (InScene when there is none).</summary>
		public enum TransitionType
		{
			InScene,
			FadeOut,
			Loading
		}

		#endregion

		#region Fields

		/// <summary>Every location of the game.</summary>
		public gtLocationData[] scenesInBuild = new gtLocationData[0];

		/// <summary>Location id the game starts in (the saved location replaces it).</summary>
		[SerializeField]
		protected string defaultSceneName = string.Empty;

		/// <summary>Location id of the character creation scene.</summary>
		[SerializeField]
		protected string playerSelectSceneName = "PlayerSelect";

		/// <summary>Unity scene shown while the game loads (and after a restart).</summary>
		[SerializeField]
		protected string loadSceneName = "Loading";

		/// <summary>
		/// The locations' entrances, a row each: location, marker, entrance id, target, button
		/// text, appearance, cash, gems, energy, minimum level, unlock variable, link; row 0 is the
		/// header.
		/// </summary>
		[SerializeField]
		protected TextAsset entrancesCSV;

		/// <summary>The map button placed on each marker of a location that has entrances.</summary>
		[SerializeField]
		protected gtNavigationButton navigationButtonPrefab;

		/// <summary>Seconds of each fade of a transition.</summary>
		[SerializeField]
		protected float transitionDuration = 0.5f;

		TransitionType transitionStage = TransitionType.Loading;
		bool isChangingScenes;
		bool isFlashScenesFinishedLoading = true;

		/// <summary>The location whose scene is loading, until its location is initialised.</summary>
		gtLocationData loadingSceneData;

		#endregion

		#region Events

		/// <summary>Raised once the flash scenes of a newly loaded location have their sprites.</summary>
		public event Action OnFlashScenesFinishedLoading;

		/// <summary>Raised when a transition has finished fading in.</summary>
		public event Action OnScenesFinishedChanging;

		#endregion

		#region Properties

		public TransitionType TransitionStage
		{
			get { return transitionStage; }
		}

		public bool IsChangingScenes
		{
			get { return isChangingScenes; }
		}

		public bool IsFlashScenesFinishedLoading
		{
			get { return isFlashScenesFinishedLoading; }
		}

		public float TransitionDuration
		{
			get { return transitionDuration; }
		}

		#endregion

		#region Locations

		protected override void OnAwake()
		{
			base.OnAwake();
			ParseEntrancesCSV();
		}

		/// <summary>
		/// Puts each entrance of the entrances file in its location's list, under its marker.
		/// </summary>
		void ParseEntrancesCSV()
		{
			if (!entrancesCSV)
			{
				gtLogger.LogError("scenes", "No entrances file attached to the scene manager.");
				return;
			}

			// An asset bundle copy of the file wins over the one set in the inspector.
			TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>(entrancesCSV.name);
			if (!csv)
			{
				csv = entrancesCSV;
			}

			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(csv);
			for (int i = 1; i < rows.Count; ++i)
			{
				List<string> row = rows[i];
				gtLocationData location = GetLocationDataFromLocationId(row[0]);
				if (location == null || row.Count < 12)
				{
					gtLogger.LogWarning("scenes", "Entrances row {0} is short or names no known location.", i + 1);
					continue;
				}

				gtEntranceData entrance = new gtEntranceData();
				entrance.locationId = row[2];
				entrance.targetLocation = row[3];
				entrance.buttonText = row[4];
				entrance.buttonAppearance = (gtEntranceData.EntranceButtonTypes)Enum.Parse(typeof(gtEntranceData.EntranceButtonTypes), row[5]);
				entrance.softCost = int.Parse(row[6]);
				entrance.hardCost = int.Parse(row[7]);
				entrance.engeryCost = int.Parse(row[8]);
				entrance.minLevel = int.Parse(row[9]);
				entrance.unlockVariable = row[10];
				entrance.androidLink = row[11];
				entrance.wardrobeLink = row[11];

				if (!location.LocationMarkersList.ContainsKey(row[1]))
				{
					location.LocationMarkersList[row[1]] = new List<gtEntranceData>();
				}
				location.LocationMarkersList[row[1]].Add(entrance);
			}
		}

		public gtLocationData[] GetScenesInBuild()
		{
			return scenesInBuild;
		}

		/// <summary>
		/// The location with that id, or null.
		/// </summary>
		public gtLocationData GetLocationDataFromLocationId(string locationId)
		{
			if (string.IsNullOrEmpty(locationId) || scenesInBuild == null)
			{
				return null;
			}

			for (int i = 0; i < scenesInBuild.Length; ++i)
			{
				if (scenesInBuild[i] != null && scenesInBuild[i].UniqueId == locationId)
				{
					return scenesInBuild[i];
				}
			}

			return null;
		}

		/// <summary>
		/// The location the game starts in: the default (or saved) one, else the first location
		/// that is not a UI screen.
		/// </summary>
		public gtLocationData GetDefaultScene()
		{
			gtLocationData location = GetLocationDataFromLocationId(defaultSceneName);
			if (location != null)
			{
				return location;
			}

			if (scenesInBuild != null)
			{
				for (int i = 0; i < scenesInBuild.Length; ++i)
				{
					if (scenesInBuild[i] != null && !scenesInBuild[i].isUIScreen)
					{
						return scenesInBuild[i];
					}
				}
			}

			gtLogger.LogError("scenes", "No default location: \"{0}\" is not a known location.", defaultSceneName);
			return null;
		}

		public gtLocationData GetPlayerSelectScene()
		{
			return GetLocationDataFromLocationId(playerSelectSceneName);
		}

		/// <summary>
		/// The Unity scene of the loading screen.
		/// </summary>
		public string GetLoadScene()
		{
			return loadSceneName;
		}

		/// <summary>
		/// Tells the navigation buttons of the scene to recheck their entrances; the game's scene
		/// manager keeps the buttons.
		/// </summary>
		public virtual void RefreshAllEntrancesInScene() { }

		#endregion

		#region Transitions

		/// <summary>
		/// Moves to the location, showing transitionText while it loads. Ignored while another
		/// transition runs.
		/// </summary>
		public void StartSceneTransition(gtLocationData sceneData, string transitionText = "")
		{
			if (sceneData == null)
			{
				gtLogger.LogError("scenes", "Cannot change to a missing location.");
				return;
			}

			if (isChangingScenes)
			{
				gtLogger.LogWarning("scenes", "Already changing scenes; {0} ignored.", sceneData.UniqueId);
				return;
			}

			BeginSceneTransition(sceneData, transitionText);
		}

		/// <summary>
		/// Moves to the location with that id.
		/// </summary>
		public void StartSceneTransition(string locationId, string transitionText = "")
		{
			gtLocationData sceneData = GetLocationDataFromLocationId(locationId);
			if (sceneData == null)
			{
				gtLogger.LogError("scenes", "No location \"{0}\" to change to.", locationId);
				return;
			}

			StartSceneTransition(sceneData, transitionText);
		}

		/// <summary>
		/// Loads the current location again.
		/// </summary>
		public void ReloadScene()
		{
			gtLocation location = gtLocation.CurrentLocation;
			if (location == null || location.Data == null)
			{
				StartSceneTransition(GetDefaultScene());
				return;
			}

			StartSceneTransition(location.Data);
		}

		protected virtual void BeginSceneTransition(gtLocationData sceneData, string transitionText = "")
		{
			isChangingScenes = true;
			transitionStage = TransitionType.FadeOut;
			StartCoroutine(RunSceneTransition(sceneData, transitionText));
		}

		/// <summary>
		/// Runs once the new scene is loaded and its location initialised: every component's
		/// OnPostSceneChange.
		/// </summary>
		protected virtual void PostSceneChange(gtLocationData sceneData)
		{
			gtGameManager.Instance.PostSceneChange(sceneData);
		}

		IEnumerator RunSceneTransition(gtLocationData sceneData, string transitionText)
		{
			gtLogger.Log("scenes", "Changing to {0}{1}", sceneData.UniqueId, string.IsNullOrEmpty(transitionText) ? string.Empty : " (" + transitionText + ")");

			gtGameManager.Instance.PreSceneChange(sceneData);
			yield return new WaitForSeconds(transitionDuration);

			transitionStage = TransitionType.Loading;
			isFlashScenesFinishedLoading = false;

			gtLocation previous = gtLocation.CurrentLocation;
			if (previous != null)
			{
				gtLocationData previousData = previous.Data;
				if (previousData != null)
				{
					gtLocation.SetPrevLocationData(previousData);
				}
			}

			// The level loads at the end of this frame; OnLevelWasLoaded initialises its location
			// and lets the components react before the scene's objects start.
			loadingSceneData = sceneData;
			Application.LoadLevel(sceneData.SceneName);
			yield return null;

			if (loadingSceneData != null)
			{
				FinishLoadingScene();
			}

			while (!AreFlashScenesLoaded())
			{
				yield return null;
			}

			isFlashScenesFinishedLoading = true;
			if (OnFlashScenesFinishedLoading != null)
			{
				OnFlashScenesFinishedLoading();
			}

			gtGameManager.Instance.PreFadeIn(sceneData);
			yield return new WaitForSeconds(transitionDuration);

			transitionStage = TransitionType.InScene;
			isChangingScenes = false;

			gtGameManager.Instance.PostFadeIn(sceneData);

			if (OnScenesFinishedChanging != null)
			{
				OnScenesFinishedChanging();
			}
		}

		void OnLevelWasLoaded(int level)
		{
			if (loadingSceneData != null)
			{
				FinishLoadingScene();
			}
		}

		/// <summary>
		/// Initialises the loaded scene's location, then runs PostSceneChange.
		/// </summary>
		void FinishLoadingScene()
		{
			gtLocationData sceneData = loadingSceneData;
			InitLocation(sceneData);
			PostSceneChange(sceneData);
		}

		/// <summary>
		/// Gives the loaded scene's location its data and readies its main flash scene.
		/// </summary>
		void InitLocation(gtLocationData sceneData)
		{
			loadingSceneData = null;

			gtLocation location = gtLocation.CurrentLocation;
			if (location == null)
			{
				gtLogger.LogWarning("scenes", "Scene {0} has no location object.", sceneData.SceneName);
				return;
			}

			location.Init(sceneData);
			if (location.mainScene != null && !location.mainScene.Initialized)
			{
				location.mainScene.InitFlashScene(null);
			}

			PlaceNavigationButtons(location, sceneData);
		}

		/// <summary>
		/// Puts a navigation button on each marker of the location's main scene that the location
		/// lists entrances for (the button reads them from its marker).
		/// </summary>
		void PlaceNavigationButtons(gtLocation location, gtLocationData sceneData)
		{
			if (location.mainScene == null || navigationButtonPrefab == null)
			{
				return;
			}

			foreach (string markerName in sceneData.LocationMarkersList.Keys)
			{
				gtMarker marker = location.mainScene.FindMarkerByName(markerName);
				if (marker == null)
				{
					gtLogger.LogWarning("scenes", "Location {0} has entrances on marker {1}, which its scene lacks.", sceneData.UniqueId, markerName);
					continue;
				}

				if (marker.GetComponentInChildren<gtNavigationButton>() == null)
				{
					gtNavigationButton button = Instantiate(navigationButtonPrefab);
					button.name = markerName;
					button.transform.SetParent(marker.transform, false);
				}
			}
		}

		static bool AreFlashScenesLoaded()
		{
			gtFlashScene[] flashScenes = FindObjectsOfType<gtFlashScene>();
			for (int i = 0; i < flashScenes.Length; ++i)
			{
				if (flashScenes[i] != null && flashScenes[i].Initialized && !flashScenes[i].doneLoadingSprites)
				{
					return false;
				}
			}

			return true;
		}

		#endregion
	}
}
