// Stand-in for the UI prefabs that the editor assigns in the boot scene: the UI manager's screen, HUD and UI
// object lists and the popup manager's popups, each a blank canvas object carrying the game's class (its own
// gtCanvas on the same object, its buttons and texts blank children), with the few inspector values the
// player knows (layers, priorities, the bottom bar's buttons and their lock variables).
using System;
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

		/// <summary>The HUD node of the scenes (gtUIManager.HudPrefab's default) and the screens' node.</summary>
		public const string HudNode = "HudLayer";
		public const string ScreenNode = "CanvasScreens";

		const string PopupLayer = "Popup";

		public static void Assign(gtUIManager ui, gtCanvas transition)
		{
			ui.UIPrefabs = new gtCanvas[] { transition, Make("SwipeGuide", typeof(SwipeGuide), gtUIManager.Priority.AlwaysOn) };

			ui.ScreenPrefabs = new gtUIManager.ScreenPrefab[Screens.Length];
			for (int i = 0; i < Screens.Length; i++)
			{
				ui.ScreenPrefabs[i] = new gtUIManager.ScreenPrefab { ScreenName = Screens[i].Name, canvasPrefab = Make(Screens[i].Name, Screens[i].Screen, gtUIManager.Priority.Medium) };
			}

			ui.HudPrefabs = new gtUIManager.HudPrefab[]
			{
				new gtUIManager.HudPrefab { HudNodeName = HudNode, canvasPrefab = Make("TopHUD", typeof(TopHUD), gtUIManager.Priority.AlwaysOn) },
				new gtUIManager.HudPrefab { HudNodeName = HudNode, canvasPrefab = MakeBottomHud() },
				new gtUIManager.HudPrefab { HudNodeName = HudNode, canvasPrefab = Make("bottom_options_canvas", typeof(OptionsHandler), gtUIManager.Priority.AlwaysOn) },
			};
			ui.PersistentHUDs = new gtCanvas[] { Make("FollowersHUD", typeof(FollowersHUD), gtUIManager.Priority.AlwaysOn) };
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
			for (Type type = script; type != typeof(MonoBehaviour); type = type.BaseType)
			{
				FieldInfo canvasField = type.GetField("canvas", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (canvasField != null && canvasField.FieldType == typeof(gtCanvas))
				{
					canvasField.SetValue(component, canvas);
				}
			}
			if (setup != null)
			{
				setup(component);
			}
			SceneObjects.FillUIFields(component);
			SceneObjects.FillSerializedFields(canvas);
			Resources.Register("Prefabs/UI/" + name, prefab);
			return canvas;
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
