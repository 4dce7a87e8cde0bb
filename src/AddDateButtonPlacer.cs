/*
 * On play start, removes every child and then places an add-date button, but only in an ordinary
 * scene after the tutorial. A scene counts as ordinary when it is not a working, not an audition,
 * not a project scene and not an NPC home. The prefab loads from the asset bundle, falling back to
 * Resources; if both fail, nothing is placed.
 */
using UnityEngine;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Objects;

/*
* Script to place add date a.k.a project picker buttons
* in light of a dev-driven change which made them unnecessary on workings.
*/
public class AddDateButtonPlacer : MonoBehaviour
{
	private const string PrefabDirectory = "Prefabs/UI";
	private const string PrefabName = "add_date_button_canvas-dev";


	// ==========================================================================
	// MonoBehaviour API

	private void Start () {
		if (Application.isPlaying) {
			PurgeChildGameObjects();

			ProjectManager pm = GameManager.Instance.GetGtComponent<ProjectManager>();
			string goalUid = gtLocation.CurrentLocation.Data.UniqueId;
			// A working is recognised only by a scene id ending in "_working"; for example,
			// "park_working" skips the button.
			bool isWorking = goalUid.EndsWith("_working");
			bool isAudition = (pm.GetAuditionProjectForScene(goalUid) != null);
			bool isProject = (pm.GetProjectInstanceForScene(goalUid) != null);
			bool isHome = GameManager.Instance.GetGtComponent<HomeManager>().SceneIsNPCHome(goalUid);
			if (!isWorking && !isAudition && !isProject && !isHome && GameManager.Instance.IsTutorialDone) {
				GameObject buttonTaskPrefab = gtAssetBundleManager.LoadFile<GameObject>(PrefabName + ".prefab");
				if (buttonTaskPrefab == null) {
					buttonTaskPrefab = Resources.Load<GameObject>(string.Format("{0}/{1}", PrefabDirectory, PrefabName));
				}

				if (buttonTaskPrefab == null) {
					gtLogger.LogError(
						"nav", 
						"Could not load the NavigationButton prefab located at {0}", 
						string.Format("{0}/{1}", PrefabDirectory, PrefabName));
					return;
				}
				GameObject buttonTask = GameObject.Instantiate(buttonTaskPrefab) as GameObject;
				buttonTask.transform.SetParent(transform);
				buttonTask.transform.localPosition = Vector2.zero;

				gtMarker marker = this.GetComponent<gtMarker>();
				if (marker != null)
				{
					Canvas canvas = buttonTask.GetComponent<Canvas>();
					// The button takes its sorting layer and order from the sibling gtMarker so it
					// draws at the marker's depth.
					canvas.sortingLayerName = marker.sortingLayer;
					canvas.sortingOrder = marker.sortOrder;
				}

			}
		}
	}

	private void PurgeChildGameObjects()
	{
		for (int i = 0; i < this.transform.childCount; i++) {
			// All children are removed here, task objects included, since Destroy only takes
			// effect after the frame.
			Destroy(this.transform.GetChild(i).gameObject);
		}
	}

}
