// Stand-in for the engine's player (the program a Unity build starts with). It does the player's part
// and no more: it builds the boot scene's objects (the GameManager object with its component prefab
// lists and TextAsset fields, and the loading screen), as the editor would have saved them; it builds a
// loaded scene's root from the small table in SceneTable; it starts the game server stand-in (unless
// given the address of one that runs by itself) and points the game's server setting at it; then it
// runs frames. Everything past that is the game's own code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.UI;
using pellaNo.Utilities;
using GameServer;

namespace UnityPlayer
{
	public sealed class StandInPlayer : IDisposable
	{
		/// <summary>Frames run after each console line, so that coroutines and requests move on.</summary>
		public const int FramesPerLine = 10;

		/// <summary>
		/// A frame lasts at least this long in real time, so the game's request timeouts (counted in
		/// game time) leave the server stand-in time to answer.
		/// </summary>
		const int MinFrameMilliseconds = 2;

		/// <summary>Frames a scene change started by a typed line may take before the next line.</summary>
		const int MaxSceneChangeFrames = 600;

		/// <summary>Real seconds the boot may take before the player gives up waiting.</summary>
		const int BootTimeoutSeconds = 60;

		/// <summary>
		/// The game components in the order the boot scene's GameManager lists them: core ones are
		/// made in Awake (the network manager first: other components read its remote constants while
		/// waking; the save manager before the save is loaded; the variable table and crash reporter
		/// before the player), the game ones after the save is loaded.
		/// </summary>
		static readonly Type[] CoreComponents =
		{
			typeof(NetworkManager), typeof(SaveGameManager), typeof(VariableTable), typeof(gtCrittercism),
			typeof(UIManager), typeof(SceneManager),
		};

		static readonly Type[] GameComponents =
		{
			typeof(Player), typeof(PopupManager), typeof(QuestManager), typeof(ProjectManager), typeof(PromoManager),
			typeof(SocialManager), typeof(TaskManager), typeof(GigManager), typeof(GroupManager), typeof(AdManager), typeof(AnalyticsManager),
			typeof(IAPManager), typeof(NotificationTray), typeof(HomeManager), typeof(RewardManager), typeof(ListManager),
			typeof(SelfieCustDataSource), typeof(HelpshiftManager), typeof(SceneAdditionFactory), typeof(HuntPeckManager),
			typeof(NPCManager), typeof(CustIconCache), typeof(AudioManager), typeof(CustomizationEngine),
			typeof(MasteryManager), typeof(FameManager), typeof(SocialNetwork), typeof(GachaManager),
			typeof(HeadshotStudio), typeof(CrossoverManager), typeof(FurnitureManager), typeof(FacebookManager),
			typeof(NotificationManager), typeof(GiftingEngine), typeof(SelfieEngine), typeof(MessagingManager),
			typeof(CommunityEventManager), typeof(AWSManager),
		};

		/// <summary>
		/// The data files the inspector assigns: component type, field, file under Resources.
		/// </summary>
		static readonly string[,] DataFiles =
		{
			{ "gtPlayer", "levelUpTable", "level_up_table" },
			{ "Player", "startingValuesCSV", "starting_values" },
			{ "AnalyticsManager", "ABCsv", "ab_groups" },
			{ "gtIAP`1", "iapTextFile", "iap_products" },
			{ "PopupManager", "facebookPopupData", "facebook_popup_data" },
			{ "GroupManager", "GroupNamesFile", "group_names" },
			{ "HomeManager", "playerHomeCSV", "player_home" },
			{ "HomeManager", "npcHomeCSV", "npc_home" },
			{ "FurnitureManager", "petsCsv", "pets" },
			{ "FurnitureManager", "furnitureCsv", "furniture" },
			{ "TaskManager", "tasksJson", "tasks" },
			{ "SceneAdditionFactory", "sceneAnimsCSV", "scene_anims" },
			{ "gtSceneManager", "entrancesCSV", "entrances" },
			{ "SelfieCustDataSource", "generalCustomizationsCsv", "general_customizations" },
			{ "SelfieCustDataSource", "krewVipEmotionsCsv", "krew_vip_emotions" },
			{ "PromoManager", "eventTimingCsv", "event_timing" },
			{ "PromoManager", "offersCsv", "offers" },
			{ "PromoManager", "freeOffersCsv", "free_offers" },
			{ "LoadScene", "tipsAndroidFile", "tips_android" },
			{ "MasteryManager", "masteryCSV", "masteries" },
			{ "gtGameManager", "linksCSV", "links" },
			{ "CustomizationEngine", "storeItemsCsv", "store_items" },
			{ "CustomizationEngine", "storeColoursCsv", "store_colours" },
			{ "CustomizationEngine", "featuredItemsCsv", "featured_items" },
			{ "gtHuntPeckManager", "huntPeckCsv", "hunt_peck" },
			{ "NPCManager", "npcsCsv", "npcs" },
			{ "NPCManager", "jobsCsv", "npc_jobs" },
			{ "SocialNetwork", "videoPostsCsv", "video_posts" },
			{ "GachaManager", "giftboxesCsv", "giftboxes" },
			{ "GachaManager", "avatarItemsCsv", "avatar_items" },
		};

