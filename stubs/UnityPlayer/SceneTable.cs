// Stand-in for the game's Unity scenes, which are not written: when the game loads a scene, the engine's
// player (Application.SceneLoader) builds only what the scene's root would hold, as a blank placeholder
// carrying the game's component for it. A location gets a Location with a blank gtFlashScene as its main
// scene (its scene file, Resources/Scenes/<scene>, set as the editor sets it) and the scene's cameras; a
// screen scene also gets its screen. What the root then finds or creates is the game's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Rendering;

namespace UnityPlayer
{
	internal static class SceneTable
	{
		/// <summary>The boot scene's loading screen, also loaded again by a restart.</summary>
		public const string LoadingScene = "Loading";

		/// <summary>The marker of a location where the player's character (AvatarController) stands.</summary>
		const string AvatarMarker = "_character_marker";

		/// <summary>The marker of a location where an NPC (CharacterFactory) stands.</summary>
		const string NpcMarker = "npc_0_marker";

		/// <summary>The start of the markers of a group gig's scene where krew members (PlacedCharacter) stand.</summary>
		const string MemberMarkerPrefix = "member_";

		/// <summary>Scene name to the screen its root carries; any other scene is a location.</summary>
		static readonly Dictionary<string, Type> Screens = new Dictionary<string, Type>
		{
			{ LoadingScene, typeof(LoadScene) },
			{ "PlayerSelect", typeof(AvatarSelecter) },
			{ "Customization", typeof(CustScreen) },
			{ "Selfie", typeof(SelfieCustScreen) },
			{ "Feed", typeof(FeedUI) },
			{ "AirTravel", typeof(AirTravel) },
		};

