/*
 * Registers a large set of developer console commands with torveLioConsole and implements each one
 * as a static handler that takes the command name and its argument array and returns the string
 * the console shows. AddCommands does the registration once, guarded by a static flag, and also
 * subscribes a logger to the social share completion event. Most handlers fetch a game component
 * through GameManager.Instance.GetGtComponent, check the argument count and parsing, change
 * player, NPC, quest, project or variable-table state, and return a usage message on bad input. A
 * few keep static state between calls: the animation pause flag, the task-options close flag, and
 * IAP event subscriptions that the purchase and restore handlers remove themselves.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.torveLio;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Utilities;
using pellaNo.Web;

public class DebugCommandManager
{
	/// <summary>
	/// Pause state that ToggleAnimations flips; it starts true, so the first toggle disables every
	/// Animator it finds.
	/// </summary>
	private static bool animationsPlaying = true;
	/// <summary>
	/// Set on the first AddCommands call so that later calls register nothing again and do not
	/// attach a second share-event handler.
	/// </summary>
	private static bool commandsAdded = false;

	/// <summary>
	/// Registers each command's name, category, help text and handler. Each alias is added after
	/// the command it points to, and runs that same handler under a second name.
	/// </summary>
	public static void AddCommands()
	{
		if(commandsAdded == false)
		{
			commandsAdded = true;

			// Subscribes before any share command exists, so the share commands' outcomes are
			// logged by DebugShareEventCallback; the once-only guard above keeps this handler
			// attached a single time.
			GameManager.Instance.GetGtComponent<SocialManager>().ShareCompleteEvent += DebugShareEventCallback;

			// Unit-test commands for social share
			torveLioConsole.AddCommand("dipost", "unit-test", "Posts the passed args to the document interaction API", DebugShareAnything);
			// dipng is wired to DebugShareImage, which only returns a message and posts nothing.
			torveLioConsole.AddCommand("dipng", "unit-test", "Posts and image with the document interaction API", DebugShareImage);
			torveLioConsole.AddCommand("diinsta", "unit-test", "Posts and image with the bl api", DebugShareInsta);

			torveLioConsole.AddCommand("playerid", "debug", "Get your playerid", GetPlayerId);

			// Killswitch stuffs
			torveLioConsole.AddCommand("kill", "debug", "kill thing [0/1] View/Set a killswitch setting", KillSwitch);
			torveLioConsole.AddCommand("nkill", "debug", "Kill native SDK [0/1]", NativeKillSwitch);
			torveLioConsole.AddCommand("killswitches", "debug", "List out the killswitches and whether they are active.", KillSwitchOutput);

			// crash is mapped to DebugCrash, which calls Application.Quit rather than raising an
			// error.
			torveLioConsole.AddCommand("crash", "debug", "Calls GMan", DebugCrash);
			torveLioConsole.AddCommand("save", "debug", "Saves the game", SaveGameFunc);
			torveLioConsole.AddCommand("panim", "debug", "Toggles pausing location/character animations", ToggleAnimations);
			torveLioConsole.AddCommand("allitems", "debug", "Unlocks all customizations items", UnlockAllItems);

			// Includes a type for easier filtering of commands
			torveLioConsole.AddCommand("setv", "var", "Set a variable in the variable table", SetVariable);

			torveLioConsole.AddCommand("skiptut", "debug", "Skips tutorial", SkipTutorial);
			torveLioConsole.AddCommand("completegoal", "debug", "Instantly completes all goals of the oldest current quest.", CompleteGoal);
			torveLioConsole.AddCommand("togglefps", "debug", "Toggles the FPS hud's visibility.", ToggleFPS);
			torveLioConsole.AddCommand("queste", "debug", "Triggers a quest event. (Usage: queste <event name> <event params..>)", TriggerQuestEvent);
			torveLioConsole.AddCommand("friends", "debug", "Gives the player fake soulless friends.", ImSoLonely);
			torveLioConsole.AddCommand("playmovie", "debug", "Plays the test movie. (Usage: playmovie <movie name>. Movie name should be without the extension or version number underscore section)", PlayTestMovie);
			torveLioConsole.AddCommand("listquests", "debug", "(Usage: listquests <goaltype>) prints out a list of all quests that contain a goal of that type.", ListQuestsWithGoal);
			torveLioConsole.AddCommand("fbpop", "debug", "Displays the facebook login pop up", ShowFacebookLoginPopup);
			torveLioConsole.AddCommand("abgroup", "debug", "Sets or displays your AB Group", SetOrShowAbGroup);
			torveLioConsole.AddCommand("testfeature", "debug", "Tests opening the featured version of the customization screen.", TestOpenFeaturedScreen);

			// With this alias, typing toggle_pause runs the same ToggleAnimations handler as
			// panim; abgroup gets two aliases below in the same way.
			torveLioConsole.AddCommandAlias("panim", "toggle_pause");
			torveLioConsole.AddCommandAlias("abgroup", "ab");
			torveLioConsole.AddCommandAlias("abgroup", "ab_group");

			// Donut like Rich but for levels
			torveLioConsole.AddCommand("donut", "donut", "Like Rich, but levels and fame as well.", DonutRich);
			torveLioConsole.AddCommandAlias("donut", "rich2");

			// Currency
			torveLioConsole.AddCommand("addcash", "currency", "Increments the cash.", IncrementCash);
			torveLioConsole.AddCommand("addgems", "currency", "Increments the k-gems.", IncrementGems);
			torveLioConsole.AddCommand("rich", "currency", "Gives the player a ton of currency.", Rich);
			torveLioConsole.AddCommand("makepoor", "currency", "Makes the player poor", MakePoor);

			// Fame
			torveLioConsole.AddCommand("getfame", "fame", "Prints out the player's current fame.", GetPlayerFame);
			torveLioConsole.AddCommand("famei", "fame", "Increments the fame.", IncrementFame);
			torveLioConsole.AddCommand("famefml", "fame", "Creates a fame post.", CreatePostFameInfo);
			torveLioConsole.AddCommand("famef", "fame", "Simulates a real friend liking a post", FriendLikedPost);

			// Player
			torveLioConsole.AddCommand("getxp", "player", "Prints out the player's current xp.", GetPlayerXp);
			torveLioConsole.AddCommand("social", "scene", "Sets the current location to allow social people and re-loads the scene", SocialNotSocial);

			// Notification Tray Items
			torveLioConsole.AddCommand("ntq", "tray", "Queues an item with the given name", DebugQueueItem);
			torveLioConsole.AddCommand("ntr", "tray", "Removes an item from the queue (mainly used to test removing hud items)", DebugQueueItemRemove);

			// Watching Feed
			torveLioConsole.AddCommand("getSocialPosts", "social", "Generates a number of random posts with the \"All\" filter, and prints their information to the console.", GenRandomPosts_All);
			torveLioConsole.AddCommand("getSocialMePosts", "social", "Generates a number of random posts with the \"Me\" filter, and prints their information to the console.", GenRandomPosts_Me);
			torveLioConsole.AddCommand("likepost", "social", "Likes a post given the id. Usage: likepost <post_id>", LikePost);

			// Projects
			torveLioConsole.AddCommand("trpe", "Projects", "Toggles the player's eligability to receive random projects.", ToggleRandomProjectAvailability);
			torveLioConsole.AddCommand("startadate", "Projects", "Starts a test date.", TestDate);
			torveLioConsole.AddCommand("addcostar", "Projects", "Usage: tcp <npcid>. Adds an npc to the project in the current scene.", CostarTest);
			torveLioConsole.AddCommand("dumpme", "Projects", "Usage: dumpme <npcid>. Triggers a breakup call with the specified npc.", TestBreakup);
			torveLioConsole.AddCommand("makeup", "Projects", "Usage: makeup <npcid>. Triggers a makeup call with the npc if they are broken up with you.", TestMakeup);
			torveLioConsole.AddCommand("rushdelay", "Projects", "Usage: rushdelay <projectid>. Brings up the start now call if the project id is one of the delayed projects.", TestDelayRushCall);
			torveLioConsole.AddCommand("agent", "Projects", "Forces a random project call to occur.", ForceRandomProjectCall);
			torveLioConsole.AddCommand("prew", "Projects", "Adds project rewards to the active project in the current scene.", AddProjectRewards);
			torveLioConsole.AddCommand("reload_soft", "Scene", "Reloads the scene by character factories only", ReloadSoft);

			// NPC
			torveLioConsole.AddCommand("addcontact", "npc", "Adds the specificed npc to your contacts", AddFakeContact);
			torveLioConsole.AddCommand("rellevel", "npc", "Sets level of a relationship with an npc", SetRelLevel);
			torveLioConsole.AddCommand("relpoints", "npc", "Adds points to a relationship with an npc", SetRelPoints);
			torveLioConsole.AddCommand("relcurs", "npc", "Adds relationship points to an npc in the current project scene", AddRelationshipPoints);
			torveLioConsole.AddCommand("addrom", "npc", "Sets the contact as a romantic relationship", SetRomantic);
			torveLioConsole.AddCommand("addprof", "npc", "Sets the contact as a professional relationship", SetProfessional);

			// Headshots
			torveLioConsole.AddCommand("boomheadshot", "headshots", "Generates 1x and 2x headshots and uploads them to the headshot endpont.", GenerateHeadshots);
			torveLioConsole.AddCommand("getheadshot", "headshots", "Gets headshot uploaded to the headshot endpoint", GetHeadshots);
			torveLioConsole.AddCommand("sfr", "player", "Save player's friend record to server", SaveFriendRecord);
			torveLioConsole.AddCommand("home", "player", "Checks if the player is in a home they own", CheckPlayerHome);

			// Sounds
			torveLioConsole.AddCommand("playbgm", "audio", "Plays BGM given the sound category. Usage: playbgm <sound_category_name>", PlayBGM);
			torveLioConsole.AddCommand("playsounds", "audio", "Plays the given list of sounds. Usage: playsounds <sound name 1> <sound name 2> ...", PlaySounds);
			torveLioConsole.AddCommand("stopbgm", "audio", "Stops playing the current BGM", StopBGM);

			// Gender Options
			torveLioConsole.AddCommand("boymeetsworld", "player", "Swap the player to being the boy.", SwitchToBoy);
			torveLioConsole.AddCommand("girlmeetsworld", "player", "Swap the player to being the boy.", SwitchToGirl);

			// Mastery Commands
			torveLioConsole.AddCommand("mastery", "mastery", "Award progress to mastery", AwardMastery);
			torveLioConsole.AddCommandAlias("mastery", "addmastery");

			// Task options
			torveLioConsole.AddCommand("ttoc", "task", "Toggles the flag which determines wether the task options canvas closes after a single option is complete", ToggleTaskOptionClose);

			// Selfie Options
			torveLioConsole.AddCommand("selfieall", "selfie", "Unlock all selfie options", UnlockSelfieOptions);

			// Green Lantern
			torveLioConsole.AddCommand("addcontacts", "npc", "Adds X number of pro or rom contacts (eg. addcontacts 1 pro)", AddContacts);
			torveLioConsole.AddCommand("progpromo", "promo", "Adds X promo progress to promo", ProgressPromo);
			torveLioConsole.AddCommand("progcur", "promo", "Adds X promo progress to the first event promo found", ProgressCurrentEvent);
			torveLioConsole.AddCommand("glprog", "green_lantern", "Returns or adds to the current community progress", GreenLanternProgress);
			torveLioConsole.AddCommand("glgoal", "green_lantern", "Returns the current community goal and current goal index", GreenLanternGoal);

			// IAP
			torveLioConsole.AddCommand("listproducts", "iap", "Lists all available products that are available to purchase.", ListProducts);
			torveLioConsole.AddCommand("purchaseproduct", "iap", "Purchases a product.", PurchaseProduct);
			torveLioConsole.AddCommand("restorepurchases", "iap", "Restores purchases.", RestorePurchases);

			// Gacha
			torveLioConsole.AddCommand("gbprog", "gacha", "Progresses a giftbox. Usage: gbprog <giftboxId> <amount>", ProgressGiftbox);
			torveLioConsole.AddCommand("gbcol", "gacha", "Collect an item from a giftbox. Usage: gbcol <giftboxId> <itemId>", CollectGiftboxItem);
			torveLioConsole.AddCommand("gb", "gacha", "(Usage: gb <box name>) Opens the specified gift box", OpenGiftBox);
			torveLioConsole.AddCommandAlias("gbprog", "giftboxprog");

			// Ads
			torveLioConsole.AddCommand("mopub", "ads", "Fetches a mopub ad", FetchMopubAd);

            // Analytics
            torveLioConsole.AddCommand("totaltime", "game", "Gets the total time in game", GetTotalTime);
            torveLioConsole.AddCommand("sessiontime", "game", "Gets the current duration of this session", GetSessionTime);
            torveLioConsole.AddCommand("sessions", "game", "Gets the total number of game sessions", GetSessionCount);

            // Crossover
            torveLioConsole.AddCommand("cross_set", "crossover", "Sets a crossover var for this game", SetCrossoverVar);
            torveLioConsole.AddCommand("cross_get", "crossover", "Gets a crossover var from the specified game", GetCrossoverVar);
            torveLioConsole.AddCommand("cross_getall", "crossover", "Gets all crossover vars from the server", GetAllCrossoverVars);

			torveLioConsole.AddCommandAlias("cross_set", "xo_set");
			torveLioConsole.AddCommandAlias("cross_get", "xo_get");

            torveLioConsole.AddCommand("kkh", "crossover", "Launches KKH", LaunchKKH);
			// gludebug reads a file of pipe-separated commands and replays each one through the
			// command interpreter; see ReadZenmetorDebug.
			torveLioConsole.AddCommand("gludebug", "debug", "Executes pipe sperated cheats from gludebug", ReadZenmetorDebug);
		}
	}

	/// <summary>
	/// Reports the toggled flag only in debug builds; in any other build it is false, whatever
	/// ToggleTaskOptionClose has set.
	/// </summary>
	public static bool CloseTaskOptionsOnComplete
	{
		get
		{
			return gtApplication.IsDebugBuild() && closeTaskOptionsOnComplete;
		}
	}

	/// <summary>
	/// Works in three modes chosen by argument count. With none it prints usage, with one it
	/// reports the switch state, and with two or more it parses the second argument as an integer
	/// and sets the switch, where any value above zero means killed. For example, 'kill feed 2'
	/// kills feed, while 'kill feed 0' and 'kill feed -1' both clear it. Arguments after the second
	/// are ignored.
	/// </summary>
	public static string KillSwitch(string commandName, string[] args)
    {
        if (args.Length == 0)
        {
            return "kill thing [0/1]";
        } 

        if (args.Length == 1)
        {
            return args[0] + " is " + (KillSwitchManager.IsKilled(args[0]) ? " KILLED" : " NOT killed");
        }

        string key = args[0];

        int value = 0;
		if(int.TryParse(args[1], out value) == true)
		{
	        KillSwitchManager.SetKillSwitch(key, value > 0);

	        // A work around print out...
	        string output = gtCommandInterpreter.Instance.ProcessCommand("kill " + key);
	        return output;

		}
		else
		{
			return "'" + args[1] + "' is not a valid setting. use 0 or 1";
		}

    }

    /// <summary>
    /// Uses the same argument scheme as KillSwitch, but for native SDK switches. The set reply
    /// echoes the parsed integer rather than a boolean, so 'nkill x 5' reports 5 while setting x to
    /// killed.
    /// </summary>
    public static string NativeKillSwitch(string commandName, string[] args)
    {
		if (args.Length == 0)
		{
			return "nkill <sdk> [<0 or 1>]";
		}

		string sdk = args[0];

        if (args.Length == 1)
        {
            return sdk + " Killed: " + KillSwitchManager.Native_SDKIsKilled(sdk);
        }

		string setting = args[1];
		int value = 0;
		if(int.TryParse(setting, out value) == true)
		{
			KillSwitchManager.Native_KillSDK(sdk, value > 0);
            return sdk + " kill state: " + value;

		}
		else
		{
			return setting + " is not a valid setting. Use 0 or 1";
		}


    }


    /// <summary>
    /// Builds one line per switch from a fixed list of keys and writes 'active.' when IsKilled
    /// returns true for that key. Switches not in this list are never shown, so a new switch must
    /// be added here by hand to appear in the output.
    /// </summary>
    public static string KillSwitchOutput(string commandName, string[] args)
    {
    	string output = string.Empty;
    	output += "KillSwitch sdk_adcolony is " + (KillSwitchManager.IsKilled("sdk_adcolony") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_adjust is " + (KillSwitchManager.IsKilled("sdk_adjust") ? "active." : "inactive.") + "\n";
		output += "KillSwitch clock_cheating is " + (KillSwitchManager.IsKilled("clock_cheating") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_crittercism is " + (KillSwitchManager.IsKilled("sdk_crittercism") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_facebook is " + (KillSwitchManager.IsKilled("sdk_facebook") ? "active." : "inactive.") + "\n";
		output += "KillSwitch feed is " + (KillSwitchManager.IsKilled("feed") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_fyber is " + (KillSwitchManager.IsKilled("sdk_fyber") ? "active." : "inactive.") + "\n";
		output += "KillSwitch gacha is " + (KillSwitchManager.IsKilled("gacha") ? "active." : "inactive.") + "\n";
		output += "KillSwitch get_friends_on_resume is " + (KillSwitchManager.IsKilled("get_friends_on_resume") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_zenmetor_analytics is " + (KillSwitchManager.IsKilled("sdk_zenmetor_analytics") ? "active." : "inactive.") + "\n";
		output += "KillSwitch headshots_load is " + (KillSwitchManager.IsKilled("headshots_load") ? "active." : "inactive.") + "\n";
		output += "KillSwitch headshots_save is " + (KillSwitchManager.IsKilled("headshots_save") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_helpshift is " + (KillSwitchManager.IsKilled("sdk_helpshift") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_mopub is " + (KillSwitchManager.IsKilled("sdk_mopub") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_applovin is " + (KillSwitchManager.IsKilled("sdk_applovin") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_applovin_load is " + (KillSwitchManager.IsKilled("sdk_applovin_load") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_inmobi is " + (KillSwitchManager.IsKilled("sdk_inmobi") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_inmobi_load is " + (KillSwitchManager.IsKilled("sdk_inmobi_load") ? "active." : "inactive.") + "\n";
		output += "KillSwitch saving is " + (KillSwitchManager.IsKilled("saving") ? "active." : "inactive.") + "\n";
		output += "KillSwitch social_post_upload is " + (KillSwitchManager.IsKilled("social_post_upload") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_unity_ads is " + (KillSwitchManager.IsKilled("sdk_unity_ads") ? "active." : "inactive.") + "\n";
		output += "KillSwitch sdk_upsight is " + (KillSwitchManager.IsKilled("sdk_upsight") ? "active." : "inactive.") + "\n";
		output += "KillSwitch remove_dupe_goals is " + (KillSwitchManager.IsKilled("remove_dupe_goals") ? "active." : "inactive.") + "\n";
		output += "KillSwitch randomize_profs is " + (KillSwitchManager.IsKilled("randomize_profs") ? "active." : "inactive.") + "\n";

        return output;
    }

    /// <summary>
    /// Derives the file path by stripping an app-specific segment from the external files path and
    /// appending a dot-file name. Each line is split on '|' into separate commands, and commas
    /// inside each command become spaces, so a line 'addcash,500|famei,10' runs 'addcash 500' and
    /// then 'famei 10'. The outputs of all commands are joined with newlines, and a fixed
    /// completion line is appended whether or not a file was found.
    /// </summary>
    public static string ReadZenmetorDebug(string commandName, string[] args)
    {
		string gludebugFile = AJavaTools.GameInfo.GetExternalFilesPath().Replace("Android/data/com.zenmetor.kandk/files", string.Empty) + ".gludebug";

		string line = string.Empty;
		string retVal = string.Empty;

		if (System.IO.File.Exists(gludebugFile) || System.IO.Directory.Exists(gludebugFile))
		{
			System.IO.StreamReader file = new System.IO.StreamReader(gludebugFile);

			while ((line = file.ReadLine()) != null)
			{
				gtLogger.Log("CHEAT", "Line is " + line);
				string[] cheats = line.Split('|');

				foreach (string s in cheats)
				{
					string replaced = s.Replace(',', ' ');
					gtLogger.Log("CHEAT", "Executing cheat " + replaced);

					// Each piece goes back through the same interpreter as typed input, so any
					// registered command or alias can appear in the file.
					retVal += gtCommandInterpreter.Instance.ProcessCommand(replaced);
					retVal += "\n";
				}
			}

			// Releases the file handle once every line has been run.
			file.Close();
		}

        return retVal + "Done n dusted!!"; 
    }

    /// <summary>
    /// Passes false to SaveFriendRecord; GenerateHeadshots passes true to the same method.
    /// </summary>
    public static string SaveFriendRecord(string commandName, string[] args)
    {
        GameManager.Instance.GetGtComponent<Player>().SaveFriendRecord(false);
		return "saved!";
    }

    /// <summary>
    /// Returns PlayerOwnsHome's bool as the text 'True' or 'False', checked against the unique id
    /// of the current location.
    /// </summary>
    public static string CheckPlayerHome(string commandName, string[] args)
    {
        return GameManager.Instance.GetGtComponent<HomeManager>().PlayerOwnsHome(pellaNo.GameSystems.gtLocation.CurrentLocation.Data.UniqueId).ToString();
    }

    /// <summary>
    /// Looks the NPC up by the unique id in the first argument and adds it to contacts without
    /// changing its relationship type. SetRomantic and SetProfessional do the same and then also
    /// set the type.
    /// </summary>
    public static string AddFakeContact(string commandName, string[] args)
    {
    	NPCManager npcm = GameManager.Instance.GetGtComponent<NPCManager>();
    	NPC npc = npcm.GetNPCByUniqueId(args[0]);
    	if(npc != null)
    	{
    		npcm.AddNPCtoContacts(npc);
    		return "Added";
    	}
		return "NPC Not found";
    }

    /// <summary>
    /// Requires exactly two arguments: the NPC id, then a level that Convert.ToInt32 turns into the
    /// integer passed to RelationshipLevelUp.
    /// </summary>
    public static string SetRelLevel(string commandName, string[] args)
    {
    	if(args.Length != 2)
    	{
    		return "Usage: rellevel <npc_id> <level>";
    	}
    	NPCManager npcm = GameManager.Instance.GetGtComponent<NPCManager>();
    	NPC npc = npcm.GetNPCByUniqueId(args[0]);
    	if(npc != null)
    	{
    		npc.RelationshipLevelUp(System.Convert.ToInt32(args[1]));
    		return "Leveled up the relationship";
    	}
		return "NPC Not found";
    }

    /// <summary>
    /// Same shape as SetRelLevel, but the second argument is added to the NPC's relationship points
    /// instead of being used as a level.
    /// </summary>
    public static string SetRelPoints(string commandName, string[] args)
    {
    	if(args.Length != 2)
    	{
    		return "Usage: rellevel <npc_id> <points>";
    	}
    	NPCManager npcm = GameManager.Instance.GetGtComponent<NPCManager>();
    	NPC npc = npcm.GetNPCByUniqueId(args[0]);
    	if(npc != null)
    	{
    		npc.IncrementRelationshipPoints(System.Convert.ToInt32(args[1]));
    		return "Incremented Relationship Points";
    	}
		return "NPC Not found";
    }

    /// <summary>
    /// Finds the project tied to the current location id. It then picks the date NPC when the
    /// project is a date and the costar NPC otherwise, and adds the given points to that one NPC.
    /// For example, 'relcurs 10' in a date scene raises the date partner's points by 10.
    /// </summary>
    public static string AddRelationshipPoints(string commandName, string[] args)
    {
    	if(args.Length != 1)
    	{
    		return "Usage: relcurs <points>";
    	}
    	ProjectManager pm = GameManager.Instance.GetGtComponent<ProjectManager>();
    	ProjectManager.ProjectInstance curProject = pm.GetProjectInstanceForScene(pellaNo.GameSystems.gtLocation.CurrentLocation.Data.UniqueId);
    	if(curProject != null)
    	{
    		NPCManager npcm = GameManager.Instance.GetGtComponent<NPCManager>();
    		NPC npc = null;
    		if(curProject.IsDate)
			{
				npc = npcm.GetNPCByUniqueId(curProject.DateNpcId);
			}
			else
			{
				npc = npcm.GetNPCByUniqueId(curProject.CostarNpcId);
			}
			if(npc != null)
			{
				npc.IncrementRelationshipPoints(System.Convert.ToInt32(args[0]));
    			return "Incremented Relationship Points";
			}
			// Reached when the chosen slot resolves to no NPC, such as a project that is not a
			// date and has no costar.
			return "No NPC found";
    	}
		return "Be on a project with an NPC";
    }

    /// <summary>
    /// 'non_professional' is the relationship type string used for romantic contacts here, as well
    /// as in TestDate, TestBreakup and AddContacts.
    /// </summary>
    public static string SetRomantic(string commandName, string[] args)
    {
    	NPCManager npcm = GameManager.Instance.GetGtComponent<NPCManager>();
    	NPC npc = npcm.GetNPCByUniqueId(args[0]);
    	if(npc != null)
    	{
    		npcm.AddNPCtoContacts(npc);
    		npc.SetRelationshipType("non_professional");
    		return "Added romantic npc";
    	}
		return "NPC Not found";
    }

    /// <summary>
    /// Adds the NPC to contacts first, then sets the 'professional' type that CostarTest and
    /// AddContacts also use.
    /// </summary>
    public static string SetProfessional(string commandName, string[] args)
    {
    	NPCManager npcm = GameManager.Instance.GetGtComponent<NPCManager>();
    	NPC npc = npcm.GetNPCByUniqueId(args[0]);
    	if(npc != null)
    	{
    		npcm.AddNPCtoContacts(npc);
    		npc.SetRelationshipType("professional");
    		return "Added professional npc";
    	}
		return "NPC Not found";
    }

    /// <summary>
    /// Flips the active flag on the FPS HUD object itself and reports the state read back after the
    /// flip.
    /// </summary>
    public static string ToggleFPS(string commandName, string[] args)
    {
        gtFPSHUD fpsHUD = GameManager.Instance.FpsHud;
        if (fpsHUD != null)
        {
            fpsHUD.gameObject.SetActive(!fpsHUD.gameObject.activeSelf);
            return "FPS Hud toggled " + (fpsHUD.gameObject.activeSelf ? "on." : "off");
        }

        return "FPS Hud does not exist.";
    }

    /// <summary>
    /// Passes the name straight through with the Hidden control mode, so the movie plays without
    /// on-screen playback controls.
    /// </summary>
    public static string PlayTestMovie(string commandName, string[] args)
    {
        if (args.Length < 1)
        {
            return "(Usage: playmovie <movie name>. Movie name should be without the extension or version number underscore section)";
        }
		gtFileManager.PlayMovieFile(args[0], FullScreenMovieControlMode.Hidden);

        return "Playing the test movie.";
    }

    /// <summary>
    /// Compares each goal's goalCategory to the argument with exact, case-sensitive string
    /// equality. The inner break stops at the first match, so a quest with several matching goals
    /// is listed once.
    /// </summary>
    public static string ListQuestsWithGoal(string commandName, string[] args)
    {
        if (args.Length < 1)
        {
            return "(Usage: listquests <goalname>.)";
        }

        List<QuestData> quests = new List<QuestData>();
        List<QuestData> allQuests = GameManager.Instance.GetGtComponent<QuestManager>().Data.GetQuests();
        for (int i = 0 ; i < allQuests.Count; i++)
        {
            for (int ii = 0 ; ii < allQuests[i].questGoals.Count; ii++)
            {
                if (allQuests[i].questGoals[ii].goalCategory == args[0])
                {
                    quests.Add(allQuests[i]);
                    break;
                }
            }
        }

        if (quests.Count == 0)
        {
            return "No quests contain a goal of type " + args[0];
        }
        else
        {
            string returnVal = "Quests with a " + args[0] + " goal:\n";
            for (int i = 0; i < quests.Count; i++)
            {
                // Adding a char to a string concatenates it, so each quest name ends in a newline.
                returnVal += quests[i].questName + '\n';
            }

            return returnVal;
        }
    }

    public static string TestOpenFeaturedScreen(string commandName, string[] args)
    {
        // Opens the Customization screen with 'featured_' as the extra argument to OpenScreen.
        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Customization", "featured_");
        return "Test opened featured screen.";
    }

    /// <summary>
    /// Shows the login popup through PopupManager and replies right after the call returns.
    /// </summary>
    public static string ShowFacebookLoginPopup(string commandName, string[] args)
    {
        GameManager.Instance.GetGtComponent<PopupManager>().PopupFacebookLogin();
        return "Facebook popup displayed";
    }

	/// <summary>
	/// Applies the same grants as Rich, plus 50 fame through FameManager and five levels through
	/// DebugSetCurrentLevel. The new level is computed from the current one, so running the command
	/// twice from level 3 ends at level 13.
	/// </summary>
	public static string DonutRich(string commandName,string[] args)
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		player.Data.GainEnergy(100);
		player.Data.IncrementValue("cash",100000);
		player.Data.IncrementValue("gems",500);
		GameManager.Instance.GetGtComponent<FameManager>().IncrementFame(50.0d);
		player.Data.DebugSetCurrentLevel(player.Data.CurrentLevel + 5);
		return  "+100 energy, +100k cash, +500 gems, +50 fame, +5 levels.";
    }

	/// <summary>
	/// Writes the id to the log as well as returning it.
	/// </summary>
	static string GetPlayerId(string commandName, string[] args)
	{
		gtLogger.Log("debug", GameManager.Instance.GetGtComponent<Player>().PlayerId);
		return "Your PlayerId is: " + GameManager.Instance.GetGtComponent<Player>().PlayerId;
	}

	/// <summary>
	/// Reads instructions from the GameContent/skiptut CSV resource, one per row, with the
	/// instruction name in the first column. num_var and string_var rows set variable-table
	/// entries, level rows set the player level, and location rows pick the scene to load. A row
	/// that is too short or has an unknown instruction is logged and skipped. After the scene
	/// transition starts, the method commits the player selection if that has not happened yet and
	/// gives the player a random first name by sex.
	/// </summary>
	static string SkipTutorial(string commandName, string[] args)
	{
		List<List<string>> skipTut = gtCSV.GetCSVDataFromTextAsset((TextAsset)Resources.Load("GameContent/skiptut"));
		VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
		string skipLocation = string.Empty;

		for (int i = 0; i < skipTut.Count; ++i)
		{ 
			switch (skipTut[i][0])
			{
				case "num_var":
					// num_var needs both a name column and a value column; for example, a row
					// 'num_var,x,1' sets x to 1.
					if (skipTut[i].Count < 3) 
					{ 
						gtLogger.LogError("debug", "Not enough data item for num_var instruction on line {0} of skiptut.", i);
						// continue inside the switch moves on to the next row of the loop.
						continue;
					}

					int param = 0;
					// A value that fails to parse leaves param at 0, so the variable is set to 0
					// rather than skipped.
					int.TryParse(skipTut[i][2], out param);

					vt.SetValue(skipTut[i][1], param);
					break;
				case "string_var":
					if (skipTut[i].Count < 3) 
					{ 
						gtLogger.LogError("debug", "Not enough data item for string_var instruction on line {0} of skiptut.", i);
						continue; 
					}
					vt.SetString(skipTut[i][1], skipTut[i][2]);
					break;
				case "location":
					if (skipTut[i].Count < 2) 
					{ 
						gtLogger.LogError("debug", "Not enough data item for location instruction on line {0} of skiptut.", i);
						continue;
					}

					// Only the last location row counts, because each one overwrites skipLocation.
					skipLocation = skipTut[i][1];
					break;
				case "level":
					if (skipTut[i].Count < 2) 
					{ 
						gtLogger.LogError("debug", "Not enough data item for num_var instruction on line {0} of skiptut.", i);
						continue;
					}

					int iParam = 0;
					// A level that fails to parse becomes 0 and is still applied.
					int.TryParse(skipTut[i][1], out iParam);
					GameManager.Instance.GetGtComponent<Player>().Data.SetCurrentLevel(iParam);
					break;
				default:
					gtLogger.LogError("debug", "Unknown skiptut instruction: {0}", skipTut[i][0]);
					continue;
			}
		}

		// With no location row, or with an id that resolves to no location data, the current
		// location is reloaded instead, so a scene transition starts in every case.
		if(string.IsNullOrEmpty(skipLocation) == true)
		{
			gtLogger.LogWarning("debug", "Reloading current location as location id provided is invalid.");
			GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
		}
		else
        {
			gtLocationData locData = gtGameManager.GetLocationDataFromLocationId(skipLocation);
			if(locData == null)
			{
				gtLogger.LogWarning("debug", "Reloading current location as location id provided is invalid.");
				GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
			}
			else
			{
				GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(locData);
			}
        }

		Player player = GameManager.Instance.GetGtComponent<Player>();
		VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();

		// Commits the player selection only while player_selected is 0, so a character that was
		// already chosen is left alone.
		if (variableTable.GetValue("player_selected") == 0)
		{
			player.CommitPlayerSelected();
		}

		// A Sex value of 0 selects the male first-name list and any other value selects the female
		// list; the list key is the hash of the list:field string.
		string name = GameManager.Instance.GetGtComponent<ListManager>()
		                         .GetRandomItem(((int)player.Sex == 0) ? 
		               	   			gtHelpers.Hash("male_firstname:name") : 
		               	   			gtHelpers.Hash("female_firstname:name"));

	   	variableTable.SetString("player_name", name);
	   	variableTable.SetString("player_username", name);
		// Both name strings and both *_set flags are written, so the name and the username end up
		// identical.
		variableTable.SetValue("player_name_set", 1);
		variableTable.SetValue("player_username_set", 1);

		return "Skipping tutorial.";
	}

	/// <summary>
	/// Delegates to the quest data's debug helper; the reply is the same whether or not a quest
	/// existed.
	/// </summary>
	static string CompleteGoal(string commandName, string[] args)
    {
        GameManager.Instance.GetGtComponent<QuestManager>().Data.DEBUG_CompleteOldestQuest();
        return "Completed oldest quest if have one.";
    }

	static string SocialNotSocial(string commandName, string[] args)
	{
		// Inverts isSocial on the current location data in memory and then reloads that same
		// location, so the reply reports the value the reload started with.
		pellaNo.GameSystems.gtLocation.CurrentLocation.Data.isSocial = (pellaNo.GameSystems.gtLocation.CurrentLocation.Data.isSocial == false);
		GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);

		if (pellaNo.GameSystems.gtLocation.CurrentLocation.Data.isSocial == true)
		{
			return "scene set to social";
		}
		
		return "scene set not social";
	}

	/// <summary>
	/// Needs exactly one argument. The usage text is built from commandName, the name the console
	/// passes in.
	/// </summary>
	static string PlayBGM(string commandName, string[] args)
	{
		if (args.Length != 1)
		{
			return string.Format("Usage: {0} <sound_category>", commandName);
		}

		GameManager.Instance.GetGtComponent<AudioManager>().PlayBGM(args[0]);

		return "Playing BGM: " + args[0];
	}

	static string StopBGM(string commandName, string[] args)
	{
		GameManager.Instance.GetGtComponent<AudioManager>().StopBGM();

		return "Stopped BGM";
	}

	/// <summary>
	/// Plays each named sound in argument order, with false as the second argument, and lists the
	/// names back in the same order, each followed by a space.
	/// </summary>
	static string PlaySounds(string commandName, string[] args)
	{
		if (args.Length == 0)
		{
			return string.Format("Usage: {0} <sound name 1> ...", commandName);
		}

		AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
		System.Text.StringBuilder message = new System.Text.StringBuilder("Playing sounds: ");

		for(int i = 0; i < args.Length; ++i)
		{
			audioManager.PlaySoundById(args[i], false);
			message.Append(args[i]).Append(" ");
		}

		return message.ToString();
	}

	/// <summary>
	/// Calls Application.Quit; the returned text may never be shown.
	/// </summary>
	static string DebugCrash(string commandline, string[] args)
	{
		Application.Quit();
		return "Is it that time again...?";
	}

	static string SaveGameFunc(string commandline, string[] args)
	{
		// Asks SaveGameManager to save with flags true and false; the save may still be running
		// when the reply appears.
		GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false);
		return "Save in progress!";
	}

    static Coroutine something;

    /// <summary>
    /// Generation runs through SaveFriendRecord(true); the true argument is what sets this apart
    /// from the sfr command.
    /// </summary>
    static string GenerateHeadshots(string commandName, string[] args)
    {
    	if(something != null)
    	{
    		return "Already generating headshots.";
    	}
    	var player = GameManager.Instance.GetGtComponent<Player>();
    	player.SaveFriendRecord(true);
    
        return "Generating lots of headshots...";
    }

    /// <summary>
    /// Loads the player's own headshot asynchronously. The callback writes it as get_headshot.png
    /// in a GetHeadshots folder under persistentDataPath, replacing any earlier file, and then
    /// releases the texture back to the loader. The reply is returned before the callback runs.
    /// </summary>
    static string GetHeadshots(string commandName, string[] args)
    {
    	GameManager gm = GameManager.Instance;
    	var loader = gm.GetGtComponent<HeadshotStudio>();
    	loader.LoadHeadshot(gm.GetGtComponent<Player>().PlayerId, delegate(Texture2D headshot)
	    {
	    	string HeadshotsDir = Application.persistentDataPath + "/GetHeadshots";
			// CreateDirectory does nothing if the folder already exists, so repeated runs reuse
			// the same folder.
			System.IO.Directory.CreateDirectory(HeadshotsDir);

			System.IO.File.WriteAllBytes(string.Format("{0}/get_headshot.png", HeadshotsDir), headshot.EncodeToPNG());
			loader.ReleaseHeadshot(headshot);
	    });
        return "Getting Headshot";
    }


    /// <summary>
    /// Passes the whole argument array to ServeContent and reports its boolean result; the share
    /// completion itself is logged later by DebugShareEventCallback.
    /// </summary>
    static string DebugShareAnything(string commandline, string[] args)
    {
		if(args.Length > 0)
		{
			if(GameManager.Instance.GetGtComponent<SocialManager>().ServeContent(args))
			{
				return "Share Success";
			}
			return "Share Failed";
		}
		return "ERROR Missing ARGS!";
    }

    /// <summary>
    /// Shares picture.png from StreamingAssets with a fixed caption and link once the file is found
    /// to exist. The success reply does not depend on what ServeContent returns.
    /// </summary>
    static string DebugShareInsta(string commandline, string[] args)
    {
        string path = System.IO.Path.Combine(Application.streamingAssetsPath, "picture.png");
		if (System.IO.File.Exists(path) == false)
		{
			return "there is no screenshot avaialable at path: " + path;
		}
        GameManager.Instance.GetGtComponent<SocialManager>().ServeContent(path, "This is a test picture", "http://www.fake.com");
        return "Command Success";
    }
    
    /// <summary>
    /// Only returns a message; nothing is shared.
    /// </summary>
    static string DebugShareImage(string commandline, string[] args)
    {
        return "CANNOT USE DI IN EDITOR";
    }
    
    /// <summary>
    /// Requires one integer argument. Negative values pass TryParse, so 'addcash -500' lowers cash
    /// by 500 through the same IncrementValue call.
    /// </summary>
    static string IncrementCash(string commandName, string[] args)
    {
        if (args.Length != 1)
        {
            return "Usage: addcash <amount>";
        }

        int amount = 0;
        if (!int.TryParse(args[0], out amount))
        {
            return "Amount must be an int.";
        }

        // Reaches the player through the gtStaticComponent<gtPlayer> instance rather than through
        // the GameManager Player component that Rich uses.
        pellaNo.Objects.gtStaticComponent<gtPlayer>.Instance.Data.IncrementValue("cash", amount);
        return "Cash incremented by " + amount;
    }

    /// <summary>
    /// Same checks as IncrementCash, applied to the gems value.
    /// </summary>
    static string IncrementGems(string commandName, string[] args)
    {
        if (args.Length != 1)
        {
            return "Usage: addgems <amount>";
        }

        int amount = 0;
        if (!int.TryParse(args[0], out amount))
        {
            return "Amount must be an int.";
        }

        pellaNo.Objects.gtStaticComponent<gtPlayer>.Instance.Data.IncrementValue("gems", amount);
        return "K-Gems incremented by " + amount;
    }

    /// <summary>
    /// Fixed grant of 100 energy, 100000 cash and 500 gems, added on top of the current values.
    /// </summary>
    static string Rich(string commandName, string[] args)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        player.Data.GainEnergy(100);
        player.Data.IncrementValue("cash", 100000);
        player.Data.IncrementValue("gems", 500);
        return "+100 energy, +100k cash and +500 gems.";
    }

    /// <summary>
    /// Spends exactly the current energy so that it reaches zero, then sets cash and gems to 0
    /// directly.
    /// </summary>
    static string MakePoor(string commandName, string[] args)
    {
        PlayerData data = GameManager.Instance.GetGtComponent<Player>().Data;
		data.SpendEnergy(data.Energy);
		data.SetValue("cash", 0);
        data.SetValue("gems", 0);
        return "Made poor";
    }

    /// <summary>
    /// Fame is held as a double, so the reply may include a fractional part.
    /// </summary>
    static string GetPlayerFame(string commandName, string[] args)
    {
        double fame = GameManager.Instance.GetGtComponent<FameManager>().PlayerFame;
        return "Your current fame is: " + fame.ToString() + ".";
    }

    /// <summary>
    /// Reads the integer 'xp' value from the player data.
    /// </summary>
    static string GetPlayerXp(string commandName, string[] args)
    {
        int xp = GameManager.Instance.GetGtComponent<Player>().Data.GetValue("xp");
        return "Your current xp is: " + xp.ToString() + ".";
    }

    /// <summary>
    /// Parses a double, so fractional amounts such as 2.5 are accepted; the reply shows the value
    /// that IncrementFame returns.
    /// </summary>
    static string IncrementFame(string commandName, string[] args)
    {
        if (args.Length != 1)
        {
            return "Usage: famei <amount>";
        }

        double amount = 0;
        if (!double.TryParse(args[0], out amount))
        {
            return "Amount must be a double.";
        }

        double incrementedTo = pellaNo.Objects.gtStaticComponent<FameManager>.Instance.IncrementFame(amount);
        return "Fame was incremented by " + incrementedTo;
    }

    /// <summary>
    /// The amount defaults to 20 when no argument is given. The post's window runs from now to 800
    /// seconds later, both measured in seconds since 1970, and false is passed as the last flag.
    /// </summary>
    static string CreatePostFameInfo(string commandName, string[] args)
    {
        double amount = 20;
        // TryParse runs only when an argument exists; if it fails, the method returns before the 0
        // it leaves in amount can be used.
        if (args.Length >= 1 && !double.TryParse(args[0], out amount))
        {
            return "Amount must be a double.";
        }

        pellaNo.Objects.gtStaticComponent<FameManager>.Instance.CreatePlayerPostFameInfo(
            amount,
            pellaNo.gtTime.SecondsSince1970(),
            pellaNo.gtTime.SecondsSince1970() + 800,
            false);

        return string.Format("Created post with {0} fame.", amount);
    }

    /// <summary>
    /// Validates the amount against the range 0 to FameCap inclusive, then looks the post up by
    /// exact id among the player's own posts, and hands both to FameManager. For example, with a
    /// cap of 100, 'famef p1 150' is rejected before any post lookup.
    /// </summary>
    static string FriendLikedPost(string commandName, string[] args)
    {
        if (args.Length != 2)
        {
            return "Usage: famef <post_id> <amount>";
        }

        string postId = args[0];

        // Check value
        double amount = 0;
        if (!double.TryParse(args[1], out amount))
        {
            return "Amount must be a double.";
        }

        // Validate the fame is within the bounds.
        if (amount < 0)
        {
            return "Fame cannot be less than 0.";
        }

        if (amount > pellaNo.Objects.gtStaticComponent<FameManager>.Instance.FameCap)
        {
            return string.Format("Players can never have more than {0} fame.", pellaNo.Objects.gtStaticComponent<FameManager>.Instance.FameCap);
        }

        // Now find the post with a matching id.
        SocialNetwork socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        // List.Find returns the first post with a matching id, or null when there is none.
        LocalPostData playerPost = socialNetwork.PlayerPosts.Find(
            delegate (LocalPostData post)
            {
                return post.Id == postId;
            }
            );

        if (playerPost == null)
        {
            return string.Format("Can't find post with id: {0}", postId);
        }

		pellaNo.Objects.gtStaticComponent<FameManager>.Instance.FriendLikedPost(playerPost, amount);
        return string.Format("Friend with {0} fame liked \"{1}\" post", amount, postId);
    }

    /// <summary>
    /// Flips the shared flag first, then applies it to the Animator on each gtFlashScene present at
    /// that moment; scenes loaded later keep their own Animator state.
    /// </summary>
    static string ToggleAnimations(string commandline, string[] args)
    {
        animationsPlaying = !animationsPlaying;

        pellaNo.Rendering.gtFlashScene[] scenes = GameObject.FindObjectsOfType<pellaNo.Rendering.gtFlashScene>();
        foreach (var scene in scenes)
        {
            Animator anim = scene.gameObject.GetComponent<Animator>();
            if (anim != null)
            {
                anim.enabled = animationsPlaying;
            }
        }

        return string.Format("{0} all swf animations", animationsPlaying ? "Playing" : "Pausing");
    }

	/// <summary>
	/// Refused while the current location id is Customization.
	/// </summary>
	private static string UnlockAllItems(string commandline, string[] args)
    {
		if(pellaNo.GameSystems.gtLocation.CurrentLocation.Data.UniqueId == "Customization")
		{
			return "This command cannot be used inside the customization screen.";
		}

        Player player = GameManager.Instance.GetGtComponent<Player>();
		player.DebugUnlockAllItems();

        return "All customization items have been unlocked";
    }

    /// <summary>
    /// Sets integer variables only; string variables are written elsewhere, for example by
    /// SkipTutorial's string_var rows.
    /// </summary>
    static string SetVariable(string commandline, string[] args)
    {
        if (args.Length != 2)
        {
            return "Usage: setv <var_name> <value>";
        }

        int val = 0;
        if (!int.TryParse(args[1], out val))
        {
            return "value must be an integer";
        }

        GameManager.Instance.GetGtComponent<VariableTable>().SetValue(args[0], val);

        return string.Format("Setting {0} to {1}", args[0], val);
    }

    /// <summary>
    /// QueueItem returns null when the name is not among the tray items, and that case is reported
    /// as a missing object.
    /// </summary>
    static string DebugQueueItem(string commandName, string[] args)
    {
        if (args.Length != 1)
        {
            return "Usage: qi <name>";
        }

        GameObject item = NotificationTray.Instance.QueueItem(args[0]);
        if (item == null)
        {
            return "Object does not exists in the list of tray items.";
        }
        else
        {
            return "Item queued";
        }
    }

    /// <summary>
    /// Removes through the NotificationTray component on GameManager, while queueing goes through
    /// NotificationTray.Instance; the reply does not depend on whether anything was removed.
    /// </summary>
    static string DebugQueueItemRemove(string commandName, string[] args)
    {
        if (args.Length != 1)
        {
            return "Usage: qr <name>";
        }

        GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems(args[0]);

        return "Removing the item";
    }

    /// <summary>
    /// Parses an optional integer post count, which stays 0 when no argument is given; text that is
    /// not an integer is rejected.
    /// </summary>
    static string GenRandomPosts_All(string commandName, string[] args)
    {
        int numPosts = 0;
        if (args.Length > 0 && !int.TryParse(args[0], out numPosts))
        {
            return "numPosts needs to be an integer";
        }

        SocialNetwork network = pellaNo.Manager.gtGameManager.Instance.GetGtComponent<SocialNetwork>();
        string retVal = "No Social Network found!";
        if (network)
        {

        }

        return retVal;
    }

    /// <summary>
    /// Looks the post up by id through SocialNetwork.GetPostData and likes it; unlike famef, the
    /// lookup is not limited to the player's own posts.
    /// </summary>
    static string LikePost(string commandName, string[] args)
    {
        if (args.Length != 1)
        {
            return string.Format("Usage: {0} <post_id>", commandName);
        }

        SocialNetwork networkManager = GameManager.Instance.GetGtComponent<SocialNetwork>();
        SocialPostData post = networkManager.GetPostData(args[0]);
        if (post == null)
        {
            return "Unable to find post: " + args[0];
        }

        networkManager.LikePost(post);

        return "Liking post.";
    }

    /// <summary>
    /// Same optional-count parsing as GenRandomPosts_All.
    /// </summary>
    static string GenRandomPosts_Me(string commandName, string[] args)
    {
        int numPosts = 0;
        if (args.Length > 0 && !int.TryParse(args[0], out numPosts))
        {
            return "numPosts needs to be an integer";
        }

        SocialNetwork network = pellaNo.Manager.gtGameManager.Instance.GetGtComponent<SocialNetwork>();
        string retVal = "No Social Network found!";
        if (network)
        {
        }

        return retVal;
    }

	/// <summary>
	/// Toggles the player_manager variable between 1 and 0; any stored value other than 1 counts as
	/// off and becomes 1.
	/// </summary>
	static string ToggleRandomProjectAvailability(string commandName, string[] args)
	{
		bool roll = false;
		if(GameManager.Instance.GetGtComponent<VariableTable>().GetValue("player_manager") == 1)
		{
			roll = false;
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue("player_manager", 0);
			
		}
		else
		{
			roll = true;
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue("player_manager", 1);
		}
		return "Player random project eligability has been toggled " + (roll ? "on." : "off.");
	}

	/// <summary>
	/// Takes the NPC with a fixed unique id and makes it a romantic contact with status 1, then
	/// starts the audition for a fixed date project with that NPC.
	/// </summary>
	static string TestDate(string commandName, string[] args)
	{
		NPC kimmy = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId("Sarah");
		if(kimmy != null)
		{
			GameManager.Instance.GetGtComponent<NPCManager>().AddNPCtoContacts(kimmy);
			kimmy.SetRelationshipType("non_professional");
			kimmy.RelationshipStatus = 1;
			ProjectManager.Instance.StartProjectAudition("project_date_santa_monica_beach", kimmy.UniqueId);
			return "Started the test date.";
		}
		return "Failed to start test date because no valid npc was found";
	}


	/// <summary>
	/// Requires a project in the current scene that has no costar yet, and the matching scene in
	/// that project's definition must have WorkingHelper data. Only then is the NPC made a
	/// professional contact with status 1 and set as costar, after which the current location is
	/// reloaded.
	/// </summary>
	static string CostarTest(string commandName, string[] args)
	{
		if(args.Length == 0)
		{
			return "Usage: tcp <npcid>.";
		}
		ProjectManager.ProjectInstance instance = null;
		
		var locData = pellaNo.GameSystems.gtLocation.CurrentLocation.Data;
		if(locData != null)
		{
			instance = gtProjectManager.Instance.GetProjectInstanceForScene(locData.UniqueId);
		}
		
		if(instance == null)
		{
			return "No project in the current scene.";
		}
		
		if(string.IsNullOrEmpty(instance.CostarNpcId) == false)
		{
			return "The project in the scene already has a costar in it.";
		}
		
		// Checks every project scene whose SceneName equals the current location id; a single
		// match without a WorkingHelper is enough to refuse.
		for(int i = 0; i < instance.ProjectDefinition.ProjectScenes.Count; i++)
		{
			if(instance.ProjectDefinition.ProjectScenes[i].SceneName == pellaNo.GameSystems.gtLocation.CurrentLocation.Data.UniqueId
			   && instance.ProjectDefinition.ProjectScenes[i].WorkingHelper == null)
			{
				return "The project in the scene does not have helper data.";
			}
		}
		
		string npcID = args[0];
		NPC acosta = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(npcID);
		if(acosta != null)
		{
			GameManager.Instance.GetGtComponent<NPCManager>().AddNPCtoContacts(acosta);
			acosta.SetRelationshipType("professional");
			acosta.RelationshipStatus = 1;
			GameManager.Instance.GetGtComponent<ProjectManager>().SetProjectCostarNpc(instance, npcID);
			pellaNo.Objects.gtStaticComponent<gtSceneManager>.Instance.StartSceneTransition(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
			return "Added npc to the project in the scene.";
		}
		return "Couldn't find a valid npc of that id.";
	}

	/// <summary>
	/// Forces the breakup preconditions (contact, romantic type, status 1) before opening the
	/// breakup call chat.
	/// </summary>
	static string TestBreakup(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return "Usage: breakup <npcID>";
		}

		NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(args[0]);
		if(npc != null)
		{
			GameManager.Instance.GetGtComponent<NPCManager>().AddNPCtoContacts(npc);
			npc.SetRelationshipType("non_professional");
			npc.RelationshipStatus = 1;
			// The intro text is a random item from the list keyed by the hash of
			// npc_breakup:intro.
			string msg = GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem(gtHelpers.Hash("npc_breakup:intro"));
			GameManager.Instance.GetGtComponent<QuestManager>().OpenCallChat(ChatWindow.CreateDataBreakup(msg, npc.UniqueId), ChatWindow.ChatType.Breakup);
			return "Succesfully dumped";	
		}
		return "Failed to be dumped because no npc was found!";
	}

	static string TestMakeup(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return "Usage: makeup <npcid>";
		}
		NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(args[0]);
		// A negative relationship status is what marks the NPC as broken up with, and the makeup
		// popup is shown only then.
		if(npc != null && npc.RelationshipStatus < 0)
		{
			GameManager.Instance.GetGtComponent<NPCManager>().TriggerMakeupPopup(npc);
			return "Triggered the makeup popup for the npc.";
		}
		return "Npc not found or not broken up with.";
	}

	/// <summary>
	/// Passes the project id straight to QuestManager; the reply does not say whether that id
	/// belonged to a delayed project.
	/// </summary>
	private static string TestDelayRushCall(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return "Usage: rushdelay <projectid>";
		}
		GameManager.Instance.GetGtComponent<QuestManager>().TriggerProjectDelayCallNow(args[0]);
		return "Triggered the delayed project chat early.";
	}

	/// <summary>
	/// Refuses while a call chat is open; otherwise it asks ProjectManager to check for a random
	/// project, passing true.
	/// </summary>
	private static string ForceRandomProjectCall(string commandName, string[] args)
	{
		if(QuestManager.Instance.HasCallChat == true)
		{
			return "There is already an active call chat open, close it then run this command again.";
		}

		GameManager.Instance.GetGtComponent<ProjectManager>().CheckForRandomProject(true);
		return "Forcing random project call.";
	}

	/// <summary>
	/// The active-project check runs before the argument count check, so with no active project the
	/// usage text is never shown.
	/// </summary>
	private static string AddProjectRewards(string commandName, string[] args)
	{
		ProjectManager pm = GameManager.Instance.GetGtComponent<ProjectManager>();
		if(pm.CurrentActiveProject == null)
		{
			return "No active project in scene.";
		}
		
		int iAmount = 0;
		if(args.Length != 1)
		{
			return "Usage: prew <amount>";
		}
		if(int.TryParse(args[0], out iAmount) == false)
		{
			return "The amount must be an integer";
		}
		
		pm.ProgressActiveProject(iAmount);
		return string.Format("Adding {0} rewards to active project", iAmount);
	}
	
	/// <summary>
	/// Calls ReloadScene rather than the StartSceneTransition used by the other reload paths here.
	/// </summary>
	private static string ReloadSoft(string commandName, string[] args)
	{
		gtSceneManager.Instance.ReloadScene();
		return "Soft reload initiated.";
	}

	/// <summary>
	/// Sets the sex and then restarts the current location; SwitchToGirl below mirrors this with
	/// the girl value.
	/// </summary>
	private static string SwitchToBoy(string commandName, string[] args)
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		player.Sex = Player.SexType.boy;
		gtSceneManager.Instance.StartSceneTransition(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
		return "Changed the character's gender to male.";
	}

	private static string SwitchToGirl(string commandName, string[] args)
	{
		Player player = GameManager.Instance.GetGtComponent<Player>();
		player.Sex = Player.SexType.girl;
		gtSceneManager.Instance.StartSceneTransition(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
		return "Changed the character's gender to female.";
	}

	/// <summary>
	/// Needs a mastery id and an integer amount; the component check covers a game manager that has
	/// no MasteryManager attached.
	/// </summary>
	private static string AwardMastery(string commandName, string[] args)
	{
		int amount;
		if(args.Length < 2 || int.TryParse(args[1], out amount) == false)
		{
			return string.Format("Usage: {0} <masteryId> <amount>", commandName);
		}

		MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();

		if(masteryManager)
		{
			masteryManager.AwardMastery(args[0], amount);
			return amount + " added to mastery with id " + args[0];
		}
		return "No mastery manager in scene. Make sure it's added as a component to the game manager";
	}

	/// <summary>
	/// Sets the data source flag first, and reloads only when the current scene name is Selfie.
	/// </summary>
	private static string UnlockSelfieOptions(string commandName, string[] args)
	{
		GameManager.Instance.GetGtComponent<SelfieCustDataSource>().DebugUnlockOptions = true;
		if(pellaNo.GameSystems.gtLocation.CurrentLocation.Data.SceneName == "Selfie")
		{
			gtSceneManager.Instance.StartSceneTransition(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
		}
		return "All Selfie options unlocked.";
	}

	/// <summary>
	/// Tries the requested number of times to add a random NPC, each chosen by DebugGetRandomNPC
	/// with the fame cap as its argument. A null pick is skipped, so fewer contacts may be added
	/// than asked for. The second argument must be exactly 'pro' for a professional contact;
	/// anything else, including 'rom' or 'Pro', gives a romantic one. Each added NPC also gains one
	/// relationship point and gets status 1.
	/// </summary>
	public static string AddContacts(string commandName, string[] args)
	{
		int amount;
		if(args.Length < 2 || int.TryParse(args[0], out amount) == false)
		{
			return string.Format("Usage: {0} <numContacts> <rom/pro>", commandName);
		}

		NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();

		for(int i = 0; i < amount; ++i)
		{
			NPC random = npcManager.DebugGetRandomNPC((long)fameManager.FameCap);
			if(random == null) { continue; }
			if(string.Compare(args[1], "pro") == 0)
			{
				random.SetRelationshipType("professional");
			}
			else
			{
				random.SetRelationshipType("non_professional");
			}
			random.RelationshipPoints += 1;
			random.RelationshipStatus = 1;
			npcManager.AddNPCtoContacts(random);
		}
		return string.Format("Adding {0} contacts", args[0]);
	}

	/// <summary>
	/// Finds the named active promo and adds the integer progress; the int.Parse below always
	/// succeeds because TryParse has already accepted the same text.
	/// </summary>
	public static string ProgressPromo(string commandName, string[] args)
	{
		int progress;
		if(args.Length < 2 || int.TryParse(args[1], out progress) == false)
		{
			return string.Format("Usage: {0} <promoid> <amount>", commandName);
		}

		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		if(promoManager)
		{
			Promo promo = promoManager.GetActivePromo(args[0]);
			if(promo != null)
			{
				promoManager.RewardEventPromoProgress(promo, int.Parse(args[1]));
				return string.Format("{0} progress added to promo: {1}", args[1], args[0]);
			}
			return string.Format("Failed to add progress to promo: {0} - Promo not found!", args[0]);
		}
		return string.Format("Failed to add progress to promo: {0} - PromoManager not in game manager", args[0]);
	}

	/// <summary>
	/// Gives the progress to the first EventPromo in the order GetSortedActivePromos returns, and
	/// stops there; promos of other types are passed over.
	/// </summary>
	public static string ProgressCurrentEvent(string commandName, string[] args)
	{
		int progress;
		if(args.Length < 1 || int.TryParse(args[0], out progress) == false)
		{
			return string.Format("Usage: {0} <amount>", commandName);
		}

		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		List<Promo> activePromos = promoManager.GetSortedActivePromos();

		if(activePromos != null && activePromos.Count > 0)
		{
			for(int i = 0; i < activePromos.Count; ++i)
			{
				if(activePromos[i].PromoType == PromoTypes.EventPromo)
				{
					promoManager.RewardEventPromoProgress(activePromos[i], int.Parse(args[0]));
					return string.Format("{0} progress added to promo: {1}", args[0], activePromos[i].PromoID);
				}
			}
		}

		return string.Format("Failed to add progress to an active event", args);
	}

	/// <summary>
	/// Backing flag for CloseTaskOptionsOnComplete; it starts false, so task options stay open
	/// until the flag is toggled.
	/// </summary>
	static bool closeTaskOptionsOnComplete = false;

	static string ToggleTaskOptionClose(string commandName, string[] args)
	{
		closeTaskOptionsOnComplete = !closeTaskOptionsOnComplete;
		return string.Format("Task options will {0} when an option is completed", closeTaskOptionsOnComplete ? "close" : "stay open");
	}

	/// <summary>
	/// Posts all arguments as the targets list to the follow endpoint for the current player id.
	/// Once the response arrives, whatever its result, friends are refreshed through SocialManager.
	/// The reply is returned at once, before the request finishes.
	/// </summary>
	static string ImSoLonely(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return string.Format("Usage: {0} <friend playerId> [friend playerId ...]", commandName);
		}

		var request = gtRequest.GetRequestGameObject("FRIENDS");
		request.Init();
		request.SetEndpoint("/follow/" + GameManager.Instance.GetGtComponent<Player>().PlayerId);
		// MiniJSON serializes the string array as a JSON array under targets, for example
		// {"targets":["a","b"]}.
		request.BodyData = MiniJSON.Json.Serialize(new Dictionary<string, object>()
		{
			{"targets", args}
		});
		request.Method = gtRequest.RequestMethod.Post;

		request.CallOnComplete += delegate(gtResponse response) {
			GameManager.Instance.GetGtComponent<SocialManager>().GetFriends();
			};
		request.Send("<API_TOKEN>");

		return "Yay! Friends :D";
	}

	/// <summary>
	/// The first argument is the event name, and every later argument is passed on as a parameter
	/// in order; for example, 'queste talk n1 3' sends the event talk with [n1, 3].
	/// </summary>
	static string TriggerQuestEvent(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return "Usage: queste <event name> <event parameters...>";
		}

		string eventName = args[0];
		var eventParams = new List<string>();
		for(int i = 1; i < args.Length; ++i)
		{
			eventParams.Add(args[i]);
		}

		GameManager.Instance.GetGtComponent<QuestManager>().DEBUG_TriggerQuestEvent(eventName, eventParams);

		return "Attempted to trigger quest event " + eventName;
	}

	/// <summary>
	/// Lists the product ids between two separator lines; an empty product list gives only the
	/// header and the separators.
	/// </summary>
	protected static string ListProducts(string commandName, string[] args)
	{
		// Print out products.
		var output = new System.Text.StringBuilder("Products:").AppendLine()
			.AppendLine("===========================");
			
		IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
		var products = iapManager.GetIAPProducts();

		for(int i = 0; i < products.Count; ++i)
		{
			output.AppendLine(products[i].ProductId);
		}

		output.Append("===========================");
		return output.ToString();
	}

	/// <summary>
	/// Matches the id exactly, then subscribes a one-shot handler before calling Purchase, so the
	/// handler is in place before any status change from the purchase.
	/// </summary>
	static string PurchaseProduct(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return string.Format("Usage: {0} <product id>", commandName);
		}

		IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
		var products = iapManager.GetIAPProducts();
		IAPProduct productToPurchase = products.Find(delegate (IAPProduct product) { return product.ProductId == args[0]; });
		if(productToPurchase == null)
		{
			return "Cannot find product with product id: " + args[0];
		}

		iapManager.OnIAPStatusChanged += HandleOnIAPStatusChanged;
		iapManager.Purchase(productToPurchase);

		return "Purchasing...";
	}

	/// <summary>
	/// Unsubscribes on the first status change of any kind, so only one status per purchase is
	/// logged.
	/// </summary>
	static void HandleOnIAPStatusChanged(pellaNo.IAP.Status status, IAPProduct relatedProduct)
	{
		GameManager.Instance.GetGtComponent<IAPManager>().OnIAPStatusChanged -= HandleOnIAPStatusChanged;

		gtLogger.Log("Debug", "Purchase completed with status: " + status.ToString());
	}

	/// <summary>
	/// The handler attached here stays subscribed across several callbacks until a status other
	/// than Restored arrives.
	/// </summary>
	static string RestorePurchases(string commandName, string[] args)
	{
		IAPManager iapManager = GameManager.Instance.GetGtComponent<IAPManager>();

		iapManager.OnIAPStatusChanged += HandleRestorePurchasesStatusChanged;
		iapManager.RestorePurchases();

		return "Restoring purchases...";
	}

	static void HandleRestorePurchasesStatusChanged(pellaNo.IAP.Status status, IAPProduct relatedProduct)
	{
		// We don't want to unsubscribe here because unlike the regular purchase, this doesn't just call out with one change.
		// It will call multiple times, once per each item.
		if(status == pellaNo.IAP.Status.Restored)
		{
			// relatedProduct is read only in this Restored branch.
			gtLogger.Log("Debug", "Restored purchase: " + relatedProduct.ProductId);
		}
		else
		{
			gtLogger.Log("Debug", "Restored purchases with status: " + status.ToString());
			GameManager.Instance.GetGtComponent<IAPManager>().OnIAPStatusChanged -= HandleRestorePurchasesStatusChanged;
		}

	}

	/// <summary>
	/// Opens the GiftSelect screen with open data built from the box name and null.
	/// </summary>
	static string OpenGiftBox(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return "Missing box name. Usage: gb <box name>";
		}

		GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(args[0], null));
		return "Opening gift box..";
	}

	/// <summary>
	/// Progresses the box only when its id is a key in CurrentGiftboxProgress. The amount goes to
	/// the item whose key GetStickerId returns for that box.
	/// </summary>
	static string ProgressGiftbox(string commandName, string[] args)
	{
		if(args.Length < 2)
		{
			return "Not enough args. Usage: gbprog <giftboxId> <amount>";
		}

        GachaManager gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
		if (gachaManager.CurrentGiftboxProgress.ContainsKey(args[0]))
		{
			int amount = 0;
			if(int.TryParse(args[1], out amount) == false)
			{
				return "Invalid arg 2. Usage: gbprog <giftboxId> <amount>";
			}

            gachaManager.ProgressGift(gachaManager.Data.Giftboxes[args[0]].GiftboxItems[gachaManager.GetStickerId(args[0])], amount);
		}

		return "Giftbox " + args[0] + " progressed to " + args[1];
	}

	/// <summary>
	/// Requires both that the box has progress and that the item id is a key in that box's items;
	/// the item is then passed to ProgressGift with 0 as the amount.
	/// </summary>
	static string CollectGiftboxItem(string commandName, string[] args)
	{
		if(args.Length < 2)
		{
			return "Not enough args. Usage: gbcol <giftboxId> <itemId>";
		}

        GachaManager gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
        if (gachaManager.CurrentGiftboxProgress.ContainsKey(args[0]) && gachaManager.Data.Giftboxes[args[0]].GiftboxItems.ContainsKey(args[1]))
        {
            gachaManager.ProgressGift(gachaManager.Data.Giftboxes[args[0]].GiftboxItems[args[1]], 0);
            return args[1] + " unlocked.";
        }

        return "Invalid item";
	}

	/// <summary>
	/// Reads and writes the ab_group PlayerPrefs integer, and GetInt yields 0 when the key is
	/// absent. With an integer argument, the value is stored and then read back for the reply.
	/// </summary>
	private static string SetOrShowAbGroup(string commandName, string[] args)
	{
		if(args.Length < 1)
		{
			return "AB Group: " + PlayerPrefs.GetInt("ab_group");
		}
		else
		{
			int abGroup;
			if(int.TryParse(args[0], out abGroup) == true)
			{
				PlayerPrefs.SetInt("ab_group", abGroup);
			}
			else
			{
				return string.Format("Your group id '{0}' is not a valid group id. Enter an integer.", args[0]);
			}
		}

		return "AB Group: " + PlayerPrefs.GetInt("ab_group");
	}

	/// <summary>
	/// Prefetches an interstitial through the ad manager's reference, passing 'test' and true.
	/// </summary>
	private static string FetchMopubAd(string commandName, string[] args)
	{
		GameManager.Instance.GetGtComponent<AdManager>().MoPubManagerRef.PrefetchInterstitialAd("test", true);

		return "Fetching mopub ad from manager";
	}

    /// <summary>
    /// Returns GameManager's total time in game as text.
    /// </summary>
    private static string GetTotalTime(string commandName, string[] args)
    {
        return GameManager.Instance.GetTotalTimeInGame().ToString();
    }

    private static string GetSessionTime(string commandName, string[] args)
    {
        return GameManager.Instance.GetSessionTime().ToString();
    }

    private static string GetSessionCount(string commandName, string[] args)
    {
        return GameManager.Instance.Sessions.ToString();
    }

    /// <summary>
    /// Needs a name and a value. Extra arguments are ignored, so a value containing spaces keeps
    /// only its first word.
    /// </summary>
    private static string SetCrossoverVar(string commandName, string[] args)
    {
        if (args.Length < 2)
        {
            return "cross_set <var_name> <var_value>";
        }

        CrossoverManager cm = gtGameManager.Instance.GetGtComponent<CrossoverManager>();
        if (cm != null)
        {
            cm.SetVar(args[0], args[1]);
            return "Set " + args[0] + " to " + args[1];
        }

        return "Failed to set var";
    }

    private static string GetCrossoverVar(string commandName, string[] args)
    {
        if (args.Length < 1)
        {
            return "cross_get <var_name>";
        }

        CrossoverManager cm = gtGameManager.Instance.GetGtComponent<CrossoverManager>();
        if (cm != null)
        {
            // Passes 0 as the first argument to GetCrossoverVar, together with the variable name.
            string val = cm.GetCrossoverVar(0, args[0]);
            return args[0] + " = " + val;
        }

        return "Failed to get var!";
    }

    /// <summary>
    /// Only starts the fetch; the fetched values are not part of the reply.
    /// </summary>
    private static string GetAllCrossoverVars(string commandName, string[] args)
    {
        CrossoverManager cm = gtGameManager.Instance.GetGtComponent<CrossoverManager>();
        if (cm != null)
        {
            cm.GetAllVars();
            return "Getting vars!";
        }

        return "Failed to get all vars!";
    }

    /// <summary>
    /// Calls the crossover manager's launch method when that component exists.
    /// </summary>
    private static string LaunchKKH(string commandName, string[] args)
    {
        CrossoverManager cm = gtGameManager.Instance.GetGtComponent<CrossoverManager>();
        if (cm != null)
        {
            cm.LaunchKKH();
            return "Launching KKH";
        }

        return "Failed to launch KKH!";
    }

    /// <summary>
    /// With no argument, it reports the community progress. With one argument, it sets the player's
    /// droplets value to that integer, and the reply says to wait for the server, since the
    /// community total is not changed here.
    /// </summary>
    private static string GreenLanternProgress(string commandName, string[] args)
    {
        if (args.Length == 0)
        {
			CommunityEventManager manager = GameManager.Instance.GetGtComponent<CommunityEventManager>();
			if(manager != null)
			{
				return string.Format("CommunityEvent Progress: {0}", manager.CommunityProgress);
			}
			return "Failed to get CommunityEvent progress";
        }
		else if(args.Length == 1)
		{
			int amount = System.Convert.ToInt32(args[0]);
		
			Player player = GameManager.Instance.GetGtComponent<Player>();
			if(player != null)
			{
				player.Data.SetValue("droplets", amount);
				return string.Format("Set player contribution to {0}. Please wait for server.", amount);
			}
			return "Failed to set CommunityEvent progress";
		}
        return "Invalid number of arguments!";
    }

	/// <summary>
	/// Reports the current community goal and its index from CommunityEventManager.
	/// </summary>
	private static string GreenLanternGoal(string commandName, string[] args)
	{
		CommunityEventManager manager = GameManager.Instance.GetGtComponent<CommunityEventManager>();
		if(manager != null)
		{
			return string.Format("CommunityEvent next goal: {0} current index: {1}", manager.CommunityGoal, manager.GoalIndex);
		}
		return "Failed to get CommunityEvent goal";
	}

    /// <summary>
    /// Attached once in AddCommands to SocialManager.ShareCompleteEvent; the bool picks between the
    /// accepted and cancelled log lines.
    /// </summary>
    static void DebugShareEventCallback(bool success)
    {
        if (success)
        {
            gtLogger.Log("Debug", "User accepted share popup");
        }
        else
        {
            gtLogger.Log("Debug", "User cancelled share popup");
        }
    }
}
