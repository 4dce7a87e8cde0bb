// Stand-in for the UI prefabs that the editor assigns in the boot scene: the UI manager's screen, HUD and UI
// object lists and the popup manager's popups, each a blank canvas object carrying the game's class (its own
// gtCanvas on the same object, its buttons and texts blank children), with the few inspector values the
// player knows (layers, priorities, the bottom bar's buttons and their lock variables).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using pellaNo.Manager;
using pellaNo.UI;

namespace UnityPlayer
{
	internal static class UIPrefabs
	{
		/// <summary>The canvas screens the game opens by name, and their classes.</summary>
		static readonly (string Name, Type Screen)[] Screens =
		{
			("Contacts", typeof(ContactsScreen)), ("Gacha", typeof(GachaScreen)), ("GiftSelect", typeof(GiftSelectScreen)),
			("IAP", typeof(IAPScreen)), ("MostFollowed", typeof(MostFollowedScreen)), ("Options", typeof(OptionsScreen)),
			("Promos", typeof(PromoScreen)), ("Quest", typeof(QuestScreenUI)),
		};

		/// <summary>The bottom bar's buttons: BottomHUD field, the button's class, its lock variable.</summary>
		static readonly (string Field, Type Button, string LockVariable)[] BottomButtons =
		{
			("contactsButton", typeof(BottomHUDButton), "contacts_menu"), ("feedButton", typeof(FeedButton), "feed_menu"),
			("customizationButton", typeof(BottomHUDButton), "customization_menu"), ("selfieButton", typeof(BottomHUDButton), "selfie_menu"),
			("giftboxButton", typeof(GiftboxButton), "giftbox_menu"), ("goalsButton", typeof(GoalsButton), "quest_menu"),
		};

		/// <summary>Parts whose class is a subclass of their field's type (a GameObject field: the class its object carries): owner, field, class.</summary>
		static readonly (Type Owner, string Field, Type Class)[] PartClasses =
		{
			(typeof(KeyboardPopup), "keyboardText", typeof(SelectableKeyboardText)),
			(typeof(PromoScreen), "bundleAnimPrefab", typeof(PromoBundleAnim)),
			(typeof(MFContactUI), "contactBacking", typeof(gtImage)), (typeof(MFContactUI), "selectCircle", typeof(gtImage)),
			(typeof(QuestScreenUI), "AchievementButton", typeof(gtToggle)),
		};

		/// <summary>Arrays the editor filled: owner, field, length (a currency icon each for cash, gems,
		/// energy, project, xp and date; six event tiers).</summary>
		static readonly (Type Owner, string Field, int Length)[] ArrayLengths =
		{
			(typeof(ContentsItem), "currencyIcons", 6), (typeof(PromoProgress), "progressTiers", 6),
		};

		public static int ArrayLength(Type owner, string field)
		{
			foreach (var array in ArrayLengths)
			{
				if (array.Owner.IsAssignableFrom(owner) && array.Field == field)
				{
					return array.Length;
				}
			}
			return 0;
		}

		public static Type PartClass(Type owner, string field)
		{
			foreach (var part in PartClasses)
			{
				if (part.Owner.IsAssignableFrom(owner) && part.Field == field)
				{
					return part.Class;
				}
			}
			return null;
		}

		/// <summary>
		/// List rows whose height the screen measures on the row prefab's layout: screen, its row
		/// prefab fields, the row's parts that a vertical layout group lays out (the row is one too).
		/// </summary>
		static readonly (Type Screen, string[] Fields, string[] LayoutParts)[] LayoutRows =
		{
			(typeof(FeedUI), new string[] { "postPrefab", "imagePostPrefab", "videoPostPrefab" }, new string[] { "postLayout" }),
		};

