// Stand-in for the home's prefabs that the editor assigns: the furniture manager's furniture spot (a
// canvas with its task icon and its option button) and pet food bowl (a canvas with the bowl's task icon
// as its first child, the task object it shows and its pet option button), the furniture pieces
// (Prefabs/Furniture/<id>, each a blank flash scene on a canvas; a pet also has its Animator, its character animator
// and its "_feed_taskmarker"), and the project manager's "pet" type icon (blank sprites).
using UnityEngine;
using pellaNo;
using pellaNo.UI;
using pellaNo.Objects;
using pellaNo.Rendering;

namespace UnityPlayer
{
	internal static class HomePrefabs
	{
		/// <summary>The furniture pieces of furniture.csv that are not pets.</summary>
		static readonly string[] Furniture = { "couch_basic", "couch_velvet", "lamp_floor" };

		/// <summary>The pets of pets.csv.</summary>
		static readonly string[] Pets = { "pet_dog_01", "pet_cat_01" };

		/// <summary>
		/// Sets the home's prefabs on the component that holds them in the inspector.
		/// </summary>
		public static void Assign(Component component)
		{
			FurnitureManager furniture = component as FurnitureManager;
			if (furniture != null)
			{
				SceneObjects.SetField(furniture, "furnitureSpotPrefab", MakeSpot());
				SceneObjects.SetField(furniture, "foodBowlPrefab", MakeFoodBowl());
				foreach (string id in Furniture)
				{
					MakePiece(id, false);
				}
				foreach (string id in Pets)
				{
					MakePiece(id, true);
				}
			}

			ProjectManager projects = component as ProjectManager;
			if (projects != null)
			{
				ProjectManager.TypeIconDefinition pet = new ProjectManager.TypeIconDefinition { type = "pet" };
				pet.Sprite1x = pet.Sprite1xSmall = Resources.Load<Sprite>("Icons/pet");
				pet.Sprite2x = pet.Sprite2xSmall = Resources.Load<Sprite>("Icons/pet_2x");
				SceneObjects.SetField(projects, "typeIcons", new ProjectManager.TypeIconDefinition[] { pet });
			}
		}

		static FurnitureClickable MakeSpot()
		{
			GameObject prefab = new GameObject("FurnitureSpot", typeof(RectTransform), typeof(Canvas));
			prefab.SetActive(false);
			FurnitureClickable spot = prefab.AddComponent<FurnitureClickable>();
			GameObject icon = new GameObject("taskIcon", typeof(RectTransform));
			icon.transform.SetParent(prefab.transform, false);
			gtImage image = icon.AddComponent<gtImage>();
			SceneObjects.FillUIFields(image);
			SceneObjects.SetField(spot, "taskIcon", image);

			GameObject option = new GameObject("FurnitureOption", typeof(RectTransform));
			option.SetActive(false);
			SceneObjects.FillUIFields(option.AddComponent<FurnitureOption>());
			Resources.Register("Prefabs/UI/FurnitureOption", option);
			spot.optionsPrefab = option.GetComponent<FurnitureOption>();

			Resources.Register("Prefabs/UI/FurnitureSpot", prefab);
			return spot;
		}

		static FoodBowl MakeFoodBowl()
		{
			GameObject prefab = new GameObject("FoodBowl", typeof(RectTransform), typeof(Canvas));
			prefab.SetActive(false);
			new GameObject("task_icon", typeof(RectTransform)).transform.SetParent(prefab.transform, false);
			FoodBowl bowl = prefab.AddComponent<FoodBowl>();
			SceneObjects.FillUIFields(prefab.AddComponent<TaskUIObject>());

			GameObject option = new GameObject("PetOption", typeof(RectTransform));
			option.SetActive(false);
			SceneObjects.FillUIFields(option.AddComponent<TaskOptionUIObject>());
			SceneObjects.FillUIFields(option.AddComponent<PetOption>());
			Resources.Register("Prefabs/UI/PetOption", option);
			SceneObjects.SetField(bowl, "optionsPrefab", option.GetComponent<PetOption>());

			Resources.Register("Prefabs/UI/FoodBowl", prefab);
			return bowl;
		}

		static void MakePiece(string id, bool pet)
		{
			// The piece is drawn on its own canvas, so the screen shows it.
			GameObject prefab = new GameObject(id, typeof(RectTransform), typeof(Canvas));
			prefab.SetActive(false);
			SceneObjects.FillSerializedFields(prefab.AddComponent<gtFlashScene>());
			if (pet)
			{
				prefab.AddComponent<Animator>();
				prefab.AddComponent<gtCharacterAnimator>();
				GameObject feedMarker = new GameObject("_feed_taskmarker", typeof(RectTransform));
				feedMarker.tag = "Marker";
				feedMarker.transform.SetParent(prefab.transform, false);
				feedMarker.AddComponent<gtMarker>();
			}
			Resources.Register("Prefabs/Furniture/" + id, prefab);
		}
	}
}
