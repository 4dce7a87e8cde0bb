/*
 * Loads a CSV of scene additions once at wake-up, groups its rows by location name, and after each
 * scene change spawns a prefab on every marker whose name matches a row for the new scene.
 * OnPostSceneChange stores the scene data and either attaches right away or waits for the scene
 * manager's flash-scenes-loaded event. The attach coroutine waits for the current main scene to
 * initialize, then matches rows against objects tagged "Marker". PlaceSceneAddition loads, names,
 * tints and pins each prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.Utilities;
using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.GameSystems;
using System.Collections;

public class SceneAdditionFactory : gtComponent
{
	/// <summary>
	/// Prefix for prefab resource paths; PlaceSceneAddition joins it with the row's Prefab cell and
	/// a ".prefab" extension.
	/// </summary>
	private const string PrefabResourceDir = "Prefabs/SceneAdditions/";

	/// <summary>
	/// One parsed CSV row: Location is compared with the scene name, Marker with marker object
	/// names, and Id becomes the spawned object's name.
	/// </summary>
	public class SceneAnim
	{
		public string Id;
		public string Location;
		public string Marker;
		public string Prefab;
		public Color Colour;
		public int Anims;
	}

	/// <summary>
	/// Keyed by each row's location cell; each list keeps its rows in file order.
	/// </summary>
	private Dictionary<string, List<SceneAnim>> sceneAnims;
	/// <summary>
	/// Data from the latest scene change, read later by the parameterless AttachSceneAnims when the
	/// loaded event fires.
	/// </summary>
	private gtLocationData sceneData;

	[SerializeField]
	private TextAsset sceneAnimsCSV;

	protected override void OnAwake()
	{
		sceneAnims = new Dictionary<string, List<SceneAnim>>();
		ParseSceneAnimsCSV();
	}

	public override void OnPostSceneChange(gtLocationData sceneData)
	{
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		this.sceneData = sceneData;
		if (sceneManager != null && !sceneManager.IsFlashScenesFinishedLoading)
		{
			// Removing before adding keeps a single subscription, so several scene changes before
			// loading ends still attach only once per event.
			sceneManager.OnFlashScenesFinishedLoading -= AttachSceneAnims;
			sceneManager.OnFlashScenesFinishedLoading += AttachSceneAnims;
		}
		else if (sceneManager != null)
		{
			// If the scene manager is null, neither branch runs and nothing is attached for this
			// scene.
			AttachSceneAnims();
		}
	}

	public void AttachSceneAnims()
	{
		if (sceneData != null)
		{
			StartCoroutine(AttachSceneAnims(sceneData));
		}
	}

	public void OnDestroy()
	{
		SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		if (sceneManager != null)
		{
			sceneManager.OnFlashScenesFinishedLoading -= AttachSceneAnims;
		}
		base.OnDestroy();
	}

    public IEnumerator AttachSceneAnims(gtLocationData sceneData)
	{
		gtFlashScene currentScene = gtLocation.CurrentLocation.mainScene;
		// Nothing happens when there is no main scene or the CSV has no rows for this scene name.
		if (currentScene == null || !sceneAnims.ContainsKey(sceneData.SceneName))
		{
			yield break;
		}

		// Waits at most 100 end-of-frame steps; if the scene is still uninitialized after the
		// 100th, it logs and places nothing.
		int tries = 0;
		while (!currentScene.Initialized && tries < 100)
		{
			yield return new WaitForEndOfFrame();
			++tries;
		}

		if (tries >= 100)
		{
			gtLogger.LogWarning("manager", "Current Scene hasn't been initialized!");
			yield break;
		}

		List<SceneAnim> sceneAnimsForLoc = sceneAnims[sceneData.SceneName];

		GameObject[] markersInScene = GameObject.FindGameObjectsWithTag("Marker");
		for(int i = 0; i < sceneAnimsForLoc.Count; ++i)
		{
			SceneAnim sceneAnim = sceneAnimsForLoc[i];
			bool found = false;
			// Every marker with the matching name gets its own copy, so two same-named markers
			// yield two instances; found only suppresses the warning.
			for (int j = 0; j < markersInScene.Length; ++j)
			{
				gtMarker marker = markersInScene[j].GetComponent<gtMarker>();
				if (sceneAnim.Marker == ((Object)marker).name)
				{
					PlaceSceneAddition(sceneAnim, marker);
					found = true;
				}
			}

			if (!found)
			{
				// if we get here we couldn't find the marker in the scene.
				gtLogger.LogWarning("scene additions", "Could not find a marker to place the scene addition on. Id: {0}, Location: {1}, Marker: {2}", sceneAnim.Id, sceneAnim.Location, sceneAnim.Marker);
			}
		}
	}

	public void PlaceSceneAddition(SceneAnim sceneAnim, gtMarker marker )
	{
		// On a failed load, the error is logged and this row is skipped without affecting other
		// rows.
		GameObject go = gtFileManager.LoadResource<GameObject>(new AssetPath(PrefabResourceDir, sceneAnim.Prefab, ".prefab"));
		if (go == null)
		{
			// error loading the prefab
			gtLogger.LogError("game", "Could not load scene anim prefab located at {0}", PrefabResourceDir + sceneAnim.Prefab);
			return;
		}

		// The copy is renamed to the row's Id, tinted with its colour, initialized, then pinned by
		// its internal "_placement_marker" to the scene marker.
		gtFlashScene anim = Object.Instantiate(go).GetComponent<gtFlashScene>();
		((Object)anim.gameObject).name = sceneAnim.Id;
		anim.tintColour = sceneAnim.Colour;
		anim.InitFlashScene(null);
		anim.AttachToMarker(marker, anim.FindMarkerByName("_placement_marker"), true, 0, false, false);
	}

	private void ParseSceneAnimsCSV()
	{
		if (!sceneAnimsCSV)
		{
			gtLogger.LogError("manager", "Scene Anims Csv not attached to the Scane anims factory. Please attach in the inspector.");
			return;
		}

		// A copy from the asset bundle takes precedence; the inspector asset is used only when the
		// bundle returns nothing.
		TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>(sceneAnimsCSV.name);
		if (!csv)
		{
			csv = sceneAnimsCSV;
		}

		if (string.IsNullOrEmpty(csv.text)) { return; }

		List<List<string>> data = gtCSV.GetCSVDataFromTextAsset(csv);
		for (int i = 0; i < data.Count; ++i)
		{
			List<string> lineData = data[i];
			// Rows whose first cell starts with # are comments, and rows with an empty first cell
			// are blank. Every other row needs six cells and an integer in the sixth, or parsing
			// throws.
			if (lineData.Count == 0 || lineData[0].Length == 0 || lineData[0][0] == '#')
			{
				continue;
			}

			SceneAnim sceneAnim = new SceneAnim()
			{
				Id = lineData[0],
				Location = lineData[1],
				Marker = lineData[2],
				Prefab = lineData[3],
				Colour = gtConvert.ConvertStringToColor(lineData[4]),
				Anims = System.Convert.ToInt32(lineData[5])
			};

			// The first row for a location creates its list; later rows append in file order.
			if (!sceneAnims.ContainsKey(sceneAnim.Location))
			{
				sceneAnims.Add(sceneAnim.Location, new List<SceneAnim>());
			}

			sceneAnims[sceneAnim.Location].Add(sceneAnim);
		}
	}
}