		/// <summary>
		/// The character prefabs under Resources/Characters, each built from its flash scene file there.
		/// </summary>
		static readonly string[] Characters = { "girl", "boy" };

		/// <summary>
		/// The player's values (currencies and counters): the level table pays cash, energy and gems,
		/// the community event counts droplets.
		/// </summary>
		static readonly string[] PlayerValues = { "energy", "xp", "cash", "gems", "droplets" };

		/// <summary>The icon cache's folder under Resources (its blank art lists the icons there are).</summary>
		const string IconDirectory = "Icons";

		/// <summary>The scene addition prefabs (Prefabs/SceneAdditions), each a flash scene.</summary>
		static readonly string[] SceneAdditions = { "fountain_anim", "pigeons_anim" };

		/// <summary>The location the game starts in (the scene manager's inspector value).</summary>
		const string DefaultLocation = "home_apartment";

		/// <summary>The build's bundle id (the app settings asset's), the package its Android files path names.</summary>
		const string BundleId = "com.zenmetor.kandk";

		LocalServer server;

		StandInPlayer() { }

		public GameManager Manager { get { return GameManager.Instance; } }

		/// <summary>
		/// Starts the game as the engine's player does: a fresh engine, saves and PlayerPrefs under
		/// persistentDataPath, the server stand-in (its own, or the one at serverUrl that other
		/// players share), the boot scene; then runs frames until loading is done and the first
		/// scene is in (throws when it does not get there); whileLoading runs after each of those frames.
		/// </summary>
		public static StandInPlayer Boot(string persistentDataPath, string serverUrl = null, Action<StandInPlayer> whileLoading = null)
		{
			FrameDriver.Reset();
			Application.persistentDataPath = persistentDataPath;
			Application.SceneLoader = SceneTable.Build;

			StandInPlayer player = new StandInPlayer();
			if (serverUrl == null)
			{
				player.server = LocalServer.Start();
				serverUrl = player.server.BaseUrl;
			}
			try
			{
				BuildBootScene(serverUrl);
				player.RunUntil(IsFirstSceneIn, BootTimeoutSeconds, whileLoading);
			}
			catch
			{
				player.Dispose();
				throw;
			}
			return player;
		}

		/// <summary>
		/// Hands one typed line to the device (tap, look, back, type: Touch) or else to the game's developer
		/// console, runs a few frames (and any scene
		/// change the line started, to its end) and answers the console's text.
		/// </summary>
		public string Type(string line)
		{
			string answer = Touch.Handle(line, this) ?? torveLioConsole.RunCommand(line);
			RunFrames(FramesPerLine);
			for (int i = 0; i < MaxSceneChangeFrames && IsChangingScenes() && !Application.HasQuit; i++)
			{
				Frame();
			}
			return answer;
		}

		/// <summary>A device line (tap, look, back, type, pause, resume) with no frames run after it, as
		/// while the game loads; null for a console line.</summary>
		public string Device(string line)
		{
			return Touch.Handle(line, this);
		}

		public void RunFrames(int count)
		{
			for (int i = 0; i < count && !Application.HasQuit; i++)
			{
				Frame();
			}
		}