		/// <summary>
		/// The screen's layout row prefabs: blank UI objects carrying the row's class and a vertical
		/// layout group, as are their layout parts.
		/// </summary>
		public static void MakeLayoutRows(MonoBehaviour screen)
		{
			foreach (var rows in LayoutRows)
			{
				if (rows.Screen != screen.GetType())
				{
					continue;
				}
				foreach (string field in rows.Fields)
				{
					Type rowClass = SceneObjects.FieldType(screen, field);
					GameObject prefab = new GameObject(rowClass.Name, typeof(RectTransform), typeof(UnityEngine.UI.VerticalLayoutGroup));
					prefab.SetActive(false);
					MonoBehaviour row = (MonoBehaviour)prefab.AddComponent(rowClass);
					SceneObjects.FillUIFields(row);
					foreach (string part in rows.LayoutParts)
					{
						((GameObject)SceneObjects.GetField(row, part)).AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
					}
					SceneObjects.SetField(screen, field, row);
				}
			}
		}

		/// <summary>The animations a screen's code finds by id: screen, field of the container, ids.</summary>
		static readonly (Type Screen, string Container, string[] Ids)[] Animations =
		{
			(typeof(IAPScreen), "listAnimationCurves", new string[] { "list_open", "list_close" }),
			(typeof(PromoScreen), "tweenerAnimationCurves", new string[] { "next" }),
		};

		/// <summary>The HUD node of the scenes (gtUIManager.HudPrefab's default) and the screens' node.</summary>
		public const string HudNode = "HudLayer";
		public const string ScreenNode = "CanvasScreens";

		const string PopupLayer = "Popup";

		public static void Assign(gtUIManager ui, gtCanvas transition)
		{
			SceneObjects.ChildClass = PartClass;
			SceneObjects.ArrayLength = ArrayLength;
			ui.UIPrefabs = new gtCanvas[] { transition, Make("SwipeGuide", typeof(SwipeGuide), gtUIManager.Priority.AlwaysOn) };

			ui.ScreenPrefabs = new gtUIManager.ScreenPrefab[Screens.Length];
			for (int i = 0; i < Screens.Length; i++)
			{
				ui.ScreenPrefabs[i] = new gtUIManager.ScreenPrefab { ScreenName = Screens[i].Name, canvasPrefab = Make(Screens[i].Name, Screens[i].Screen, gtUIManager.Priority.Medium) };
			}
			AddGroupRoles(ui.ScreenPrefabs[0].canvasPrefab.GetComponent<ContactsScreen>());
			// The Options screen's hidden device id button (four quick taps show the device id).
			new GameObject("deviceIdButton", typeof(RectTransform), typeof(DebugDeviceIdButton)).transform.SetParent(Array.Find(ui.ScreenPrefabs, p => p.ScreenName == "Options").canvasPrefab.transform, false);
			AddSpecialFilter(Array.Find(ui.ScreenPrefabs, p => p.ScreenName == "IAP").canvasPrefab.GetComponent<IAPScreen>(), "starter_tab");
			GachaPrefabs.Assign();
			// The quest screen's rows show their selection on an Animator of their own.
			QuestItemUI questItem = (QuestItemUI)SceneObjects.GetField(((GameObject)Resources.Load("Prefabs/UI/Quest")).GetComponent<QuestScreenUI>(), "QuestItemPrefab");
			questItem.gameObject.AddComponent<Animator>();

			ui.HudPrefabs = new gtUIManager.HudPrefab[]
			{
				new gtUIManager.HudPrefab { HudNodeName = HudNode, canvasPrefab = Make("TopHUD", typeof(TopHUD), gtUIManager.Priority.AlwaysOn) },
				new gtUIManager.HudPrefab { HudNodeName = HudNode, canvasPrefab = MakeBottomHud() },
				new gtUIManager.HudPrefab { HudNodeName = HudNode, canvasPrefab = Make("bottom_options_canvas", typeof(OptionsHandler), gtUIManager.Priority.AlwaysOn) },
				new gtUIManager.HudPrefab { HudNodeName = HudNode, canvasPrefab = Make("CallChat", typeof(CallChat), gtUIManager.Priority.AlwaysOn, "", MakeCallChatOption) },
			};
			MakeContactRow(((GameObject)Resources.Load("Prefabs/UI/Contacts")).GetComponent<ContactsScreen>());
			MakeMostFollowedRows(((GameObject)Resources.Load("Prefabs/UI/MostFollowed")).GetComponent<MostFollowedScreen>());
			MakeChatBubble("chat_bubble_canvas-dev");
			MakeChatBubble("chat_bubble_canvas_flipped-dev");
			// The followers HUD's counter and sticker animations play on its own Animator.
			ui.PersistentHUDs = new gtCanvas[] { Make("FollowersHUD", typeof(FollowersHUD), gtUIManager.Priority.AlwaysOn, "", hud => hud.gameObject.AddComponent<Animator>()) };
		}

