using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;

/// <summary>
/// The game's UI manager: gtUIManager's screens and canvases, plus the notifications when the
/// current screen changes or closes, the "new" callouts on buttons and items, and the HUD toggles.
/// </summary>
public class UIManager : gtUIManager
{
	/// <summary>Raised with the new screen's name when a screen becomes current, null when it shuts down.</summary>
	public event Action<string> OnUIScreenChanged = delegate { };

	/// <summary>Raised with the screen's name when the current screen shuts down.</summary>
	public event Action<string> OnUIScreenClosed = delegate { };

	/// <summary>Callout keys (screen names, item and category ids) whose callout is showing.</summary>
	readonly HashSet<string> visibleCallouts = new HashSet<string>();

	/// <summary>The scene screen a canvas screen was opened over; current again when that one closes.</summary>
	UISceneScreen sceneScreenBelow;

	/// <summary>Set when a scene screen shut down: the game goes back to its last location unless
	/// another screen or scene is on its way.</summary>
	bool returnToGameLocation;

	#region Screens

	/// <summary>
	/// Each canvas screen of ScreenPrefabs opens by its name; the game's own screen locations
	/// (Customization, Feed, Selfie...) open by loading their scene.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		for (int i = 0; i < ScreenPrefabs.Length; i++)
		{
			string screenName = ScreenPrefabs[i].ScreenName;
			screenOpeners[screenName] = animOverride => OpenCanvasScreen(screenName, animOverride);
		}
	}

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		gtSceneManager scenes = GameManager.Instance.GetGtComponent<gtSceneManager>();
		foreach (gtLocationData location in scenes.GetScenesInBuild())
		{
			if (location.isUIScreen && !screenOpeners.ContainsKey(location.UniqueId))
			{
				string locationId = location.UniqueId;
				screenOpeners[locationId] = animOverride => scenes.StartSceneTransition(locationId);
			}
		}
	}

	/// <summary>
	/// A canvas screen asked for while a scene screen is current opens over it; the scene screen
	/// stays and is current again once the canvas screen closes.
	/// </summary>
	public override void OpenScreen(string screenName, object data = null, string animOverride = "")
	{
		UISceneScreen sceneScreen = currentScreen as UISceneScreen;
		if (sceneScreen != null && screenName != sceneScreen.ScreenName && IsCanvasScreenName(screenName))
		{
			sceneScreenBelow = sceneScreen;
			currentScreen = null;
		}

		base.OpenScreen(screenName, data, animOverride);
	}

	void OpenCanvasScreen(string screenName, string animOverride)
	{
		GameObject screenObject = LoadScreenPrefab(screenName);
		UICanvasScreen screen = screenObject != null ? screenObject.GetComponent<UICanvasScreen>() : null;
		if (screen == null)
		{
			gtLogger.LogError("ui", "No canvas screen '{0}' could be made (prefab or the scene's CanvasScreens node missing)", screenName);
			return;
		}

		screen.Open(screenObject.GetComponent<gtCanvas>(), animOverride);
	}

	bool IsCanvasScreenName(string screenName)
	{
		for (int i = 0; i < ScreenPrefabs.Length; i++)
		{
			if (ScreenPrefabs[i].ScreenName == screenName)
			{
				return true;
			}
		}

		return false;
	}

	public override object SetCurrentScreen(gtUIScreen screen)
	{
		object data = base.SetCurrentScreen(screen);
		if (screen != null)
		{
			returnToGameLocation = false;
			if (screen == sceneScreenBelow)
			{
				sceneScreenBelow = null;
			}

			OnUIScreenChanged(screen.ScreenName);
		}

		return data;
	}

	public override void ShutdownScreen(gtUIScreen screen)
	{
		bool wasCurrent = screen != null && screen == currentScreen;
		base.ShutdownScreen(screen);
		if (wasCurrent)
		{
			OnUIScreenClosed(screen.ScreenName);
			OnUIScreenChanged(null);

			if (sceneScreenBelow != null && screen is UICanvasScreen)
			{
				sceneScreenBelow.OnUICanvasScreenClosed(screen.ScreenName);
			}
			else if (screen is UISceneScreen)
			{
				returnToGameLocation = true;
			}
		}
	}

	/// <summary>
	/// The Android back key goes to the newest popup or screen; after a scene screen has shut
	/// down with nothing opened in its place, the game goes back to its last location.
	/// </summary>
	protected override void OnUpdate()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			BackKeyManager.Instance.PressBackKey();
		}

		gtSceneManager scenes = GameManager.Instance.GetGtComponent<gtSceneManager>();
		if (returnToGameLocation && scenes != null && !scenes.IsChangingScenes)
		{
			returnToGameLocation = false;
			gtLocation location = gtLocation.CurrentLocation;
			if (currentScreen == null && location != null && location.Data != null && location.Data.isUIScreen)
			{
				// A screen opened from player select (the new player's look) goes back there.
				gtLocationData previous = gtLocation.PreviousLocationData;
				bool fromPlayerSelect = previous != null && previous.SceneName == scenes.GetPlayerSelectScene().SceneName;
				scenes.StartSceneTransition(fromPlayerSelect ? previous : (gtLocation.PreviousGameLocationData ?? scenes.GetDefaultScene()));
			}
		}
	}

	/// <summary>Whether the current screen is a canvas screen (opened over the scene).</summary>
	public bool IsCanvasScreenOpen()
	{
		return currentScreen is UICanvasScreen;
	}

	/// <summary>Whether the current screen is a scene screen (customization, feed, selfie).</summary>
	public bool IsInUISceneScreen()
	{
		return currentScreen is UISceneScreen || sceneScreenBelow != null;
	}

	public void OpenMostFollowedScreen()
	{
		OpenScreen("MostFollowed");
	}

	#endregion

	#region Callouts

	/// <summary>
	/// Whether the callout with this key is showing.
	/// </summary>
	public bool IsCalloutVisible(string key)
	{
		return !string.IsNullOrEmpty(key) && visibleCallouts.Contains(key);
	}

	/// <summary>
	/// Shows or hides the callout with this key.
	/// </summary>
	public void EnableCalloutVisibility(string key, bool visible)
	{
		if (string.IsNullOrEmpty(key))
		{
			return;
		}

		if (visible)
		{
			visibleCallouts.Add(key);
		}
		else
		{
			visibleCallouts.Remove(key);
		}
	}

	/// <summary>
	/// Shows the callouts along the way to a new item on a screen ("Customization", "Selfie"):
	/// the screen's button, the item's category and the item.
	/// </summary>
	public void ActivateBreadCrumbCallouts(string screenName, string itemId)
	{
		BottomHUD.ShowButtonCallout(screenName);
		EnableCalloutVisibility(itemId, true);

		if (screenName == "Selfie")
		{
			GameManager.Instance.GetGtComponent<SelfieCustDataSource>().SetCallouts(itemId);
		}
		else if (screenName == "Customization")
		{
			Player player = GameManager.Instance.GetGtComponent<Player>();
			StoreItem item = GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(player.Sex, itemId);
			if (item != null)
			{
				EnableCalloutVisibility(item.CategoryId, true);
			}
		}
	}

	#endregion

	#region HUD

	public void ToggleTopHud(bool visible)
	{
		ToggleHud(GetUIObject<TopHUD>(), visible);
	}

	public void ToggleBottomHud(bool visible)
	{
		ToggleHud(GetUIObject<BottomHUD>(), visible);
	}

	public void ToggleFollowersHud(bool visible)
	{
		ToggleHud(GetUIObject<FollowersHUD>(), visible);
	}

	/// <summary>
	/// The HUDs appear as the tutorial shows them: each one loaded is hidden while its variable
	/// (show_top_hud, show_bot_hud, show_follow_hud) is not 1.
	/// </summary>
	protected override void LoadUIObjects(string hudNode = null)
	{
		base.LoadUIObjects(hudNode);
		ApplyHudVisibility();
	}

	protected override void LoadPersistentHUDs()
	{
		base.LoadPersistentHUDs();
		ApplyHudVisibility();
	}

	void ApplyHudVisibility()
	{
		VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();
		ToggleTopHud(variables.GetValue("show_top_hud") == 1);
		ToggleBottomHud(variables.GetValue("show_bot_hud") == 1);
		ToggleFollowersHud(variables.GetValue("show_follow_hud") == 1);
	}

	static void ToggleHud(gtCanvas hud, bool visible)
	{
		if (hud != null)
		{
			hud.gameObject.SetActive(visible);
		}
	}

	#endregion
}