		/// <summary>
		/// Ends the game as a device does when the app is closed: the frame's work is finished, then
		/// Application.Quit (OnApplicationQuit saves; PlayerPrefs are written).
		/// </summary>
		public void Quit()
		{
			RunFrames(FramesPerLine);
			Application.Quit();
			Dispose();
		}

		public void Dispose()
		{
			if (server != null)
			{
				server.Dispose();
				server = null;
			}
		}

		#region Boot scene

		static void BuildBootScene(string serverUrl)
		{
			// The ad networks' reward callback goes to the game's server.
			Plugins.AdNetworks.RewardCallbackUrl = serverUrl + "/video_reward";
			// The app settings asset ("AppSettings") as the build saved it; its other values are the defaults.
			pellaNo.gtApplication.SetBundleId(BundleId);
			GameObject managerObject = new GameObject("GameManager");
			managerObject.SetActive(false);
			GameManager manager = managerObject.AddComponent<GameManager>();
			SceneObjects.FillSerializedFields(manager);
			manager.coreComponents = MakePrefabs(CoreComponents, serverUrl);
			manager.gameComponents = MakePrefabs(GameComponents, serverUrl);
			AssignDataFiles(manager);
			manager.playerValues = new List<string>(PlayerValues);
			SceneObjects.SetField(manager, "loadSceneName", SceneTable.LoadingScene);

			RegisterCharacterPrefabs();
			managerObject.SetActive(true);

			SceneTable.Build(SceneTable.LoadingScene);
		}

		/// <summary>
		/// One blank prefab per component: an object carrying the component, its serialized fields
		/// as a new object in the editor has them, plus the inspector values the player knows.
		/// </summary>
		static gtComponent[] MakePrefabs(Type[] types, string serverUrl)
		{
			gtComponent[] prefabs = new gtComponent[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				GameObject prefab = new GameObject(types[i].Name);
				prefab.SetActive(false);
				gtComponent component = (gtComponent)prefab.AddComponent(types[i]);
				if (component is NotificationTray)
				{
					MakeTrayCanvas((NotificationTray)component);
				}
				SceneObjects.FillSerializedFields(component);
				AssignDataFiles(component);

				NetworkManager network = component as NetworkManager;
				if (network != null)
				{
					network.liveServer.hostServer = serverUrl;
					network.debugServer.hostServer = serverUrl;
				}

				gtUIManager ui = component as gtUIManager;
				if (ui != null)
				{
					UIPrefabs.Assign(ui, MakeTransitionPrefab());
				}

				PopupManager popups = component as PopupManager;
				if (popups != null)
				{
					UIPrefabs.AssignPopups(popups);
				}

				CustIconCache icons = component as CustIconCache;
				if (icons != null)
				{
					SceneObjects.SetField(icons, "iconDirectory", IconDirectory);
				}

				NotificationTray tray = component as NotificationTray;
				if (tray != null)
				{
					SceneObjects.SetField(tray, "trayItems", MakeTrayItems());
				}

				gtHuntPeckManager hunts = component as gtHuntPeckManager;
				if (hunts != null)
				{
					// The hunt prefab, a world-space canvas in the scene, carries the game's HuntPeck.
					GameObject huntPrefab = new GameObject("HuntPeck", typeof(RectTransform), typeof(Canvas));
					huntPrefab.SetActive(false);
					Resources.Register("Prefabs/HuntPeck", huntPrefab);
					SceneObjects.SetField(hunts, "huntPeckPrefab", huntPrefab.AddComponent<HuntPeck>());
				}

				gtSceneManager scenes = component as gtSceneManager;
				if (scenes != null)
				{
					scenes.scenesInBuild = ReadLocations();
					SceneObjects.SetField(scenes, "defaultSceneName", DefaultLocation);
					SceneObjects.SetField(scenes, "navigationButtonPrefab", MakeNavigationButtonPrefab());
					foreach (string addition in SceneAdditions)
					{
						GameObject additionPrefab = new GameObject(addition);
						additionPrefab.SetActive(false);
						additionPrefab.AddComponent<gtFlashScene>().sceneFile = LoadData("Scenes/" + addition);
						Resources.Register("Prefabs/SceneAdditions/" + addition, additionPrefab);
					}
				}

				HomePrefabs.Assign(component);
				TaskPrefabs.Assign(component);
				ProjectPrefabs.Assign(component);

				Resources.Register("Prefabs/Components/" + types[i].Name, prefab);
				prefabs[i] = component;
			}
			return prefabs;
		}