		/// <summary>
		/// The Contacts screen's row is a UI object (a RectTransform, whose height the list reads) that
		/// also carries the group tab's roles (leader, member, join and invite; each requires the
		/// others), their buttons and title blank children; the group tab's rows show in its scroller.
		/// </summary>
		static void AddGroupRoles(ContactsScreen contacts)
		{
			GameObject row = ((Component)SceneObjects.GetField(contacts, "contactUIPrefab")).gameObject;
			row.AddComponent<RectTransform>();
			row.AddComponent<GroupLeaderUI>();
			GroupTab groupTab = contacts.GetComponentInChildren<GroupTab>();
			((Transform)SceneObjects.GetField(groupTab, "groupContent")).SetParent(((GameObject)SceneObjects.GetField(groupTab, "groupScroller")).transform, false);
			foreach (MonoBehaviour role in new MonoBehaviour[] { row.GetComponent<GroupLeaderUI>(), row.GetComponent<GroupMemberUI>(), row.GetComponent<GroupJoinUI>(), row.GetComponent<GroupInviteUI>(), row.GetComponent<ContactUI>() })
			{
				SceneObjects.FillUIFields(role);
			}
		}

		/// <summary>
		/// The store screen's special tab, named as the special IAP tab of iap_products.csv: a blank
		/// tab object with its normal, selected and pressed images and its text. The filter tabs, toggles
		/// in FilterType order (K-Gems, Cash, Energy, then Droplets: the special tab, whose special icon
		/// the Droplets list shows), each switched on calls SetFilter with its index.
		/// </summary>
		static void AddSpecialFilter(IAPScreen store, string name)
		{
			GameObject tab = new GameObject(name, typeof(RectTransform));
			string[] tabs = { "kgems_tab", "cash_tab", "energy_tab", name };
			gtToggle[] toggles = new gtToggle[tabs.Length];
			for (int i = 0; i < tabs.Length; i++)
			{
				GameObject toggle = i < tabs.Length - 1 ? new GameObject(tabs[i], typeof(RectTransform)) : tab;
				toggle.transform.SetParent(store.transform, false);
				toggles[i] = toggle.AddComponent<gtToggle>();
				PersistentCall.Wire(toggle, store, "SetFilter", i);
			}
			SceneObjects.SetField(store, "filterToggles", toggles);
			List<IAPScreen.SpecialFilter> filters = (List<IAPScreen.SpecialFilter>)SceneObjects.GetField(store, "specialFilters");
			filters.Add(new IAPScreen.SpecialFilter
			{
				FilterName = name, FilterObject = tab, FilterNormal = Part<gtImage>(tab, "normal"), FilterSelected = Part<gtImage>(tab, "selected"),
				FilterPressed = Part<gtImage>(tab, "pressed"), FilterText = Part<gtUIText>(tab, "text"),
			});
		}

		static T Part<T>(GameObject owner, string name) where T : Component
		{
			GameObject part = new GameObject(name, typeof(RectTransform));
			part.transform.SetParent(owner.transform, false);
			return part.AddComponent<T>();
		}

