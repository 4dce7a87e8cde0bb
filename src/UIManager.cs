using System;
using System.Collections.Generic;
using pellaNo.Manager;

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

	#region Screens

	public override object SetCurrentScreen(gtUIScreen screen)
	{
		object data = base.SetCurrentScreen(screen);
		if (screen != null)
		{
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
		return currentScreen is UISceneScreen;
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
		throw new NotImplementedException();
	}

	#endregion

	#region HUD

	public void ToggleTopHud(bool visible)
	{
		throw new NotImplementedException();
	}

	public void ToggleBottomHud(bool visible)
	{
		throw new NotImplementedException();
	}

	public void ToggleFollowersHud(bool visible)
	{
		throw new NotImplementedException();
	}

	#endregion
}