		/// <summary>
		/// The UI manager's full-screen fade (a canvas with a transition object over an image), which
		/// the game instantiates to fade to black before a restart.
		/// </summary>
		static gtCanvas MakeTransitionPrefab()
		{
			GameObject prefab = new GameObject("TransitionCanvas", typeof(RectTransform), typeof(Canvas));
			prefab.SetActive(false);
			gtCanvas canvas = prefab.AddComponent<gtCanvas>();
			// The fade lies over everything, outside the layers' queues.
			canvas.priority = gtUIManager.Priority.AlwaysOn;
			gtTransitionObject transition = prefab.AddComponent<gtTransitionObject>();
			GameObject image = new GameObject("image", typeof(RectTransform));
			image.transform.SetParent(prefab.transform);
			transition.image = image.AddComponent<gtImage>();
			transition.canvas = canvas;
			SceneObjects.FillSerializedFields(canvas);
			SceneObjects.FillSerializedFields(transition);
			Resources.Register("Prefabs/UI/TransitionCanvas", prefab);
			return canvas;
		}

		/// <summary>
		/// The character prefabs ("Characters/girl"...): a blank object carrying a gtFlashScene with the
		/// character's scene file and the slot selections the editor saved on it, which the file's slot
		/// rows give (slot, name, colour category, pieces, mandatory 1/0, selected piece number).
		/// </summary>
		static void RegisterCharacterPrefabs()
		{
			foreach (string name in Characters)
			{
				TextAsset sceneFile = LoadData("Characters/" + name);
				GameObject prefab = new GameObject(name);
				prefab.SetActive(false);
				gtFlashScene scene = prefab.AddComponent<gtFlashScene>();
				SceneObjects.FillSerializedFields(scene);
				scene.sceneFile = sceneFile;
				foreach (List<string> row in gtCSV.GetCSVDataFromTextAsset(sceneFile))
				{
					if (row[0] == "slot" && row.Count >= 6)
					{
						scene.serializedCustomizations.Add(new SerializedCust { SlotName = row[1], Manditory = row[4] == "1", SelectedCust = int.Parse(row[5]) });
					}
				}
				Resources.Register("Characters/" + name, prefab);
			}
		}

		/// <summary>
		/// The map button the scene manager places on a location's markers: a NavigationButton on a
		/// canvas, with a look for each entrance type and its entrance option (a backing image, with
		/// cost badges that each hold an icon and an amount), blank otherwise.
		/// </summary>
		static gtNavigationButton MakeNavigationButtonPrefab()
		{
			GameObject prefab = new GameObject("NavigationButton", typeof(RectTransform), typeof(Canvas));
			prefab.SetActive(false);
			NavigationButton button = prefab.AddComponent<NavigationButton>();
			Array types = Enum.GetValues(typeof(gtEntranceData.EntranceButtonTypes));
			button.buttonTypesList = new gtNavigationButton.gtNavigationButtonTypeDefinition[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				button.buttonTypesList[i] = new gtNavigationButton.gtNavigationButtonTypeDefinition { ButtonType = (gtEntranceData.EntranceButtonTypes)types.GetValue(i), theColor = Color.white };
			}

			GameObject option = new GameObject("EntranceUIObject", typeof(RectTransform), typeof(gtImage));
			option.SetActive(false);
			EntranceUIObject entrance = option.AddComponent<EntranceUIObject>();
			entrance.cashCost = MakeCostBadge(option, "cashCost");
			entrance.energyCost = MakeCostBadge(option, "energyCost");
			entrance.starsCost = MakeCostBadge(option, "starsCost");
			SceneObjects.FillUIFields(entrance);
			Resources.Register("Prefabs/UI/EntranceUIObject", option);
			SceneObjects.SetField(button, "entrancePrefab", entrance);

			SceneObjects.FillUIFields(button);
			Resources.Register("Prefabs/UI/NavigationButton", prefab);
			return button;
		}