		/// <summary>
		/// The Contacts screen's row: one UI object carrying the contact's parts (ContactUI and the
		/// group roles it switches off) on the row's rect; the list's and the row's sizes.
		/// </summary>
		static void MakeContactRow(ContactsScreen contacts)
		{
			GameObject row = new GameObject("contact_item", typeof(RectTransform));
			row.SetActive(false);
			foreach (Type part in new Type[] { typeof(BaseContactUIItem), typeof(GroupInviteUI), typeof(GroupMemberUI), typeof(GroupJoinUI), typeof(GroupLeaderUI), typeof(ContactUI) })
			{
				SceneObjects.FillUIFields((MonoBehaviour)(row.GetComponent(part) ?? row.AddComponent(part)));
			}
			// A row 100 high in a list 1000 high; the gift button shows its sprite on an image.
			row.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 100f);
			((gtScrollRect)SceneObjects.GetField(contacts, "gtScrollRect")).GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 1000f);
			((gtButton)SceneObjects.GetField(contacts, "sendGiftButton")).gameObject.AddComponent<gtImage>();
			// The krew title field's end edit reaches GroupTitleUI.OnTitleSubmitted, as the editor wired it.
			GroupTitleUI title = (GroupTitleUI)SceneObjects.GetField(row.GetComponent<GroupLeaderUI>(), "groupTitle");
			PersistentCall.Wire(((UnityEngine.UI.InputField)SceneObjects.GetField(title, "titleInputField")).gameObject, title, "OnTitleSubmitted");
			Resources.Register("Prefabs/UI/contact_item", row);
			SceneObjects.SetField(contacts, "contactUIPrefab", row.GetComponent<BaseContactUIItem>());
		}

		/// <summary>
		/// The most-followed screen's rows, UI objects 100 high in a list 1000 high: a contact's
		/// (MFBaseUI with MFContactUI) and a reward's to collect (MFBaseUI with the club's and the
		/// rank's parts, which switch each other off).
		/// </summary>
		static void MakeMostFollowedRows(MostFollowedScreen screen)
		{
			foreach (var row in new (string Field, Type[] Parts)[] { ("mostFollowedItemPrefab", new Type[] { typeof(MFBaseUI), typeof(MFContactUI) }),
				("mostFollowedCollectItemPrefab", new Type[] { typeof(MFBaseUI), typeof(MFClubUI), typeof(MFRankUI) }) })
			{
				GameObject item = new GameObject(row.Field, typeof(RectTransform));
				item.SetActive(false);
				foreach (Type part in row.Parts)
				{
					SceneObjects.FillUIFields((MonoBehaviour)item.AddComponent(part));
				}
				item.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 100f);
				Resources.Register("Prefabs/UI/MostFollowed/" + row.Field, item);
				SceneObjects.SetField(screen, row.Field, item.GetComponent<MFBaseUI>());
			}
			((gtScrollRect)SceneObjects.GetField(screen, "scroller")).GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 1000f);
		}

		/// <summary>
		/// The phone call's animations (its own Animator) and its option row: a button with its open
		/// animation and its row height.
		/// </summary>
		static void MakeCallChatOption(MonoBehaviour callChat)
		{
			callChat.gameObject.AddComponent<Animator>();
			GameObject option = new GameObject("CallChatOption", typeof(RectTransform), typeof(gtButton), typeof(Animator), typeof(UnityEngine.UI.LayoutElement));
			option.SetActive(false);
			SceneObjects.FillUIFields(option.AddComponent<CallChatOption>());
			Resources.Register("Prefabs/UI/CallChatOption", option);
			SceneObjects.SetField(callChat, "optionPrefab", option.GetComponent<CallChatOption>());
		}

		/// <summary>
		/// A chat bubble over a character (the character factory loads it from Prefabs/UI): a
		/// world-space canvas carrying ChatWindow, its option a ChatUIOption with its Animator.
		/// </summary>
		static void MakeChatBubble(string name)
		{
			GameObject option = new GameObject("ChatUIOption", typeof(RectTransform), typeof(Animator));
			option.SetActive(false);
			ChatUIOption chatOption = option.AddComponent<ChatUIOption>();
			SceneObjects.FillUIFields(chatOption);
			Resources.Register("Prefabs/UI/" + name + "/ChatUIOption", option);
			Make(name, typeof(ChatWindow), gtUIManager.Priority.AlwaysOn, "", window => SceneObjects.SetField(window, "optionPrefab", chatOption));
		}

		/// <summary>
		/// Every popup field of the popup manager gets its popup prefab: it opens itself in the
		/// popup layer when the game instantiates it.
		/// </summary>
		public static void AssignPopups(PopupManager popups)
		{
			foreach (FieldInfo field in typeof(PopupManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
			{
				if (typeof(Popup).IsAssignableFrom(field.FieldType))
				{
					gtCanvas canvas = Make(field.Name, field.FieldType, gtUIManager.Priority.Medium, PopupLayer);
					canvas.openOnStart = true;
					field.SetValue(popups, canvas.gameObject.GetComponent(field.FieldType));
				}
			}
		}

		/// <summary>
		/// A blank canvas prefab carrying the script; the script's own gtCanvas field (a popup's)
		/// is the canvas on the same object.
		/// </summary>
		static gtCanvas Make(string name, Type script, gtUIManager.Priority priority, string layer = "", Action<MonoBehaviour> setup = null)
		{
			GameObject prefab = new GameObject(name, typeof(RectTransform), typeof(Canvas));
			prefab.SetActive(false);
			gtCanvas canvas = prefab.AddComponent<gtCanvas>();
			canvas.priority = priority;
			canvas.canvasLayer = layer;
			MonoBehaviour component = (MonoBehaviour)prefab.AddComponent(script);
			UseOwnCanvas(component, canvas);
			if (setup != null)
			{
				setup(component);
			}
			SceneObjects.FillUIFields(component);
			SceneObjects.FillSerializedFields(canvas);
			WireLists(component);
			Resources.Register("Prefabs/UI/" + name, prefab);
			return canvas;
		}

		/// <summary>
		/// A screen's scrolling lists ask the nearest script above them that makes list rows (the
		/// screen, or a list maker of its own) for their rows and show them in a blank content; the
		/// animations its code plays are there (blank ones, which end at once).
		/// </summary>
		public static void WireLists(MonoBehaviour component)
		{
			WireList(component.transform);
			foreach (var animations in Animations)
			{
				if (animations.Screen == component.GetType())
				{
					GameObject container = (GameObject)SceneObjects.GetField(component, animations.Container);
					foreach (string id in animations.Ids)
					{
						GameObject animation = new GameObject(id, typeof(RectTransform));
						animation.transform.SetParent(container.transform, false);
						animation.AddComponent<TweenerAnimationCurve>().id = id;
					}
				}
			}
		}

		static void WireList(Transform node)
		{
			gtScrollRect list = node.GetComponent<gtScrollRect>();
			if (list != null)
			{
				GameObject creator = null;
				for (Transform t = node; t != null && creator == null; t = t.parent)
				{
					foreach (MonoBehaviour script in t.GetComponents<MonoBehaviour>())
					{
						if (script is gtScrollRectItemCreator)
						{
							creator = script.gameObject;
						}
					}
				}
				list.ItemCreator = creator ?? list.ItemCreator;
				GameObject content = new GameObject("content", typeof(RectTransform));
				content.transform.SetParent(list.transform, false);
				list.content = content.GetComponent<RectTransform>();
			}
			for (int i = 0; i < node.childCount; i++)
			{
				WireList(node.GetChild(i));
			}
		}

		/// <summary>
		/// The script's own gtCanvas field (a popup's, a screen's) is the canvas on its object.
		/// </summary>
		public static void UseOwnCanvas(MonoBehaviour component, gtCanvas canvas)
		{
			for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				FieldInfo canvasField = type.GetField("canvas", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (canvasField != null && canvasField.FieldType == typeof(gtCanvas))
				{
					canvasField.SetValue(component, canvas);
				}
			}
		}

		/// <summary>
		/// The bottom bar: each button a child carrying its class, locked while its variable is 0.
		/// </summary>
		static gtCanvas MakeBottomHud()
		{
			return Make("BottomHUD", typeof(BottomHUD), gtUIManager.Priority.AlwaysOn, "", hud =>
			{
				foreach (var button in BottomButtons)
				{
					GameObject child = new GameObject(button.Field, typeof(RectTransform));
					child.transform.SetParent(hud.transform, false);
					MonoBehaviour component = (MonoBehaviour)child.AddComponent(button.Button);
					SceneObjects.SetField(component, "lockVariableName", button.LockVariable);
					SceneObjects.FillUIFields(component);
					SceneObjects.SetField(hud, button.Field, component);
				}
			});
		}
	}
}
