// Stand-in for what the editor saved in the Customization scene beside its CustScreen: the category tabs
// (each a toggle wired to its CustType), the item list (a scroll rect the screen fills, UIPrefabs wires it,
// with cell prefabs of two items each; an item's icon draws its layers through a blank material), the colour
// picker and its swatch prefab, and the marker the character stands on.
// Everything else the screen refers to is blank, as SceneObjects fills it.
using System;
using UnityEngine;
using UnityEngine.UI;
using pellaNo.Objects;

namespace UnityPlayer
{
	internal static class CustomizationScene
	{
		/// <summary>
		/// The category tabs in order (the first two are the body categories, hidden while gifting;
		/// the third is the tab the screen opens on) and whether a boy's wardrobe hides the tab.
		/// </summary>
		static readonly (string Category, bool HideForMale)[] Tabs =
		{
			("hair", false), ("makeup", true), ("tops", false), ("pants", false), ("shoes", false), ("accessory", false),
		};

		const int ItemsPerCell = 2;
		const float CellHeight = 100f;
		const float ListHeight = 1000f;

		/// <summary>Fills the screen's scene references; the caller then fills the rest blank.</summary>
		public static void Build(CustScreen screen)
		{
			GameObject root = screen.gameObject;
			screen.CustomizationTypes = new System.Collections.Generic.List<CustType>();
			foreach (var tab in Tabs)
			{
				GameObject tabObject = Child(root, tab.Category);
				Toggle toggle = tabObject.AddComponent<Toggle>();
				CustType type = tabObject.AddComponent<CustType>();
				SceneObjects.SetField(type, "tabToggle", toggle);
				SceneObjects.SetField(type, "categoryId", tab.Category);
				SceneObjects.SetField(type, "hideForMale", tab.HideForMale);
				SceneObjects.FillUIFields(type);
				toggle.onValueChanged.AddListener(on => type.ToggleSelected());
				screen.CustomizationTypes.Add(type);
			}

			screen.PurchaseOnlyToggle = Child(root, "PurchaseOnlyToggle").AddComponent<Toggle>();
			screen.PurchaseOnlyToggle.onValueChanged.AddListener(on => screen.ToggleViewOnlyPurchased());

			screen.CustItemSetPrefab = CellPrefab("cust_item_set", "item_");
			screen.CustItemFeaturedSetPrefab = CellPrefab("cust_featured_item_set", "featured_");
			screen.FeaturedHeaderPrefab = Register(Prefab("cust_featured_header", CellHeight / 2f));

			GameObject list = Child(root, "ScrollRect");
			((RectTransform)list.transform).sizeDelta = new Vector2(0f, ListHeight);
			screen.ScrollRect = list.AddComponent<gtScrollRect>();

			GameObject picker = Child(root, "CustColourPicker");
			screen.CustColourPicker = picker.AddComponent<CustColourPicker>();
			screen.CustColourPicker.ColourContainer = Child(picker, "colours");
			GameObject swatch = Prefab("cust_colour", CellHeight);
			screen.CustColourPicker.ColourPrefab = swatch.AddComponent<CustColour>();
			SceneObjects.FillUIFields(screen.CustColourPicker.ColourPrefab);
			Register(swatch);

			GameObject stand = Child(root, "character_marker");
			stand.AddComponent<gtMarker>();
			SceneObjects.SetField(screen, "placedCharacter", stand.AddComponent<PlacedCharacter>());
		}

		/// <summary>A row of the list: a CellsSet holding its items, each a CustItem with its icon.</summary>
		static CellsSet CellPrefab(string name, string itemName)
		{
			GameObject cell = Prefab(name, CellHeight);
			GameObject[] items = new GameObject[ItemsPerCell];
			for (int i = 0; i < ItemsPerCell; i++)
			{
				items[i] = Child(cell, itemName + i);
				SceneObjects.FillUIFields(items[i].AddComponent<CustItem>());
				SceneObjects.FillUIFields(items[i].AddComponent<CustItemIcon>());
				// The icon's layers are drawn through the layered-icon material.
				SceneObjects.SetField(SceneObjects.GetField(items[i].GetComponent<CustItemIcon>(), "layeredSprite"), "layeredMatPrefab", Resources.Load<Material>("Materials/LayeredIcon"));
			}
			CellsSet set = cell.AddComponent<CellsSet>();
			SceneObjects.SetField(set, "items", items);
			Register(cell);
			return set;
		}

		static GameObject Prefab(string name, float height)
		{
			GameObject prefab = new GameObject(name, typeof(RectTransform));
			prefab.SetActive(false);
			((RectTransform)prefab.transform).sizeDelta = new Vector2(0f, height);
			return prefab;
		}

		/// <summary>Makes the finished object a prefab (it leaves the scene).</summary>
		static GameObject Register(GameObject prefab)
		{
			Resources.Register("Prefabs/UI/" + prefab.name, prefab);
			return prefab;
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name, typeof(RectTransform));
			child.transform.SetParent(parent.transform, false);
			return child;
		}
	}
}