		static RectTransform MakeCostBadge(GameObject option, string name)
		{
			GameObject badge = new GameObject(name, typeof(RectTransform), typeof(gtImage));
			badge.transform.SetParent(option.transform, false);
			new GameObject("icon", typeof(RectTransform), typeof(gtImage)).transform.SetParent(badge.transform, false);
			new GameObject("amount", typeof(RectTransform), typeof(gtUIText)).transform.SetParent(badge.transform, false);
			return badge.GetComponent<RectTransform>();
		}

		/// <summary>
		/// The notification tray's canvas, a child of the tray that shows while the tray is open,
		/// holding the items' container; it concedes (hides while a screen or popup is shown).
		/// </summary>
		static void MakeTrayCanvas(NotificationTray tray)
		{
			GameObject canvasObject = new GameObject("NotificationTray", typeof(RectTransform), typeof(Canvas));
			canvasObject.SetActive(false);
			canvasObject.transform.SetParent(tray.transform, false);
			gtCanvas canvas = canvasObject.AddComponent<gtCanvas>();
			SceneObjects.FillSerializedFields(canvas);
			canvas.priority = gtUIManager.Priority.ConcedePriority;
			GameObject container = new GameObject("items", typeof(RectTransform));
			container.transform.SetParent(canvasObject.transform, false);
			SceneObjects.SetField(tray, "canvas", canvas);
			SceneObjects.SetField(tray, "itemContainer", container);
		}

		/// <summary>
		/// The notification tray's items as its inspector lists them: the name the game queues, a
		/// blank prefab carrying the item's script, seconds shown, queue and priority (lower first).
		/// </summary>
		static List<NotificationTray.TrayItem> MakeTrayItems()
		{
			object[,] items =
			{
				{ "LocationNotif", typeof(LocationUI), NotificationTray.QueueType.Notification, 0f },
				{ "goal_complete", typeof(GoalNotification), NotificationTray.QueueType.Notification, 1f },
				{ "goal", typeof(GoalNotification), NotificationTray.QueueType.Notification, 2f },
				{ "MasteryProgress", typeof(MasteryNotification), NotificationTray.QueueType.Notification, 3f },
				{ "EventProgress", typeof(EventPopIn), NotificationTray.QueueType.Notification, 4f },
				{ "project_5star", typeof(ProjectProgressUI), NotificationTray.QueueType.Hud, 5f },
				{ "new_customization", typeof(CustomizationPopIn), NotificationTray.QueueType.Hud, 6f },
				{ "social_post", typeof(SocialPostNotification), NotificationTray.QueueType.Notification, 7f },
			};
			List<NotificationTray.TrayItem> trayItems = new List<NotificationTray.TrayItem>();
			for (int i = 0; i < items.GetLength(0); i++)
			{
				Type type = (Type)items[i, 1];
				GameObject prefab = new GameObject(type.Name, typeof(RectTransform));
				prefab.SetActive(false);
				SceneObjects.FillSerializedFields((MonoBehaviour)prefab.AddComponent(type));
				Resources.Register("Prefabs/Tray/" + items[i, 0], prefab);
				trayItems.Add(new NotificationTray.TrayItem { Name = (string)items[i, 0], Prefab = prefab,
					QueueType = (NotificationTray.QueueType)items[i, 2], Priority = (float)items[i, 3] });
			}
			// The post notification's like and follower tickers are parts of its row, shown with it.
			GameObject postRow = trayItems.Find(item => item.Name == "social_post").Prefab;
			foreach (string ticker in new string[] { "likesTicker", "followersTicker" })
			{
				GameObject part = new GameObject(ticker, typeof(RectTransform));
				part.transform.SetParent(postRow.transform, false);
				SceneObjects.FillUIFields(part.AddComponent<ValueTicker>());
				SceneObjects.SetField(postRow.GetComponent<SocialPostNotification>(), ticker, part.GetComponent<ValueTicker>());
			}
			return trayItems;
		}

		/// <summary>
		/// Sets each data file field the component (or a class it derives from) has.
		/// </summary>
		internal static void AssignDataFiles(Component component)
		{
			for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				for (int i = 0; i < DataFiles.GetLength(0); i++)
				{
					if (type.Name == DataFiles[i, 0])
					{
						SceneObjects.SetField(component, DataFiles[i, 1], LoadData(DataFiles[i, 2]));
					}
				}
			}

