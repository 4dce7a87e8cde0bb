/*
 * Registers a developer console's commands in the constructor and implements each one as a handler
 * that receives the invoked command name and its argument array and returns the text the console
 * shows. A single instance lives in a static field: Create<T> builds it once, and Destroy runs the
 * Cleanup hook and clears it. Most handlers check their arguments, then read or change game state
 * through GameManager components, PlayerPrefs, the time and scene managers or the analytics
 * manager. Some commands only start asynchronous work and report the outcome later through
 * callbacks that write to the log, flushing it where the result should reach the console. The
 * marker and NPC-info toggles also raise events so listeners can show or hide their overlays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Web;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Utilities;
using pellaNo.Analytics;

namespace pellaNo.torveLio
{
	/// <summary>
	/// Most handlers are protected virtual so a subclass built through Create&lt;T&gt; can replace
	/// them; the private, static and non-virtual ones can't be overridden.
	/// </summary>
	public class torveLioCommands
	{
		// Singletons
		private static torveLioCommands instance = null;
		/// <summary>
		/// Null until Create has run and again after Destroy, so callers must check it before use.
		/// </summary>
		public static torveLioCommands Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Starts hidden and is flipped only by ToggleNPCInfoVisibility, which also passes the new
		/// value to OnNPCInfoToggle.
		/// </summary>
		private bool NPCInfoVisible = false; 

		/// <summary>
		/// The first call wins: later calls return without building anything, even with a different
		/// T. Constructing the instance runs the constructor below, which is what registers every
		/// command.
		/// </summary>
		public static void Create<T>() where T : torveLioCommands, new()
		{
			if (instance != null)
				return;
			instance = new T();
		}

		/// <summary>
		/// Calls Cleanup on the live instance before dropping the reference; with no instance it
		/// does nothing.
		/// </summary>
		public static void Destroy()
		{
			if (instance == null)
				return;

			instance.Cleanup();
			instance = null;
		}

		/// <summary>
		/// Hook for subclasses to release their own resources when Destroy runs; the base class has
		/// nothing to release.
		/// </summary>
		protected virtual void Cleanup()
		{

		}

		public delegate void ToggleMarkersVisible(bool visible);
		/// <summary>
		/// Both events start with an empty handler, so Invoke can be called even when no listener
		/// has subscribed.
		/// </summary>
		public event ToggleMarkersVisible OnMarkersToggle = (bool b) => { };

		public delegate void ToggleNPCInfoVisible(bool visible);
		public event ToggleNPCInfoVisible OnNPCInfoToggle = (bool b) => { };

		/// <summary>
		/// Each AddCommand call takes the command name, a category that help can filter by, a
		/// description and the handler; AddCommandAlias maps an extra name onto an existing
		/// command.
		/// </summary>
		public torveLioCommands()
		{
			// register all debug commands
			torveLioConsole.AddCommand("help", "debug", "Display debug commands, you can specify a category and only those commands will be displayed", DisplayCommands);
			torveLioConsole.AddCommand("cats", "debug", "Display all command categories", DisplayCategories);
			torveLioConsole.AddCommand("clear", "debug", "Clear the console", ClearCommands);
			torveLioConsole.AddCommand("dumplog", "debug", "Display the stored console log, this will clear the console log first", DumpLogCommand);
			torveLioConsole.AddCommand("mute", "debug", "Turns the sound on/off", DebugConsoleMute);
			torveLioConsole.AddCommand("wipeprefs", "debug", "Wipe the player prefs.", WipePlayerPrefs);
			torveLioConsole.AddCommand("atlas", "debug", "atlas <atlas name>", ShowAtlasViewer);
			torveLioConsole.AddCommand("debugtext", "debug", "Show the debug text", ShowDebugText);
			torveLioConsole.AddCommand("deviceid", "debug", "Set the device id", SetDeviceId);
			torveLioConsole.AddCommand("objlist", "debug", "Lists all the objects in the scene.", ListSceneObjects);
			torveLioConsole.AddCommand("appinfo", "debug", "Displays app name+version", DisplayAppInfo);
			torveLioConsole.AddCommand("locktoggle", "debug", "Toggles making all entrances ignore their locking conditions.", ToggleLocks);
			torveLioConsole.AddCommand("platform", "debug", "Display platform", DisplayPlatform);
			torveLioConsole.AddCommand("versionchk", "debug", "Do a version check", VersionCheck);
			// versioncheck and checkversion reach the same VersionCheck handler.
			torveLioConsole.AddCommandAlias("versionchk", "versioncheck");
			torveLioConsole.AddCommandAlias("versionchk", "checkversion");
			torveLioConsole.AddCommand("getstr", "debug", "Gets a string in gtStringManager", DisplayString);
			torveLioConsole.AddCommand("prefstr", "debug", "Print a PlayerPrefs string", PrintPlayerPrefsValue);
			// The aliases share the PrintPlayerPrefsValue handler, which branches on the command
			// name it receives to choose the PlayerPrefs getter.
			torveLioConsole.AddCommandAlias("prefstr", "prefint");
			torveLioConsole.AddCommandAlias("prefstr", "prefflt");
			torveLioConsole.AddCommand("diskfull", "debug", "Displays the disk full popup", DisplayDiskFullPopup);

			torveLioConsole.AddCommand("wipesave", "save", "Wipe the game save file. Note, a small number of data items do not get cleared until you restart the device.", WipeSave);
			// restart is only another name for wipesave, so it also wipes the save before
			// restarting.
			torveLioConsole.AddCommandAlias("wipesave", "restart");
			torveLioConsole.AddCommand("authcode", "save", "Print your save system auth code", PrintAuthCode);
			torveLioConsole.AddCommand("loadg", "save", "Load your game.", TriggerLoad);
			torveLioConsole.AddCommand("togglesave", "save", "Toggle the enabled state of the save system.", ToggleSave);
			torveLioConsole.AddCommand("setsave", "save", "Sets the debug test save", SetSave);

			torveLioConsole.AddCommand("lang", "language", "Set the current language.", ChangeLanguage);
			torveLioConsole.AddCommandAlias("lang", "setlanguage");
			torveLioConsole.AddCommand("langdef", "language", "Set the current language to the device's default.", UseDefaultLanguage);
			
			// loc and loclist share one handler; LocationDebugCommand tells them apart by
			// commandName.
			torveLioConsole.AddCommand("loc", "locations", "Change to a location (Usage: loc <scene filename or location ID>)", LocationDebugCommand);
			torveLioConsole.AddCommand("loclist", "locations", "Get a list of all the available locations", LocationDebugCommand);
			torveLioConsole.AddCommand("reload", "locations", "Reload the current scene", ReloadLocation);
			
			torveLioConsole.AddCommand("vars", "var", "Prints the value of the variable using a string key", PrintVariable);
			torveLioConsole.AddCommand("svars", "var", "Prints the string value of the variable using a string key.", PrintString);
			torveLioConsole.AddCommand("markers", "var", "Toggles markers to be visible or not.", ToggleMarkerVisibility);
			torveLioConsole.AddCommand("npcinfo", "var", "Toggles npc info to be visible or not", ToggleNPCInfoVisibility);
			torveLioConsole.AddCommand("remote_constant", "var", "Set or view remote constant", RemoteConstant);
			torveLioConsole.AddCommandAlias("remote_constant", "rc");

			torveLioConsole.AddCommand("assetgroups", "asset", "Toggles the AssetGroupPanel enabled/disable", ToggleAssetGroupPanel);
			torveLioConsole.AddCommand("assetbundles", "asset", "Prints the list of all currently loaded asset bundles", PrintAssetBundles);
						
			torveLioConsole.AddCommand("networktoggle", "network", "Toggles the networking's disabled status.", ToggleNetworkDisable);
			torveLioConsole.AddCommand("network", "network", "Show network settings", ShowNetworkSettings);
			torveLioConsole.AddCommand("networktest", "network", "Hit a test endpoint on server to confirm the network layer/settings are working", NetworkTest);			
			torveLioConsole.AddCommand("srvcmd", "network", "Tests processing a debug command that was sent from the server", TestServerCommand);		
			torveLioConsole.AddCommand("msgchk", "network", "Checks for messages", CheckForMessages);
			torveLioConsole.AddCommand("msgsnd", "network", "Send a test message", SendTestMessage);
						
			torveLioConsole.AddCommand("webcon", "webbuild", "Web Console Mode. Device checks for messages every second", WebConsoleMode);
			torveLioConsole.AddCommand("wbi", "webbuild", "Display Web Build settings", DisplayWebBuildInformation);
			torveLioConsole.AddCommand("wbf", "webbuild", "Set active Web Build folder", SetWebBuildFolder);
			torveLioConsole.AddCommand("wbv", "webbuild", "Set active Web Build version", SetWebBuildVersion);
			torveLioConsole.AddCommand("wbd", "webbuild", "Disable Web Build", DisableWebBuildFolder);
			torveLioConsole.AddCommand("wbw", "webbuild", "Wipe asset bundle cache", WipeAssCache);
			torveLioConsole.AddCommand("wbac", "webbuild", "Wipe asset bundle cache on load", WipeAssCacheOnLoad);
			torveLioConsole.AddCommand("wbl", "webbuild", "Toggles the full logging of files loaded from a web build on and off.", ToggleWebBuildLogging);
			torveLioConsole.AddCommand("wbau", "webbuild", "Disable/Enable auto updating of web build bundles.", ToggleAutoWebBuilds);

			torveLioConsole.AddCommand("ulq", "quest", "Unlocks a quest by setting all the variable requirements and loading the scene the quest starts in", UnlockQuest);

			torveLioConsole.AddCommand("proj", "proj", "Starts the project with the given name", StartProject);
			torveLioConsole.AddCommand("projcan", "proj", "Cancels the currently active project", CancelProject);
			torveLioConsole.AddCommand("ptasks", "proj", "Prints the currently active project tasks", PrintProjectTasks);
			torveLioConsole.AddCommand("pl", "proj", "Lists all project names", ListAllProjects);
			torveLioConsole.AddCommand("projdef", "proj", "Prints currently active project deficit", PrintProjectDeficit);

			torveLioConsole.AddCommand("timeskip", "time", "Skip time in minutes", DebugTimeOffsetCommandMinutes);
			torveLioConsole.AddCommandAlias("timeskip", "skiptime");
			torveLioConsole.AddCommand("timeskips", "time", "Skip time in seconds", DebugTimeOffsetCommandSeconds);
			torveLioConsole.AddCommandAlias("timeskips", "skiptimes");
			torveLioConsole.AddCommand("timeskiph", "time", "Skip time in hours", DebugTimeOffsetCommandHours);
			torveLioConsole.AddCommandAlias("timeskiph", "skiptimeh");
			torveLioConsole.AddCommand("now", "time", "Reset the time offset to zero", DebugTimeOffsetCommandNow);
			torveLioConsole.AddCommand("settime", "time", "(Usage: settime <time (using epoch time)> Sets the game time", DebugTimeSetCommand);
			torveLioConsole.AddCommand("time", "time", "Gets the current time in epoch. Pass in a param to get raw time", DebugTimeCommand);
			
			torveLioConsole.AddCommand("xp", "player", "Give the player an amount of xp (usage: xp <xp amount>)", GivePlayerXp);
			torveLioConsole.AddCommand("level", "player", "Sets the player's level (usage: level <level to set>). Note, if you set the level to 1, the changes won't be reflected in the top hud unless you change scenes.", SetPlayerLevel);
			torveLioConsole.AddCommand("energy", "player", "Displays (with no parameter) or gives the player an amount of energy (usage: energy [energy amount])", GivePlayerEnergy);
			torveLioConsole.AddCommand("noenergy", "player", "Sets the player's energy to 0", NullifyPlayerEnergy);
			torveLioConsole.AddCommandAlias("energy", "addenergy");
			torveLioConsole.AddCommandAlias("xp", "addxp");

			torveLioConsole.AddCommand("tnf", "Notifications", "(Usage: tnf <notificationBody> <notification delay>). Triggers sending off a test local notification.", TestLocalNotification);
			torveLioConsole.AddCommand("dnf", "Notifications", "Deletes the test message.", CancelLocalNotification);

			torveLioConsole.AddCommand("tui", "UI", "Toggles the visibility of the ui.", ToggleUIVisibility);
			torveLioConsole.AddCommand("reward", "reward", "Spawns a reward object in the center of the screen. Usage: reward <rewardType> <amount>", SpawnReward);

			torveLioConsole.AddCommand("logevent", "analytics", "Fires a generic analytics event. (usage: logevent <event name> <value> [sort tag 1] [sort tag 2] [sort tag 3])", AnaLogEvent);
			torveLioConsole.AddCommand("logiap", "analytics", "Fires an IAP analytics event. (usage: logiap <price in US cents> <productId> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [secondsInGame] [tier])", AnaLogIap);
            torveLioConsole.AddCommand("logcurrencysource", "analytics", "Fires a currency source analytics event. (usage: logcurrencysource <cost> <currency> <thirdCurrencyName> <source> <sourceType> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [tier] [secondsInGame])", AnaLogCurrencySource);
			torveLioConsole.AddCommand("logcurrencysink", "analytics", "Fires a currency sink analytics event. (usage: logcurrencysink <cost> <currency> <thirdCurrencyName> <item> <itemCategory> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [tier] [secondsInGame])", AnaLogCurrencySink);
			torveLioConsole.AddCommand("logmission", "analytics", "Fires a mission resolution analytics event. (usage: logmission <resolution> <failureReason> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [tier] [secondsInGame])", AnaLogMission);
			torveLioConsole.AddCommand("logtutorialstep", "analytics", "Fires a tutorial step complete analytics event. (usage: logtutorialstep <stepName> <stepNumber> [secondsInGame])", AnaLogTutorialStep);
        }

		/// <summary>
		/// Schedules a local notification under the fixed id "test", the same id
		/// CancelLocalNotification removes. Without arguments the body is a default text and the
		/// delay 600; a first argument replaces the body and a second the delay.
		/// </summary>
		string TestLocalNotification(string commandName, string[] args)
		{
			string notificationMessage = "This is a test of the local notifications.";
			int delayTime = 600;

			if (args.Length > 0)
			{
				notificationMessage = args[0];
			}
			
			if (args.Length > 1)
			{
				// If the second argument doesn't parse, TryParse sets delayTime to 0 rather than
				// keeping 600, so "tnf hi abc" schedules with a delay of 0.
				int.TryParse(args[1], out delayTime);
			}

			GameManager.Instance.GetGtComponent<gtLocalNotification>().ScheduleNotification("test", delayTime, notificationMessage);

			return "Submitted test notification. Notification body: " + notificationMessage + ", Notification delay: " + delayTime;
		}

		/// <summary>
		/// Removes whatever was scheduled under the id "test" by TestLocalNotification.
		/// </summary>
		string CancelLocalNotification(string commandName, string[] args)
		{
			GameManager.Instance.GetGtComponent<gtLocalNotification>().RemoveNotification("test");

			return "Deleted test notification.";
		}

        /// <summary>
        /// Starts an asynchronous version check with the running app's version; the reply only says
        /// the request went out, and the result arrives in OnVersionCheckComplete.
        /// </summary>
        protected virtual string VersionCheck(string commandName, string[] args)
        {
            gtGameVersionCheck check = new gtGameVersionCheck();
            check.Check(gtApplication.GetAppVersion(), OnVersionCheckComplete);
            return "Version check sent";
        }

        /// <summary>
        /// Callback for VersionCheck: prints the result through GameManager and flushes the log so
        /// the output shows up.
        /// </summary>
        protected virtual void OnVersionCheckComplete(string currentVersion, gtGameVersionCheck.VersionStatus status)
        {
            GameManager.Instance.PrintVersionCheck(currentVersion, status);
            gtLogger.FlushLogs();
        }

		/// <summary>
		/// An optional first argument is passed on as the filter prefix for the listed commands;
		/// without one an empty prefix is passed.
		/// </summary>
		protected virtual string DisplayCommands(string commandName, string[] args)
		{
			string prefix = string.Empty;
			if (args.Length > 0)
			{
				prefix = args[0];
			}
			
			return "<b>Help:</b>\n " + gtCommandInterpreter.Instance.ListCommands(prefix);
		}

		protected virtual string DisplayCategories(string commandName, string[] args)
		{
			return "<b>Categories:</b>\n" + gtCommandInterpreter.Instance.ListCategories();
		}

		/// <summary>
		/// Finds the console object in the scene and clears its command output; WebConsoleMode also
		/// calls this handler.
		/// </summary>
		protected virtual string ClearCommands(string commandName, string[] args)
		{
			GameObject.FindObjectOfType<gtDeveloperConsoleObject>().ClearCommands();
			return "Cleared";
		}

		/// <summary>
		/// Flushes buffered log entries; the returned text is only a short marker.
		/// </summary>
		protected virtual string DumpLogCommand(string commandName, string[] args)
		{
			gtLogger.FlushLogs();
			return "Log";
		}

		protected virtual string DisplayPlatform(string commandName, string[] args)
		{
			return "Platform: " + gtHelpers.GetPlatform();
		}

		/// <summary>
		/// Looks up args[0] in the string manager and returns the result unchanged.
		/// </summary>
		protected virtual string DisplayString(string commandName, string[] args)
		{
			string value = gtStringManager.Instance.GetString(args[0]);
			return value;
		}

		/// <summary>
		/// Serves prefstr and its aliases prefint and prefflt: the name the command arrived under
		/// selects GetString, GetInt or GetFloat for the key in args[0]. Only prefstr also writes
		/// the value to the log.
		/// </summary>
		protected virtual string PrintPlayerPrefsValue(string commandName, string[] args)
		{
			if (args.Length == 0)
			{
				return string.Format("usage: {0} <key>", commandName);
			}
			string key = args[0];
			if (commandName == "prefstr")
			{
				gtLogger.Log("debug", "{0} is: '{1}'", key, PlayerPrefs.GetString(key));
				return string.Format("{0} is: '{1}'", key, PlayerPrefs.GetString(key));
			}
			else if (commandName == "prefint")
			{
				return string.Format("{0} is: '{1}'", key, PlayerPrefs.GetInt(key));
			}
			else if (commandName == "prefflt")
			{
				return string.Format("{0} is: '{1}'", key, PlayerPrefs.GetFloat(key));
			}
			return "asdf";
		}

		/// <summary>
		/// Static, unlike most handlers here, so a subclass can't override it.
		/// </summary>
		static string DisplayDiskFullPopup(string commandName, string[] args)
		{
			GameManager.Instance.DisplayDiskFullPopup();
			return "Popup displayed!";
		}

		/// <summary>
		/// Returns the player's save-system auth code as the console output.
		/// </summary>
		protected virtual string PrintAuthCode(string commandName, string[] args)
		{
			return GameManager.Instance.GetGtComponent<gtPlayer>().AuthCode;
		}

		/// <summary>
		/// With a non-empty save id, asks the server for that save's info and continues in
		/// OnLoaded; otherwise runs a normal Load with no callback.
		/// </summary>
		protected virtual string TriggerLoad(string commandName, string[] args)
		{
			if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
			{
				GameManager.Instance.GetGtComponent<gtSaveGameManager>().LoadSaveInfoFromServer(OnLoaded, new string[] { args[0] });
			}
			else
			{
				GameManager.Instance.GetGtComponent<gtSaveGameManager>().Load(null);
			}

			return "Started Loading...";
		}

		/// <summary>
		/// Callback for TriggerLoad. A null or empty result is logged as an error and nothing
		/// loads. With a PopupManager present the player chooses from a save-found popup; without
		/// one the first entry is loaded straight from the server, with the full array passed
		/// along.
		/// </summary>
		protected virtual void OnLoaded(gtSaveGameInfo[] saveGameInfos)
		{
			if (saveGameInfos == null || saveGameInfos.Length == 0)
			{
				gtLogger.LogError("Save", "Save Game Info returned in debug command is null");
				return;
			}

			gtLogger.LogSuccess("Save", saveGameInfos.ToString());

			PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

			if (popupManager)
			{
				popupManager.PopupSaveGameFound(saveGameInfos, false);
			}
			else
			{
				GameManager.Instance.GetGtComponent<gtSaveGameManager>().LoadSaveDataFromServer(saveGameInfos[0], null, saveGameInfos);
			}
		}

		/// <summary>
		/// Restarts the game only when WipeSaveData reports success; otherwise nothing restarts and
		/// the user is asked to retry.
		/// </summary>
		protected virtual string WipeSave(string commandName, string[] args)
		{
			bool success = GameManager.Instance.GetGtComponent<gtSaveGameManager>().WipeSaveData();
			if (success)
			{
				GameManager.Instance.Restart(true);
				return "Save wiped. Now restarting...";
			}
			else
			{
				return "Can't Wipe save right now. Try again soon.";
			}
		}

		/// <summary>
		/// Deletes every PlayerPrefs key, including those the web-build and save-toggle commands in
		/// this class store, then restarts.
		/// </summary>
		protected virtual string WipePlayerPrefs(string commandName, string[] args)
		{
			PlayerPrefs.DeleteAll();
			GameManager.Instance.Restart(true);
			return "Player prefs wiped. Restarting...";
		}

		/// <summary>
		/// Flips or sets the save-enabled flag stored in PlayerPrefs, where a missing key counts as
		/// enabled (default 1). With an argument it must parse as a bool and is stored as given:
		/// "togglesave false" stores 0. Without one, the stored value is inverted. Only the stored
		/// preference is written here.
		/// </summary>
		protected virtual string ToggleSave(string commandName, string[] args)
		{
			bool saveEnabledInPlayerPrefs = PlayerPrefs.GetInt(gtSaveGameManager.SAVE_ENABLED_PLAYER_PREFS, 1) == 1;
			bool enableSave = !GameManager.Instance.savingDisabled;
			if (args.Length > 0)
			{
				// bool.TryParse accepts true or false in any letter case; anything else returns
				// the usage text and leaves the preference unchanged.
				if (!bool.TryParse(args[0], out enableSave))
				{
					return string.Format("Usage: {0} [true/false]", commandName);
				}
			}
			else
			{
				enableSave = !saveEnabledInPlayerPrefs;
			}
			PlayerPrefs.SetInt(gtSaveGameManager.SAVE_ENABLED_PLAYER_PREFS, enableSave ? 1 : 0);
			return "Saving is turned " + (enableSave ? "on." : "off.");
		}

		/// <summary>
		/// Callback for SetSave: a null or empty result is ignored; otherwise, when a PopupManager
		/// exists, the save-found popup is shown. Unlike OnLoaded, nothing is loaded when there is
		/// no popup manager.
		/// </summary>
		protected void OnSaveInfoLoaded(gtSaveGameInfo[] saveInfo)
		{
			if (saveInfo == null || saveInfo.Length == 0)
			{
				return;
			}

			PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
			if (popupManager != null)
			{
				popupManager.PopupSaveGameFound(saveInfo, false);
			}
		}

		/// <summary>
		/// Checks for the save manager before the arguments, then requests info for the save id in
		/// args[0]; the reply names the id at once, before the server answers.
		/// </summary>
		protected virtual string SetSave(string commandName, string[] args)
		{
			gtSaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<gtSaveGameManager>();
			if (saveGameManager == null)
				return "ERROR: SAVE MANAGER NULL!";
			if (args.Length == 0)
				return "Invalid Usage! Format: setsave <save_id>";
			saveGameManager.LoadSaveInfoFromServer(OnSaveInfoLoaded, new string[] { args[0] });
			return "Set save to " + args[0];
		}

		/// <summary>
		/// Passes the atlas name, or null when none is given, to the console's atlas viewer.
		/// </summary>
		protected virtual string ShowAtlasViewer(string commandName, string[] args)
		{
			if (args.Length > 0)
			{
				torveLioConsole.DisplayAtlasViewer(args[0]);
				return "Atlas viewer for " + args[0];
			}
			else
			{
				torveLioConsole.DisplayAtlasViewer(null);
				return "Atlas viewer";
			}
		}

		protected virtual string ShowDebugText(string commandName, string[] args)
		{
			torveLioConsole.AlwaysDisplayDebugHud();
			return "Setting debug text state";
		}

		/// <summary>
		/// Requires exactly one argument. After setting the id, refreshes the debug HUD's displayed
		/// id if a HUD exists in the scene.
		/// </summary>
		protected virtual string SetDeviceId(string commandName, string[] args)
		{
			if (args.Length != 1)
				return "Usage: deviceid <device_id>";

			gtDevice.SetDeviceID(args[0]);

			torveLioHud debugHud = GameObject.FindObjectOfType<torveLioHud>();
			if(debugHud != null)
				debugHud.RefreshDeviceId();

			return "Setting device id to " + args[0];
		}

		/// <summary>
		/// With no argument the sound is muted. An argument must parse as a bool; "mute false"
		/// unmutes.
		/// </summary>
		protected virtual string DebugConsoleMute(string commandName, string[] args)
		{
			bool mute = true;
			if (args.Length > 0 && !bool.TryParse(args[0], out mute))
			{
				return "Usage: mute [true|false]";
			}
			GameManager.Instance.GetGtComponent<gtAudioManager>().Mute(mute);
			return mute ? "Turning sound off" : "Turning sound on";
		}

		/// <summary>
		/// Appends each child of parentObj depth-first, one name per line, prefixed with
		/// indentNumber tabs, and recurses with one more tab. For a root A with child B that has
		/// child C, a call with indent 1 appends "\tB\n\t\tC\n". It walks Transform children, so
		/// inactive children are listed too.
		/// </summary>
		void ListOutChildren(GameObject parentObj, int indentNumber, ref string outputText)
		{
			for (int i = 0; i < parentObj.transform.childCount; i++)
			{
				for (int k = 0; k < indentNumber; k++)
				{
					outputText = outputText + "\t";
				}
				
				outputText = outputText + parentObj.transform.GetChild(i).name + "\n";

				ListOutChildren(parentObj.transform.GetChild(i).gameObject, indentNumber + 1, ref outputText);
			}
		}

		/// <summary>
		/// Collects the objects without a parent as roots, then prints each root at column zero
		/// followed by its subtree from ListOutChildren. FindObjectsOfType returns only active
		/// objects, so an inactive root and everything under it is left out, while inactive objects
		/// below an active root still appear.
		/// </summary>
		protected virtual string ListSceneObjects(string commandName, string[] args)
		{
			GameObject[] objs = GameObject.FindObjectsOfType<GameObject>();

			List<GameObject> parents = new List<GameObject>();

			for (int i = 0; i < objs.Length; i++)
			{
				if (objs[i].transform.parent == null)
				{
					parents.Add(objs[i]);
				}
			}

			string outputText = "\n";

			for (int i = 0; i < parents.Count; i++)
			{
				outputText = outputText + parents[i].name + "\n";

				ListOutChildren(parents[i], 1, ref outputText);
			}
			
			return outputText;
		}

		protected virtual string DisplayAppInfo(string commandName, string[] args)
		{
			return gtApplication.GetAppName() + " " + gtApplication.GetAppVersion() + " " + gtApplication.GetBundleId();
		}

		/// <summary>
		/// Flips GameManager.disableLocks, then refreshes every entrance in the scene so entrances
		/// already loaded pick up the change.
		/// </summary>
		protected virtual string ToggleLocks(string commandName, string[] args)
		{
			GameManager.Instance.disableLocks = !GameManager.Instance.disableLocks;
			GameManager.Instance.GetGtComponent<gtSceneManager>().RefreshAllEntrancesInScene();
			return "Locks have been " + (GameManager.Instance.disableLocks ? "disabled." : "enabled.");
		}

		/// <summary>
		/// Needs a language code in args[0]; the localization manager's returned text becomes the
		/// reply.
		/// </summary>
		protected virtual string ChangeLanguage(string commandName, string[] args)
		{
			if (args.Length < 1)
				return "Usage \"language <language code>\"";

			return gtLocalizationManager.ChangeLanguage(args[0]);
		}

		protected virtual string UseDefaultLanguage(string commandName, string[] args)
		{
			return gtLocalizationManager.UseDeviceDefaultLanguage();
		}

		/// <summary>
		/// Two or more arguments set key args[0] to args[1]; one argument returns that key's value
		/// as a string; none returns a usage line. Arguments past the second are ignored.
		/// </summary>
		protected virtual string RemoteConstant(string commandName, string[] args)
		{
			gtRemoteConstantsManager rr = GameManager.Instance.GetGtComponent<gtNetworkManager>().RemoteConstantManager;

			if (args.Length >= 2)
			{
				rr.Set(args[0], args[1]);
				return "Key set!";
			}
			else if(args.Length >= 1)
			{
				return rr.GetAsString(args[0]);
			}
			else
			{
				return commandName + " key [value] View or set remote constant";
			}
		}

		/// <summary>
		/// Prints the variable table's value for the key; PrintString below does the same through
		/// GetString.
		/// </summary>
		protected virtual string PrintVariable(string commandName, string[] args)
		{
			if(args.Length > 0)
			{
				return string.Format("key: {0}, value: {1}", args[0], GameManager.Instance.GetGtComponent<gtVariableTable>().GetValue(args[0]));
			}

			return "Usage: vars <string key>";
		}

		protected virtual string PrintString(string commandName, string[] args)
		{
			if(args.Length == 0)
				return "Usage: svars <string key>";

			return string.Format("Key: {0}, value: {1}", args[0], GameManager.Instance.GetGtComponent<gtVariableTable>().GetString(args[0]));
		}

		/// <summary>
		/// Flips the static gtMarker.MarkersVisible flag and raises OnMarkersToggle with the new
		/// value so listeners can update.
		/// </summary>
		private string ToggleMarkerVisibility(string commandName, string[] args)
		{
			bool visibility = gtMarker.MarkersVisible = !gtMarker.MarkersVisible;
			if (visibility)
			{
				OnMarkersToggle.Invoke(true);
			}
			else
			{
				OnMarkersToggle.Invoke(false);
			}
			return "Marker visibility toggled " + (visibility ? "on." : "off.");
		}

		/// <summary>
		/// The new state is passed to listeners before the field is updated; the field only decides
		/// the direction of the next toggle.
		/// </summary>
		private string ToggleNPCInfoVisibility(string commandName, string[] args)
		{
			bool visible = !NPCInfoVisible;
			OnNPCInfoToggle.Invoke(visible);
			NPCInfoVisible = visible;

			return "NPC Info visibility toggled " + (visible ? "on." : "off.");
		}

		/// <summary>
		/// Delegates to the network manager, whose returned text becomes the reply; without a
		/// network manager a fixed message is returned.
		/// </summary>
		protected virtual string ToggleAssetGroupPanel(string commandName, string[] args)
		{
			gtNetworkManager network = GameManager.Instance.GetGtComponent<gtNetworkManager>();
			if(network)
			{
				return network.ToggleAssetGroupPanel();
			}

			return "No network manager found";
		}

		/// <summary>
		/// Lists the asset bundle names reported by the bundle manager, one per line.
		/// </summary>
		protected virtual string PrintAssetBundles(string commandName, string[] args)
		{
			string outputText = "Currently Loaded Asset Bundles:\n";

			string[] assetBundleNames = gtAssetBundleManager.GetBundleNames();

			for (int i = 0; i < assetBundleNames.Length; i++)
			{
				outputText = outputText + assetBundleNames[i] + "\n";
			}

			return outputText;
		}

		/// <summary>
		/// Caching.CleanCache clears Unity's asset bundle cache on the device; a note is appended
		/// when networking is disabled.
		/// </summary>
		protected virtual string WipeAssCache(string commandName, string[] args)
		{
			Caching.CleanCache();

			string outputText = "All Asset Bundles have been deleted from device";
			if (GameManager.Instance.disableNetwork)
			{
				outputText += "\nNote: Networking is currently disabled.";
			}

			return outputText;
		}

		/// <summary>
		/// Only stores the wipeAssetCacheOnLoad flag as 1 and reports it; no cache is cleared by
		/// this call.
		/// </summary>
		protected virtual string WipeAssCacheOnLoad(string commandName, string[] args)
		{
			PlayerPrefs.SetInt("wipeAssetCacheOnLoad", 1);
			string outputText = "Asset Bundle cache will be wiped every time the device loads";
			if (GameManager.Instance.disableNetwork)
			{
				outputText += "\nNote: Networking is currently disabled.";
			}
			return outputText;
		}

        /// <summary>
        /// Flips GameManager.disableNetwork; the web-build commands read the same flag to append
        /// their networking note.
        /// </summary>
        protected virtual string ToggleNetworkDisable(string commandName, string[] args)
        {
            GameManager.Instance.disableNetwork = !GameManager.Instance.disableNetwork;

			string outputText = "Networking has been " + (GameManager.Instance.disableNetwork ? "disabled." : "enabled.");

            return outputText;
        }

		/// <summary>
		/// Returns the network manager's HostPath as the reply.
		/// </summary>
		protected virtual string ShowNetworkSettings(string commandName, string[] args)
		{
			return gtNetworkManager.Instance.HostPath;
		}

		/// <summary>
		/// Sends a GET to /msg/ followed by the player id, with OnNetworkTestComplete subscribed
		/// before Send so the callback is in place when the reply arrives. The console only learns
		/// that the request went out.
		/// </summary>
		protected virtual string NetworkTest(string commandName, string[] args)
		{
			gtRequest request = gtRequest.GetRequestGameObject("NetworkTest");

			request.Init();
			request.SetEndpoint("/msg/" + GameManager.Instance.GetGtComponent<gtPlayer>().PlayerId);
			request.Method = gtRequest.RequestMethod.Get;
			request.CallOnComplete += OnNetworkTestComplete;

			request.Send("YOUR_REQUEST_KEY");
			return "network test request sent";
		}

		/// <summary>
		/// Only status 200 counts as success; any other code, including other 2xx codes, is logged
		/// as a failure with its status text. The log is flushed so the result shows in the
		/// console.
		/// </summary>
		private void OnNetworkTestComplete(gtResponse response)
		{
			if (response.StatusCode == 200)
			{
				gtLogger.LogSuccess("web", "Network test succeeded!");
			}
			else
			{
				gtLogger.LogError("web", "Network test failed with status {0} {1}", response.StatusCode, response.GetStatusString());
			}
			gtLogger.FlushLogs();
		}

		/// <summary>
		/// Sends a fixed payload with keys data and moreData to the player's own id, passing 42 as
		/// the first argument, the same value CheckForMessages registers its handler under.
		/// </summary>
		protected virtual string SendTestMessage(string commandName, string[] args)
		{
			MessagingManager messaging = GameManager.Instance.GetGtComponent<MessagingManager>();

			Dictionary<string, object> data = new Dictionary<string, object>();
			data["data"] = 42;
			data["moreData"] = "some more data";
			
			messaging.Send(42, GameManager.Instance.GetGtComponent<gtPlayer>().PlayerId, data, null, OnSendTestMessage);

			return "Test Message Sent!";
		}

		/// <summary>
		/// Logs only the status code of the send.
		/// </summary>
		protected virtual void OnSendTestMessage(gtResponse response)
		{
			gtLogger.Log("debug", "Test Message send returned with code: {0}", response.StatusCode);
		}

		/// <summary>
		/// Registers OnCheckForMessages under 42 before calling Check, so the handler is in place
		/// when the check runs.
		/// </summary>
		protected virtual string CheckForMessages(string commandName, string[] args)
		{
			MessagingManager messaging = GameManager.Instance.GetGtComponent<MessagingManager>();
			messaging.RegisterHandler(42, OnCheckForMessages);
			messaging.Check();

			return "Messages being checked!";
		}

		/// <summary>
		/// Expects each message's MsgData to hold a msg_data dictionary with the data and moreData
		/// keys that SendTestMessage puts in its payload.
		/// </summary>
		protected virtual void OnCheckForMessages(List<gtMessage> messages)
		{
			gtLogger.Log("network", "Got {0} messages", messages.Count);

			foreach (gtMessage message in messages)
			{
				Dictionary<string, object> data = message.MsgData["msg_data"] as Dictionary<string, object>;
				gtLogger.Log("network", "Msg Id: {0} data: {1} moreData: {2}", message.Id, data["data"], data["moreData"]);
			}
		}		

		/// <summary>
		/// The reply is Done whatever the arguments are.
		/// </summary>
		protected virtual string TestServerCommand(string commandName, string[] args)
		{
			string fullString = string.Empty;

			foreach(string s in args)
			{
				fullString += s;
			}

			return "Done";
		}

		/// <summary>
		/// Builds a three-part report: the web build server address, the webBuildFolder preference
		/// (an empty or missing value reads as not set) and the webBuildVersion preference, which
		/// reads as 0 when never stored. A networking note is appended when networking is disabled.
		/// </summary>
		protected virtual string DisplayWebBuildInformation(string commandName, string[] args)
		{
			string outputText = string.Empty;

			if (string.IsNullOrEmpty(gtNetworkManager.Instance.webBuildServerAddress))
			{
				outputText = "Server Address is not currently set.\n";
			}
			else
			{
				outputText = "Current Server Address is: " + gtNetworkManager.Instance.webBuildServerAddress + "\n";
			}

			if (string.IsNullOrEmpty(PlayerPrefs.GetString("webBuildFolder")))
			{
				outputText += "Web Build folder is not currently set.\n";
			}
			else
			{
				outputText = outputText + "Current Web Build folder is: " + PlayerPrefs.GetString("webBuildFolder") + "\n";
			}

			outputText = outputText + "Current version number being used is: " + PlayerPrefs.GetInt("webBuildVersion");

			if (GameManager.Instance.disableNetwork)
			{
				outputText += "\nNote: Networking is currently disabled.";
			}
			
			return outputText;
		}

		/// <summary>
		/// Stores args[0] as webBuildFolder and calls PlayerPrefs.Save so the value is written to
		/// disk at once.
		/// </summary>
		protected virtual string SetWebBuildFolder(string commandName, string[] args)
		{
			if (args.Length == 0)
				return "Missing argument.";

			string web_build_folder = args[0];
			PlayerPrefs.SetString("webBuildFolder", web_build_folder);
			PlayerPrefs.Save();
			string outputText = "Web build folder set to " + web_build_folder;
			if (GameManager.Instance.disableNetwork)
			{
				outputText += "\nNote: Networking is currently disabled.";
			}
			return outputText;
		}

		/// <summary>
		/// Writing an empty folder is what disables web builds here: DisplayWebBuildInformation
		/// treats an empty webBuildFolder as not set.
		/// </summary>
		protected virtual string DisableWebBuildFolder(string commandName, string[] args)
		{
			PlayerPrefs.SetString("webBuildFolder", string.Empty);

			string outputText = "Web Builds disabled.";
			if (GameManager.Instance.disableNetwork)
			{
				outputText += "\nNote: Networking is currently disabled.";
			}
			return outputText;
		}

		/// <summary>
		/// Converts args[0] with Convert.ToInt32, stores it as webBuildVersion and saves
		/// PlayerPrefs immediately.
		/// </summary>
		protected virtual string SetWebBuildVersion(string commandName, string[] args)
		{
			if (args.Length == 0)
				return "Missing argument.";

			int web_build_version = System.Convert.ToInt32(args[0]);
			PlayerPrefs.SetInt("webBuildVersion", web_build_version);
			PlayerPrefs.Save();
			string outputText = "Set the version number to use with web build packs to " + web_build_version;
			if (GameManager.Instance.disableNetwork)
			{
				outputText += "\nNote: Networking is currently disabled.";
			}
			return outputText;
		}

		/// <summary>
		/// Clears the console output, then stores 1 as message_check_delay; the reply describes
		/// this as checking for messages every second.
		/// </summary>
		protected virtual string WebConsoleMode(string commandName, string[] args)
		{
			ClearCommands("clear", args);
			PlayerPrefs.SetInt("message_check_delay", 1);
			return "Web Console Mode On! Device will check for messages every second!";
		}

		/// <summary>
		/// Toggles webbuildlogging between 0 and 1; a missing key counts as 0, so the first call
		/// turns logging on.
		/// </summary>
		private string ToggleWebBuildLogging(string commandName, string[] args)
		{
			int pref = PlayerPrefs.GetInt("webbuildlogging", 0);
			string toggleType = "on";

			if (pref == 0)
			{
				pref = 1;
			}
			else
			{
				pref = 0;
				toggleType = "off";
			}

			PlayerPrefs.SetInt("webbuildlogging", pref);

			string outputText = "Web build logging has been toggled " + toggleType + ".";
			if (GameManager.Instance.disableNetwork)
			{
				outputText += "\nNote: Networking is currently disabled.";
			}
			return outputText;
		}

		/// <summary>
		/// A disable_auto_update_wb value greater than 0 means auto updates are off; any positive
		/// value is reset to 0, and 0 or a missing key becomes 1.
		/// </summary>
		private string ToggleAutoWebBuilds(string commandName, string[] args)
		{
			int pref = PlayerPrefs.GetInt("disable_auto_update_wb");
			if (pref > 0)
			{
				PlayerPrefs.SetInt("disable_auto_update_wb", 0);
				return "Auto updating of web builds has been turned ON.";
			}
			PlayerPrefs.SetInt("disable_auto_update_wb", 1);
			return "Auto updating of web builds has been turned OFF.";
		}

		/// <summary>
		/// Takes exactly one chat tree file name and uses the tree's first node: every requirement
		/// of that node is set in the variable table to the first entry of its ranges, then the
		/// node's locationName is looked up as a location id and a scene transition starts. Each
		/// step is added to the reply; if the location isn't found, the variables stay set and the
		/// reply says the scene failed to load.
		/// </summary>
		protected virtual string UnlockQuest(string commandName, string[] args)
		{
			if (args.Length != 1)
				return "Usage: ulq <quest_file>";

			ChatTreeData data = gtChatDataManager.Instance.GetChatTree(args[0]);
			if (data == null)
				return string.Format("File with name \"{0}\" does not exist of does not contain any chats.", args[0]);

			string outputText = string.Format("Unlocking quest: \"{0}\"\n", args[0]);

			string questStartSceneName = data.nodes[0].locationName;
			List<ChatRequirementItem> questStartRequirements = data.nodes[0].requirements;

			for (int i = 0; i < questStartRequirements.Count; i++)
			{
				outputText += string.Format("- Setting \"{0}\" to {1}\n",
					questStartRequirements[i].requirementName,
					questStartRequirements[i].ranges[0]);
				GameManager.Instance.GetGtComponent<gtVariableTable>().SetValue(questStartRequirements[i].requirementName, questStartRequirements[i].ranges[0]);
			}

			gtLocationData locationData = GameManager.Instance.GetGtComponent<gtSceneManager>().GetLocationDataFromLocationId(questStartSceneName);
			if (locationData != null)
			{
				outputText += string.Format("- Loading unity scene: \"{0}\"", questStartSceneName);
				gtSceneManager.Instance.StartSceneTransition(locationData);
			}
			else
			{
				outputText += string.Format("- Failed to load unity scene: \"{0}\"", questStartSceneName);
			}

			return outputText;
		}

		/// <summary>
		/// Shared by loc and loclist. loc matches args[0] against each scene's UniqueId and starts
		/// the transition for the first match. loclist prints every scene's UniqueId and SceneName
		/// with rich-text colour tags. Any other command name gets an error reply.
		/// </summary>
		protected virtual string LocationDebugCommand(string commandName, string[] args)
		{
			gtLocationData[] allScenes = GameManager.GetScenesInBuild();

			if(commandName == "loc")
			{
				if (args.Length < 1)
					return "Usage: loc <scene file name>";

				// Returns on the first matching UniqueId, so a later scene with the same id is
				// never chosen.
				for (int i = 0; i < allScenes.Length; i++)
				{
					if(allScenes[i].UniqueId == args[0])
					{
						gtSceneManager.Instance.StartSceneTransition(allScenes[i]);
						return string.Format("Changing location to {0}", allScenes[i].UserFacingSceneName);
					}
				}
				return "No scene found, make sure it exists in the build settings";
			}
			else if (commandName == "loclist")
			{
				string resultString = "Scenes:\n";
				for (int i = 0; i < allScenes.Length; i++)
				{
					resultString += string.Format("\t<color=#00ff00ff>{0}</color> - [<color=#E6E600>Scene Name</color>:\"{1}\"]\n",
						allScenes[i].UniqueId, allScenes[i].SceneName);
				}

				return resultString;
			}
			else
			{
				return "Bad location command";
			}
		}

		/// <summary>
		/// Starts a transition to the current location's own data, which reloads it.
		/// </summary>
		protected virtual string ReloadLocation(string commandName, string[] args)
		{
			gtSceneManager.Instance.StartSceneTransition(gtLocation.CurrentLocation.Data);
			return "Reloading location";
		}

		/// <summary>
		/// Converts minutes to seconds before applying: "timeskip 5" passes 300 to SetDebugOffset.
		/// It also zeroes GameManager.LastUpdateTime first and then notifies GameManager through
		/// DEBUG_TimeSkipped.
		/// </summary>
		static string DebugTimeOffsetCommandMinutes(string commandName, string[] args)
		{
			if (args.Length < 1)
			{
				return "Usage: timeskip <time in minutes>";
			}
			int time;
			if (!int.TryParse(args[0], out time))
			{
				return "Bad time format";
			}
			time *= 60;

			GameManager.Instance.LastUpdateTime = 0;

			gtTime.SetDebugOffset(time);
			GameManager.Instance.DEBUG_TimeSkipped();

			return string.Format("Added {0} seconds to the time offset", time);
		}

		/// <summary>
		/// Seconds are used as given: "timeskips 90" passes 90, followed by the same
		/// DEBUG_TimeSkipped notification.
		/// </summary>
		static string DebugTimeOffsetCommandSeconds(string commandName, string[] args)
		{
			if (args.Length < 1)
			{
				return "Usage: timeskips <time in seconds>";
			}
			int time;
			if (!int.TryParse(args[0], out time))
			{
				return "Bad time format";
			}

			gtTime.SetDebugOffset(time);
			GameManager.Instance.DEBUG_TimeSkipped();

			return string.Format("Added {0} seconds to the time offset", time);
		}

		/// <summary>
		/// Hours are multiplied by 3600: "timeskiph 2" passes 7200.
		/// </summary>
		static string DebugTimeOffsetCommandHours(string commandName, string[] args)
		{
			if (args.Length < 1)
			{
				return "Usage: timeskiph <time in hours>";
			}
			int time;
			if (!int.TryParse(args[0], out time))
			{
				return "Bad time format";
			}
			time *= 3600;
			gtTime.SetDebugOffset(time);
			GameManager.Instance.DEBUG_TimeSkipped();

			return string.Format("Added {0} seconds to the time offset", time);
		}

		/// <summary>
		/// Clears the debug offset through ResetDebugOffset; no GameManager notification is sent.
		/// </summary>
		static string DebugTimeOffsetCommandNow(string commandName, string[] args)
		{
			gtTime.ResetDebugOffset();
			return "Setting time offset to zero";
		}

		/// <summary>
		/// Computes the offset needed to reach the requested epoch second from
		/// SecondsSince1970(true), the value DebugTimeCommand shows when given an argument. The
		/// uint subtraction wraps in an unchecked context and the cast to int gives the signed
		/// difference: new 400 and current 1000 give 4294966696, which casts to -600. The offset is
		/// reset before the delta is applied, and the reply reads the time back with false.
		/// </summary>
		static string DebugTimeSetCommand(string commandName, string[] args)
		{
			if (args.Length < 1)
			{
				return "Usage: settime <time in epoch time>";
			}

			uint newTime = uint.Parse(args[0]);
			uint curTime = gtTime.SecondsSince1970(true);
			int timeDelta = (int)(newTime - curTime);
			gtTime.ResetDebugOffset();
			gtTime.SetDebugOffset(timeDelta);
			return "Time is now " + gtTime.SecondsSince1970(false);
		}

		/// <summary>
		/// Any argument switches to SecondsSince1970(true), which the command description calls raw
		/// time; without one the false variant is shown.
		/// </summary>
		static string DebugTimeCommand(string commandName, string[] args)
		{
			return "Current time: " + gtTime.SecondsSince1970(args.Length > 0);
		}

		/// <summary>
		/// Needs exactly one name and checks that a project definition with it exists before
		/// starting the project.
		/// </summary>
		protected virtual string StartProject(string commandName, string[] args)
		{
			if (args.Length != 1)
				return "Usage: proj <project_name>";

			if (gtProjectManager.Instance.GetProjectDefinition(args[0]) == null)
				return "Project with the given name does not exist";

			gtProjectManager.Instance.StartProject(args[0]);

			return "Project started";
		}

		/// <summary>
		/// Reads the name before EndProject so the reply can still report it.
		/// </summary>
		protected virtual string CancelProject(string commandName, string[] args)
		{
			if (gtProjectManager.Instance.CurrentActiveProject == null)
				return "There is no active project in the current scene";

			string projectName = gtProjectManager.Instance.CurrentActiveProject.ProjectDefinition.Name;
			gtProjectManager.Instance.EndProject(gtProjectManager.Instance.CurrentActiveProject);

			return string.Format("Project ended: \"{0}\"", projectName);
		}

		/// <summary>
		/// Lists the active project's task categories, marking the one whose SceneName equals the
		/// current location's UniqueId, then appends the task manager's task dump. With no active
		/// project a notice precedes the dump.
		/// </summary>
		protected virtual string PrintProjectTasks(string commandName, string[] args)
		{
			string outputText = "Printing all tasks in the current scene\n\n";

			if (gtProjectManager.Instance.CurrentActiveProject == null)
			{
				outputText += "<b>No active project in the current scene</b>\n\n";
			}
			else
			{
				outputText += string.Format("<b>Active Project:</b> {0}, <b>Task Categories:</b>\n", gtProjectManager.Instance.CurrentActiveProject.ProjectDefinition.Name);

				foreach (var scene in gtProjectManager.Instance.CurrentActiveProject.ProjectDefinition.ProjectScenes)
				{
					outputText += string.Format("\t{0}", scene.TaskCategory.CategoryId);
					if (scene.SceneName == gtLocation.CurrentLocation.Data.UniqueId)
					{
						outputText += " (current scene)";
					}
					outputText += "\n";
				}
				outputText += "\n";
			}
			outputText += gtTaskManager.Instance.DebugPrintTasks();

			return outputText;
		}

		/// <summary>
		/// Prints running project instances first, then every project definition, so a name can
		/// appear in both lists.
		/// </summary>
		protected virtual string ListAllProjects(string commandName, string[] args)
		{
			string outputText = "Printing all project definitions\n\n";

			outputText += "<b>Active Projects:</b>\n";
			foreach (var project in gtProjectManager.Instance.ProjectInstances)
			{
				outputText += string.Format("\t{0}\n", project.ProjectDefinition.Name);
			}

			outputText += "\n<b>All Projects:</b>\n";
			foreach (var projectDef in gtProjectManager.Instance.ProjectDefinitions)
			{
				outputText += string.Format("\t{0}\n", projectDef.Name);
			}

			return outputText;
		}

		/// <summary>
		/// Estimates how far the active project is from its target. Target and duration come from
		/// DateData for date projects and from ProjectRole otherwise. Remaining seconds are the
		/// duration minus the time since StartTime. Since target * (Progress / target) equals
		/// Progress, the deficit is target minus Progress minus the energy still available: target
		/// 100, Progress 40, energy 10 and 3000 seconds left give 100 - 40 - 20 = 40.
		/// </summary>
		protected virtual string PrintProjectDeficit(string commandName, string[] args)
		{
			if (gtProjectManager.Instance.CurrentActiveProject == null)
				return "There is no active project in the current scene";

			gtProjectManager.ProjectInstance instance = gtProjectManager.Instance.CurrentActiveProject;

			double target;
			if(instance.IsDate)
			{
				target = instance.DateData.TargetPerformance;
			}
			else
			{
				target = instance.ProjectRole.TargetPerformance;
			}
			double currentMoxie = GameManager.Instance.GetGtComponent<Player>().Data.Energy;

			uint totalProjectTime = (uint)instance.ProjectRole.TimeSeconds - (gtTime.SecondsSince1970() - instance.StartTime);
			if (instance.IsDate)
			{
				totalProjectTime = (uint)instance.DateData.Duration - (gtTime.SecondsSince1970() - instance.StartTime);
			}
			else
			{
				totalProjectTime = (uint)instance.ProjectRole.TimeSeconds - (gtTime.SecondsSince1970() - instance.StartTime);
			}
			// Each 300 remaining seconds adds one to the current energy; dividing by 300d keeps
			// the fraction, so 450 seconds left adds 1.5.
			double totalMoxiePossible = currentMoxie + (totalProjectTime / 300d);

			double progress = instance.Progress / target;
			double deficit = target - (target * progress) - totalMoxiePossible;

			// Rounded to the nearest whole number; a negative result means the available energy
			// exceeds what is still missing.
			return "Calculated deficit is " + (int)System.Math.Round(deficit);
		}

		/// <summary>
		/// On a non-numeric amount TryParse leaves amount at 0, so nothing is added and the reply
		/// reports 0 XP.
		/// </summary>
		private string GivePlayerXp(string commandName, string[] args)
		{
			if (args.Length == 0)
			{
				return "usage: xp <xp amount>";
			}
			int amount;
			if(int.TryParse(args[0], out amount))
			{
				GameManager.Instance.GetGtComponent<Player>().Data.IncrementValue("xp", amount);
			}

			return "Gave the player " + amount + " XP.";
		}

		/// <summary>
		/// Passes the parsed level to DebugSetCurrentLevel; a non-numeric argument changes nothing
		/// and the reply shows 0.
		/// </summary>
		private string SetPlayerLevel(string commandName, string[] args)
		{
			if (args.Length == 0)
			{
				return "usage: level <lvl to set>";
			}
			int amount;
			if (int.TryParse(args[0], out amount))
			{
				GameManager.Instance.GetGtComponent<Player>().Data.DebugSetCurrentLevel(amount);
			}

			return "Set the player's level to " + amount + ".";
		}

		/// <summary>
		/// With no argument it reports current energy and the maximum for the player's current
		/// level; with an amount it calls GainEnergy, and a non-numeric amount changes nothing.
		/// </summary>
		private string GivePlayerEnergy(string commandName, string[] args)
		{
			if (args.Length == 0)
			{
				int energy = GameManager.Instance.GetGtComponent<Player>().Data.Energy;
				int maxEnergy = GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevelData.MaxEnergy;
				return string.Format("energy: {0}/{1}", energy, maxEnergy);
			}
			int amount;
			if (int.TryParse(args[0], out amount))
			{
				GameManager.Instance.GetGtComponent<Player>().Data.GainEnergy(amount);
			}

			return "Gave the player " + amount + " energy.";
		}

		/// <summary>
		/// Spends the player's full current energy amount through SpendEnergy.
		/// </summary>
		private string NullifyPlayerEnergy(string commandName, string[] args)
		{
			Player player = GameManager.Instance.GetGtComponent<Player>();
			player.Data.SpendEnergy(player.Data.Energy);
			return "Player's energy drained.";
		}

		/// <summary>
		/// Flips the static gtUIManager.UIVisibility flag and passes the new value to the UI
		/// manager instance.
		/// </summary>
		protected string ToggleUIVisibility(string commandName, string[] args)
		{
			bool val = gtUIManager.UIVisibility = !gtUIManager.UIVisibility;

			gtUIManager.Instance.ToggleUIVisibility(val);

			return "UI visibility toggled " + (val ? "on." : "off.");
		}

		/// <summary>
		/// Needs a reward type; giftbox also needs an amount and a giftbox id. The amount defaults
		/// to 1 and must parse when present. A giftbox id must be a key in the gacha data's
		/// Giftboxes. The reward type string is hashed with gtHelpers.Hash before GenerateReward,
		/// and the reward spawns at the main camera's position.
		/// </summary>
		private string SpawnReward(string commandName, string[] args)
		{
			if (args.Length < 1)
			{
				return string.Format("Usage: {0} <rewardType> <amount>", commandName);
			}
			// This check comes first because args[2] is read further down without another length
			// test.
			if(args[0] == "giftbox" && args.Length < 3)
			{
				return string.Format("Usage: {0} giftbox <amount> <giftboxID>", commandName);
			}
		
			string rewardType = args[0];
			int rewardAmount = 1;
			if (args.Length > 1 && !int.TryParse(args[1], out rewardAmount))
			{
				return string.Format("Usage: {0} <rewardType> <amount>", commandName);
			}

			if (rewardType == "giftbox")
			{
				string giftBoxId = args[2];
				if (GameManager.Instance.GetGtComponent<GachaManager>().Data.Giftboxes.ContainsKey(giftBoxId))
				{
					GameManager.Instance.GetGtComponent<gtRewardManager>().GenerateReward(Camera.main.transform.position, gtHelpers.Hash(rewardType), rewardAmount, giftBoxId, true);
				}
				else
				{
					return string.Format("Giftbox with id = {0} does not exist.", giftBoxId);
				}
			}
			else
			{
				GameManager.Instance.GetGtComponent<gtRewardManager>().GenerateReward(Camera.main.transform.position, gtHelpers.Hash(rewardType), rewardAmount, string.Empty, true);
			}

			return string.Format("Spawning {0} reward objects of type {1}", rewardAmount, rewardType);
		}

		/// <summary>
		/// Needs an event name and an integer value; up to three sort tags may follow, each null
		/// when absent. The player's current level is sent with the event.
		/// </summary>
		private string AnaLogEvent(string commandName, string[] args)
		{
			string usage = string.Format("Usage: {0} {1}", commandName, "<event name> <value> [sort tag 1] [sort tag 2] [sort tag 3]");
			if (args.Length < 2)
			{
				return usage;
			}

			int value = 0;
			if(!int.TryParse(args[1], out value))
			{
				return string.Format("Unable to parse value.\n{0}", usage);
			}

			string sortTag1 = null;
			if(args.Length > 2)
			{
				sortTag1 = args[2];
			}

			string sortTag2 = null;
			if (args.Length > 3)
			{
				sortTag2 = args[3];
			}

			string sortTag3 = null;
			if (args.Length > 4)
			{
				sortTag3 = args[4];
			}

			int level = GameManager.Instance.GetGtComponent<gtPlayer>().Data.CurrentLevel;

			GameManager.Instance.GetGtComponent<gtAnalyticsManager>().LogEvent(args[0], sortTag1, sortTag2, sortTag3, level, value);

			return "Fired generic analytics event.";
		}

		/// <summary>
		/// Needs six arguments: price in cents, product id, mission id, mission type and two
		/// integer balances; optional seconds in game (default 0) and tier (null when absent)
		/// follow. Product id, mission id and mission type pass through as strings.
		/// </summary>
		private string AnaLogIap(string commandName, string[] args)
		{
			string usage = string.Format("Usage: {0} {1}", commandName, "<price in US cents> <productId> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [secondsInGame] [tier]");
			if(args.Length < 6)
			{
				return usage;
			}

			int price = 0;
			if (!int.TryParse(args[0], out price))
			{
				return string.Format("Unable to parse price in US cents.\n{0}", usage);
			}

			int hardCurrencyBalance = 0;
			if(!int.TryParse(args[4], out hardCurrencyBalance))
			{
				return string.Format("Unable to parse hard currency balance.\n{0}", usage);
			}

			int softCurrencyBalance = 0;
			if(!int.TryParse(args[5], out softCurrencyBalance))
			{
				return string.Format("Unable to parse soft currency balance.\n{0}", usage);
			}

			int secondsInGame = 0;
			if (args.Length > 6 && !int.TryParse(args[6], out secondsInGame))
			{
				return string.Format("Unable to parse seconds in game.\n{0}", usage);
			}

			string tier = null;
			if(args.Length > 7)
			{
				tier = args[7];
			}

			GameManager.Instance.GetGtComponent<gtAnalyticsManager>().LogIAP(price, args[1], args[2], args[3], tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, null);

			return "Fired iap analytics event.";
		}

		/// <summary>
		/// Needs nine arguments. The currency must exactly match a name of the source-type enum,
		/// checked against Enum.GetNames before Enum.Parse so an unknown name returns a message
		/// instead of reaching Parse. args[3] to args[6] pass through as strings; balances come
		/// from args[7] and args[8], then an optional tier and optional seconds in game.
		/// </summary>
		private string AnaLogCurrencySource(string commandName, string[] args)
		{
			string usage = string.Format("Usage: {0} {1}", commandName, "<cost> <currency> <thirdCurrencyName> <source> <sourceType> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [tier] [secondsInGame]");
			if (args.Length < 9)
			{
				return usage;
			}

			int cost = 0;
			if (!int.TryParse(args[0], out cost))
			{
				return string.Format("Unable to parse cost.\n{0}", usage);
			}

			Zenmetor.ZenmetorAnalytic.CurrencySourceType currency = Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE;
			List<string> typeNames = new List<string>(Enum.GetNames(typeof(Zenmetor.ZenmetorAnalytic.CurrencySourceType)));
			if (!typeNames.Contains(args[1]))
			{
				return string.Format("Unable to parse currency. Please use one of the following: {0}, {1}, {2}\n{3}", Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE, Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE, Zenmetor.ZenmetorAnalytic.CurrencySourceType.TC_SOURCE, usage);
			}
			currency = (Zenmetor.ZenmetorAnalytic.CurrencySourceType)System.Enum.Parse(typeof(Zenmetor.ZenmetorAnalytic.CurrencySourceType), args[1]);
			// A third currency name is required only for TC_SOURCE; typing the word null counts as
			// missing.
			if(currency == Zenmetor.ZenmetorAnalytic.CurrencySourceType.TC_SOURCE && args[2] == "null")
			{
				return string.Format("Please specify third currency name if using TC_SOURCE.\n{0}", usage);
			}

			int hardCurrencyBalance = 0;
			if (!int.TryParse(args[7], out hardCurrencyBalance))
			{
				return string.Format("Unable to parse hard currency balance.\n{0}", usage);
			}

			int softCurrencyBalance = 0;
			if (!int.TryParse(args[8], out softCurrencyBalance))
			{
				return string.Format("Unable to parse soft currency balance.\n{0}", usage);
			}

			string tier = null;
			if (args.Length > 9)
			{
				tier = args[9];
			}

			int secondsInGame = 0;
			if (args.Length > 10 && !int.TryParse(args[10], out secondsInGame))
			{
				return string.Format("Unable to parse seconds in game.\n{0}", usage);
			}

			GameManager.Instance.GetGtComponent<gtAnalyticsManager>().LogCurrencySource(cost, currency, args[2], args[3], args[4], args[5], args[6], tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, null);

			return "Fired currency source analytics event.";
		}

		/// <summary>
		/// Same argument layout and checks as AnaLogCurrencySource, using the sink-type enum; item
		/// and item category take the place of source and source type.
		/// </summary>
		private string AnaLogCurrencySink(string commandName, string[] args)
		{
			string usage = string.Format("Usage: {0} {1}", commandName, "<cost> <currency> <thirdCurrencyName> <item> <itemCategory> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [tier] [secondsInGame]");
			if (args.Length < 9)
			{
				return usage;
			}

			int cost = 0;
			if (!int.TryParse(args[0], out cost))
			{
				return string.Format("Unable to parse cost.\n{0}", usage);
			}

			Zenmetor.ZenmetorAnalytic.CurrencySinkType currency = Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK;
			List<string> typeNames = new List<string>(Enum.GetNames(typeof(Zenmetor.ZenmetorAnalytic.CurrencySinkType)));
			if (!typeNames.Contains(args[1]))
			{
				return string.Format("Unable to parse currency. Please use one of the following: {0}, {1}, {2}\n{3}", Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, Zenmetor.ZenmetorAnalytic.CurrencySinkType.SC_SINK, Zenmetor.ZenmetorAnalytic.CurrencySinkType.TC_SINK, usage);
			}
			currency = (Zenmetor.ZenmetorAnalytic.CurrencySinkType)System.Enum.Parse(typeof(Zenmetor.ZenmetorAnalytic.CurrencySinkType), args[1]);
			if (currency == Zenmetor.ZenmetorAnalytic.CurrencySinkType.TC_SINK && args[2] == "null")
			{
				return string.Format("Please specify third currency name if using TC_SOURCE.\n{0}", usage);
			}

			int hardCurrencyBalance = 0;
			if (!int.TryParse(args[7], out hardCurrencyBalance))
			{
				return string.Format("Unable to parse hard currency balance.\n{0}", usage);
			}

			int softCurrencyBalance = 0;
			if (!int.TryParse(args[8], out softCurrencyBalance))
			{
				return string.Format("Unable to parse soft currency balance.\n{0}", usage);
			}

			string tier = null;
			if (args.Length > 9)
			{
				tier = args[9];
			}

			int secondsInGame = 0;
			if (args.Length > 10 && !int.TryParse(args[10], out secondsInGame))
			{
				return string.Format("Unable to parse seconds in game.\n{0}", usage);
			}

			GameManager.Instance.GetGtComponent<gtAnalyticsManager>().LogCurrencySink(cost, currency, args[2], args[3], args[4], args[5], args[6], tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, null);

			return "Fired currency sink analytics event.";
		}

		/// <summary>
		/// Needs six arguments. The resolution must exactly match a mission-resolution enum name;
		/// failure reason, mission id and mission type pass through as strings, followed by the two
		/// integer balances. The optional pair comes as tier then seconds, as in the currency
		/// commands, whereas logiap takes seconds before tier.
		/// </summary>
		private string AnaLogMission(string commandName, string[] args)
		{
			string usage = string.Format("Usage: {0} {1}", commandName, "<resolution> <failureReason> <missionId> <missionType> <hardCurrencyBalance> <softCurrencyBalance> [tier] [secondsInGame]");
			if (args.Length < 6)
			{
				return usage;
			}

			Zenmetor.ZenmetorAnalytic.MissionResolution resolution = Zenmetor.ZenmetorAnalytic.MissionResolution.MISSION_FAILED;
			List<string> typeNames = new List<string>(Enum.GetNames(typeof(Zenmetor.ZenmetorAnalytic.MissionResolution)));
			if (!typeNames.Contains(args[0]))
			{
				return string.Format("Unable to parse resolution. Please use one of the following: {0}, {1}, {2}\n{3}", Zenmetor.ZenmetorAnalytic.MissionResolution.MISSION_STARTED, Zenmetor.ZenmetorAnalytic.MissionResolution.MISSION_COMPLETED, Zenmetor.ZenmetorAnalytic.MissionResolution.MISSION_FAILED, usage);
			}
			resolution = (Zenmetor.ZenmetorAnalytic.MissionResolution)System.Enum.Parse(typeof(Zenmetor.ZenmetorAnalytic.MissionResolution), args[0]);

			int hardCurrencyBalance = 0;
			if (!int.TryParse(args[4], out hardCurrencyBalance))
			{
				return string.Format("Unable to parse hard currency balance.\n{0}", usage);
			}

			int softCurrencyBalance = 0;
			if (!int.TryParse(args[5], out softCurrencyBalance))
			{
				return string.Format("Unable to parse soft currency balance.\n{0}", usage);
			}

			string tier = null;
			if (args.Length > 6)
			{
				tier = args[6];
			}

			int secondsInGame = 0;
			if (args.Length > 7 && !int.TryParse(args[7], out secondsInGame))
			{
				return string.Format("Unable to parse seconds in game.\n{0}", usage);
			}

			GameManager.Instance.GetGtComponent<gtAnalyticsManager>().LogMissionResolution(resolution, args[1], args[2], args[3], tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, null);

			return "Fired mission resolution analytics event.";
		}

		/// <summary>
		/// Needs a step name and an integer step number; seconds in game is optional and defaults
		/// to 0.
		/// </summary>
		private string AnaLogTutorialStep(string commandName, string[] args)
		{
			string usage = string.Format("Usage: {0} {1}", commandName, "<stepName> <stepNumber> [secondsInGame]");
			if (args.Length < 2)
			{
				return usage;
			}
			
			int stepNumber = 0;
			if (!int.TryParse(args[1], out stepNumber))
			{
				return string.Format("Unable to parse step number.\n{0}", usage);
			}

			int secondsInGame = 0;
			if (args.Length > 2 && !int.TryParse(args[2], out secondsInGame))
			{
				return string.Format("Unable to parse seconds in game.\n{0}", usage);
			}

			GameManager.Instance.GetGtComponent<gtAnalyticsManager>().LogTutorialStepComplete(args[0], stepNumber, secondsInGame, null);

			return "Fired tutorial step analytics event.";
		}
	}
}
