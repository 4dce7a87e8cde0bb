/*
 * On play start, clears old non-task children and, when the current scene's project still needs a
 * costar, places one add-costar button as a child. The project's first scene supplies the working
 * helper; placement stops if there is none or its NPC anchor is already among the scene's NPCs.
 * The prefab comes from the asset bundle, then Resources, and copies sorting settings from a
 * sibling gtMarker.
 */
using UnityEngine;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Objects;

/*
* Script to place TaskUIObject button prefabs to associate an Npc with
* the project of your choice.
*/
public class AddCostarButtonPlacer : MonoBehaviour
{
	private const string PrefabDirectory = "Prefabs/UI";
	private const string PrefabName = "add_costar_button_canvas-dev";


	// ==========================================================================
	// MonoBehaviour API

	private void Start () {
		if (Application.isPlaying) {
			// Purging runs before any early return, so a scene that no longer qualifies keeps no
			// stale button.
			PurgeChildGameObjects();

			ProjectManager pm = GameManager.Instance.GetGtComponent<ProjectManager>();
			gtProjectManager.ProjectInstance projInstance = pm.GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId);

			System.Collections.Generic.Dictionary<string, string> npcDict = pm.GetNpcsForScene(gtLocation.CurrentLocation.Data.UniqueId);

			gtProjectManager.WorkingHelper wh = null;
			// A project with no scenes leaves wh null, which ends placement below.
			if (projInstance != null && projInstance.ProjectDefinition.ProjectScenes.Count > 0) {
				wh = projInstance.ProjectDefinition.ProjectScenes[0].WorkingHelper;
			}

			// no working helper, or Npc is in scene already
			if (wh == null || (npcDict != null && npcDict.ContainsKey(wh.NpcAnchorNode))) {
				return;
			}

			// Placement requires a project that is not a date and has no costar yet, and needs the
			// tutorial to be finished.
			if (projInstance != null && !projInstance.IsDate && string.IsNullOrEmpty(projInstance.CostarNpcId) && GameManager.Instance.IsTutorialDone) {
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
					// This assumes the prefab root carries a Canvas.
					canvas.sortingLayerName = marker.sortingLayer;
					canvas.sortingOrder = marker.sortOrder;
				}

			}
		}
	}

	private void PurgeChildGameObjects()
	{
		// Destroy is deferred to the end of the frame, so childCount and the indices stay stable
		// during the loop; children with a TaskUIObject are kept.
		for (int i = 0; i < this.transform.childCount; i++) {
			if (this.transform.GetChild(i).GetComponent<TaskUIObject>() == null) {
				Destroy(this.transform.GetChild(i).gameObject);
			}
		}
	}

}