		/// <summary>
		/// Builds the roots of the named scene (Application.SceneLoader): each is built inactive, its
		/// serialized fields filled, then activated, which wakes it.
		/// </summary>
		public static void Build(string sceneName)
		{
			List<GameObject> roots = new List<GameObject>();
			Type screen;
			Screens.TryGetValue(sceneName, out screen);

			if (screen != typeof(LoadScene))
			{
				GameObject locationObject = new GameObject("Location");
				locationObject.SetActive(false);
				Location location = locationObject.AddComponent<Location>();
				SceneObjects.FillSerializedFields(location);
				if (screen == null)
				{
					GameObject mainScene = new GameObject(sceneName);
					mainScene.transform.SetParent(locationObject.transform, false);
					location.mainScene = mainScene.AddComponent<gtFlashScene>();
					SceneObjects.FillSerializedFields(location.mainScene);
					location.mainScene.sceneFile = Resources.Load<TextAsset>("Scenes/" + sceneName);
					roots.AddRange(new[] { new GameObject("Main Camera", typeof(Camera), typeof(SceneCamera)) { tag = "MainCamera" }, new GameObject("HUD Camera", typeof(Camera), typeof(HUDCamera)) });
					// The player's own character stands on the scene's character marker (where the
					// scene file puts it).
					GameObject avatarMarker = new GameObject(AvatarMarker);
					avatarMarker.transform.SetParent(mainScene.transform, false);
					pellaNo.Objects.gtMarker marker = avatarMarker.AddComponent<pellaNo.Objects.gtMarker>();
					gtFlashSceneData.MarkerData place = location.mainScene.sceneFile != null
						? new gtFlashSceneData(location.mainScene.sceneFile).markers.Find(m => m.name == AvatarMarker) : null;
					if (place != null)
					{
						avatarMarker.transform.localPosition = place.position;
						marker.markerScale = place.scale;
						marker.sortingLayer = place.sortingLayer;
						marker.sortOrder = place.sortOrder;
					}
					SceneObjects.FillSerializedFields(avatarMarker.AddComponent<AvatarController>());
					// The scene's NPC stands on its NPC marker, where the editor put a character factory.
					GameObject npcMarker = new GameObject(NpcMarker);
					npcMarker.transform.SetParent(mainScene.transform, false);
					npcMarker.AddComponent<pellaNo.Objects.gtMarker>();
					SceneObjects.FillSerializedFields(npcMarker.AddComponent<CharacterFactory>());
					// A group gig's scene has a placed character on each krew member's marker
					// (member_<n>_marker in its scene file), where the members stand.
					if (location.mainScene.sceneFile != null)
					{
						foreach (gtFlashSceneData.MarkerData member in new gtFlashSceneData(location.mainScene.sceneFile).markers.FindAll(m => m.name.StartsWith(MemberMarkerPrefix)))
						{
							GameObject memberMarker = new GameObject(member.name);
							memberMarker.transform.SetParent(mainScene.transform, false);
							memberMarker.transform.localPosition = member.position;
							memberMarker.AddComponent<pellaNo.Objects.gtMarker>().markerScale = member.scale;
							memberMarker.AddComponent<PlacedCharacter>();
						}
					}
					// The button spots the editor put in some scenes (where their scene file has their
					// marker): adding a date, adding a costar to the scene's project.
					foreach (var spot in new[] { ("add_date_marker", typeof(AddDateButtonPlacer)), ("add_costar_marker", typeof(AddCostarButtonPlacer)) })
					{
						gtFlashSceneData.MarkerData at = location.mainScene.sceneFile != null
							? new gtFlashSceneData(location.mainScene.sceneFile).markers.Find(m => m.name == spot.Item1) : null;
						if (at != null)
						{
							GameObject spotObject = new GameObject(spot.Item1, typeof(pellaNo.Objects.gtMarker), spot.Item2);
							spotObject.transform.SetParent(mainScene.transform, false);
							spotObject.transform.localPosition = at.position;
						}
					}
				}
				else if (screen == typeof(CustScreen) || screen == typeof(SelfieCustScreen))
				{
					// Both draw the player's character: the player's avatar stands in the scene, as at a location.
					GameObject avatarMarker = new GameObject(AvatarMarker, typeof(pellaNo.Objects.gtMarker));
					avatarMarker.transform.SetParent(locationObject.transform, false);
					SceneObjects.FillSerializedFields(avatarMarker.AddComponent<AvatarController>());
				}
				// The scene's UI nodes, where the UI manager loads the HUDs and canvas screens.
				new GameObject(UIPrefabs.HudNode).transform.SetParent(locationObject.transform, false);
				new GameObject(UIPrefabs.ScreenNode).transform.SetParent(locationObject.transform, false);
				roots.Add(locationObject);
			}

			if (screen != null)
			{
				// A screen is UI: its root is a canvas, as the scene's is.
				GameObject screenObject = new GameObject(screen.Name, typeof(RectTransform), typeof(Canvas));
				screenObject.SetActive(false);
				pellaNo.UI.gtCanvas canvas = screenObject.AddComponent<pellaNo.UI.gtCanvas>();
				MonoBehaviour script = (MonoBehaviour)screenObject.AddComponent(screen);
				if (script is CustScreen)
				{
					CustomizationScene.Build((CustScreen)script);
				}
				if (script is SelfieCustScreen)
				{
					SelfieScene.Build((SelfieCustScreen)script, canvas);
				}
				UIPrefabs.UseOwnCanvas(script, canvas);
				UIPrefabs.MakeLayoutRows(script);
				SceneObjects.FillUIFields(script);
				UIPrefabs.WireLists(script);
				StandInPlayer.AssignDataFiles(script);
				if (script is FeedUI)
				{
					// The feed's list is 1000 high: the posts that fit show at once.
					((gtScrollRect)SceneObjects.GetField(script, "feedScroller")).GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 1000f);
				}
				if (screen == typeof(AvatarSelecter))
				{
					// The player select scene's buttons stand beside its avatar selecter.
					screenObject.AddComponent<PlayerSelectUI>();
				}
				roots.Add(screenObject);
			}

			foreach (GameObject root in roots)
			{
				root.SetActive(true);
			}
		}
	}
}