			// The ad settings sit in a class the ad manager keeps.
			AdManager ads = component as AdManager;
			if (ads != null)
			{
				object moPub = SceneObjects.GetField(ads, "moPubManager");
				SceneObjects.SetField(moPub, "settings", LoadData("ad_settings"));
				// A rewarded video zone of each network for each currency a video can pay.
				string[] videoTypes = { "cash", "gems", "energy" };
				SceneObjects.SetField(SceneObjects.GetField(ads, "adColonyManager"), "zones",
					Array.ConvertAll(videoTypes, t => new AdManager.AdColonyManager.AdZone { type = t, zoneId = "vz_" + t }));
				SceneObjects.SetField(SceneObjects.GetField(ads, "unityAdsManager"), "zones",
					Array.ConvertAll(videoTypes, t => new AdManager.UnityAdsManager.AdZone { type = t, zoneId = "rewardedVideo" }));
			}
		}

		static TextAsset LoadData(string path)
		{
			TextAsset asset = Resources.Load<TextAsset>(path);
			if (asset == null)
			{
				throw new InvalidOperationException("No data file Resources/" + path);
			}
			return asset;
		}

		/// <summary>
		/// The scene manager's location list, read from locations.csv (id, scene, name, ui_screen,
		/// adjacent ids separated by ';', sound category, task category, label on entrances, social
		/// (random NPCs stand there: 1/0), the fame cap of those NPCs; row 0 is the header).
		/// </summary>
		static gtLocationData[] ReadLocations()
		{
			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(LoadData("locations"));
			List<gtLocationData> locations = new List<gtLocationData>();
			for (int i = 1; i < rows.Count; i++)
			{
				List<string> row = rows[i];
				if (row.Count < 7 || string.IsNullOrEmpty(row[0]))
				{
					continue;
				}
				gtLocationData location = new gtLocationData(row[0], row[1], row[2], row[3] == "1");
				location.Adjacent.AddRange(row[4].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
				location.soundCatagory = row[5];
				location.taskCatagory = row[6];
				location.label = row.Count > 7 ? row[7] : string.Empty;
				location.isSocial = row.Count > 8 && row[8] == "1";
				double.TryParse(row.Count > 9 ? row[9] : "0", NumberStyles.Float, CultureInfo.InvariantCulture, out location.maxFame);
				locations.Add(location);
			}
			return locations.ToArray();
		}

		#endregion

		#region Frames

		static bool IsFirstSceneIn()
		{
			GameManager manager = GameManager.Instance;
			if (manager == null || manager.IsLoading)
			{
				return false;
			}
			gtSceneManager scenes = manager.GetGtComponent<gtSceneManager>();
			return scenes != null && scenes.TransitionStage == gtSceneManager.TransitionType.InScene && !scenes.IsChangingScenes;
		}

		static bool IsChangingScenes()
		{
			GameManager manager = GameManager.Instance;
			gtSceneManager scenes = manager != null ? manager.GetGtComponent<gtSceneManager>() : null;
			return manager != null && (manager.IsLoading || (scenes != null && scenes.IsChangingScenes));
		}

		void RunUntil(Func<bool> done, int timeoutSeconds, Action<StandInPlayer> eachFrame)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				if (Application.HasQuit)
				{
					throw new InvalidOperationException("The game quit while starting.");
				}
				if (clock.Elapsed.TotalSeconds > timeoutSeconds)
				{
					GameManager manager = GameManager.Instance;
					throw new TimeoutException(string.Format("The game did not reach its first scene in {0} s (loading: {1}, status: {2}, scene: {3}).",
						timeoutSeconds, manager != null && manager.IsLoading, manager != null ? manager.GetLoadingMessage() : "no game manager",
						Application.loadedLevelName));
				}
				Frame();
				if (eachFrame != null)
				{
					eachFrame(this);
				}
			}
		}

		static void Frame()
		{
			Stopwatch clock = Stopwatch.StartNew();
			FrameDriver.Step();
			int rest = MinFrameMilliseconds - (int)clock.ElapsedMilliseconds;
			if (rest > 0)
			{
				Thread.Sleep(rest);
			}
		}

		#endregion
	}
}
