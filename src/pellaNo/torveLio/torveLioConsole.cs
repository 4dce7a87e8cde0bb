using UnityEngine;
using UnityEngine.UI;
using pellaNo.torveLio;

/// <summary>
/// The developer console: commands are registered here by name (torveLioCommands,
/// DebugCommandManager, GigManager, SocialNetworkLayer) and kept in gtCommandInterpreter's table;
/// a typed line is run by RunCommand, which answers the command's text. The console also shows
/// and hides the debug panels: the atlas viewer and the debug HUD.
/// </summary>
public static class torveLioConsole
{
	static gtAtlasViewer atlasViewer;
	static bool debugHudAlwaysShown;

	#region Commands

	/// <summary>
	/// Registers a console command: its name, its category (for "cats" and "help"), its help text
	/// and the handler that answers it.
	/// </summary>
	public static void AddCommand(string name, string category, string help, gtCommandInterpreter.CommandFunction handler)
	{
		gtCommandInterpreter.Instance.AddCommand(name, category, help, handler);
	}

	/// <summary>
	/// Makes alias a further name of the registered command commandName.
	/// </summary>
	public static void AddCommandAlias(string commandName, string alias)
	{
		gtCommandInterpreter.Instance.AddCommandAlias(commandName, alias);
	}

	/// <summary>
	/// Runs one typed line and answers the command's text, which the console window also shows
	/// when one is open.
	/// </summary>
	public static string RunCommand(string line)
	{
		Open();
		string answer = gtCommandInterpreter.Instance.ProcessCommand(line);

		gtDeveloperConsoleObject window = Object.FindObjectOfType<gtDeveloperConsoleObject>();
		if (window != null && window.outputText != null)
		{
			window.outputText.text += string.Format("> {0}\n{1}\n", line, answer);
		}

		return answer;
	}

	/// <summary>
	/// Opens the console window (kept across scenes) unless it is open: a line is typed into it.
	/// </summary>
	static void Open()
	{
		if (Object.FindObjectOfType<gtDeveloperConsoleObject>() != null)
		{
			return;
		}

		GameObject windowObject = new GameObject("DeveloperConsole");
		Object.DontDestroyOnLoad(windowObject);
		gtDeveloperConsoleObject window = windowObject.AddComponent<gtDeveloperConsoleObject>();
		GameObject textObject = new GameObject("Output");
		textObject.transform.SetParent(windowObject.transform, false);
		window.outputText = textObject.AddComponent<Text>();
		window.outputText.text = string.Empty;

		// The window's atlas viewer panel: it registers itself with the console when it wakes
		// and starts hidden.
		GameObject viewerObject = new GameObject("AtlasViewer", typeof(RectTransform));
		viewerObject.SetActive(false);
		viewerObject.transform.SetParent(windowObject.transform, false);
		gtAtlasViewer viewer = viewerObject.AddComponent<gtAtlasViewer>();
		viewer.ViewedTexture = AddPanelChild(viewerObject, "Texture").AddComponent<RawImage>();
		viewer.InputField = AddPanelChild(viewerObject, "Input").AddComponent<InputField>();
		viewer.CloseButton = AddPanelChild(viewerObject, "Close").AddComponent<gtButton>();
		viewerObject.SetActive(true);
	}

	static GameObject AddPanelChild(GameObject panel, string name)
	{
		GameObject child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(panel.transform, false);
		return child;
	}

	/// <summary>
	/// Run every frame by the game manager: on a device this is where the console's open gesture is
	/// watched for. The stand-in engine has no touch or key input, so there is no gesture to see;
	/// typed lines reach the console through RunCommand.
	/// </summary>
	public static void CheckForOpen()
	{
	}

	#endregion

	#region Debug panels

	/// <summary>
	/// The atlas viewer registers itself here when it wakes.
	/// </summary>
	public static void AttachAtlasViewer(gtAtlasViewer viewer)
	{
		atlasViewer = viewer;
	}

	/// <summary>
	/// Toggles the atlas viewer, showing the named atlas when one is given.
	/// </summary>
	public static void DisplayAtlasViewer(string atlasName)
	{
		if (atlasViewer == null)
		{
			gtLogger.LogWarning("console", "No atlas viewer to show.");
			return;
		}

		atlasViewer.SetActive(atlasName);
	}

	/// <summary>
	/// Toggles keeping the debug HUD's texts on screen.
	/// </summary>
	public static void AlwaysDisplayDebugHud()
	{
		debugHudAlwaysShown = !debugHudAlwaysShown;

		torveLioHud hud = Object.FindObjectOfType<torveLioHud>();
		if (hud == null)
		{
			gtLogger.LogWarning("console", "No debug HUD to show.");
			return;
		}

		// The children are switched, not the HUD itself, so it can still be found to switch back.
		for (int i = 0; i < hud.transform.childCount; ++i)
		{
			hud.transform.GetChild(i).gameObject.SetActive(debugHudAlwaysShown);
		}

		gtLogger.Log("console", "Debug HUD always shown: {0}", debugHudAlwaysShown);
	}

	#endregion
}
