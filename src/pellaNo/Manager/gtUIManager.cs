/*
 * Keeps a registry of canvases, each paired with its open and close callbacks, and routes opening
 * and closing through named layers that OnAwake builds from the layers array. Canvases ranked
 * above ConcedePriority are queued in their layer, while ConcedePriority and AlwaysOn canvases are
 * opened or closed directly through their callbacks. HUD canvases are instantiated from prefabs
 * under scene nodes that are found by name and cached, after post-load init and again after each
 * scene change, and AddToUIManager is called on each copy. Screens are switched one at a time:
 * OpenScreen first closes the current screen, then runs the opener registered for the new name,
 * and the opened screen collects the pending data through SetCurrentScreen.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.UI;

namespace pellaNo.Manager
{
	public class gtUIManager : gtStaticComponent<gtUIManager>
	{
		[System.Serializable]
		public class HudPrefab
		{
			public gtCanvas canvasPrefab;
			public string HudNodeName = "HudLayer";
		}
		
		[System.Serializable]
		public class ScreenPrefab
		{
			public gtCanvas canvasPrefab;
			public string ScreenName;
		}
		
		/// <summary>
		/// The numeric order carries meaning: OpenCanvas and CloseCanvas send anything above
		/// ConcedePriority through a layer queue, and layers order their queues by comparing these
		/// values, so a new value must be placed by rank.
		/// </summary>
		public enum Priority
		{
			AlwaysOn = 0, //never gets closed or opened except for special cases,
			ConcedePriority = 1, // Concede Canvases, disabled when any other higher priority canvas is shown
			Low = 2,  //Normal Canvases as low priority save the game
			Medium = 3,
			High = 4
		}
		
		/// <summary>
		/// Each name becomes one gtUILayer in OnAwake, and the first one is the default layer for
		/// canvases that name none.
		/// </summary>
		public string[] layers = {"Main", "Popup"};
		public gtCanvas[] PersistentHUDs = new gtCanvas[0];
		public HudPrefab[] HudPrefabs = new HudPrefab[0];
		public ScreenPrefab[] ScreenPrefabs = new ScreenPrefab[0];
		public gtCanvas[] UIPrefabs = new gtCanvas[0];
		
		public static bool UIVisibility = true;
		public static bool AllowTouches = true; //if false, the user cannot touch the screen in any way shape or form
		
		protected gtUIScreen currentScreen;
		/// <summary>
		/// Data handed from OpenScreen to the screen that opens next; SetCurrentScreen returns it
		/// once and clears it.
		/// </summary>
		protected object uiScreenData;
		public gtUIScreen CurrentUIScreen { get { return currentScreen; } }
		public string CurrentUIScreenName { get { return currentScreen == null ? null : currentScreen.ScreenName; } }
		
		/// <summary>
		/// Created in OnAwake and set to null in OnDestroy, so the lookups below rely on OnAwake
		/// having run.
		/// </summary>
		private List<CanvasReference> registeredHUDObjects;
		private gtUILayer[] uiLayers;
		/// <summary>
		/// Scratch lists reused by GetExclusiveTouchCanvas, cleared at the start of each call
		/// rather than allocated each time.
		/// </summary>
		private List<gtCanvas> currentExclusiveCanvases = new List<gtCanvas>(10);
		private List<gtCanvas> currentExclusiveCanvases_WorldSpace = new List<gtCanvas>(10);
		
		protected delegate void ScreenOpener(string animOverride = "");
		/// <summary>
		/// Maps a screen name to the delegate that opens it; OpenScreen logs an error for any name
		/// missing here or mapped to null.
		/// </summary>
		protected Dictionary<string, ScreenOpener> screenOpeners = new Dictionary<string, ScreenOpener>();
		
		/// <summary>
		/// Checks the transform itself first and then each parent in turn, returning the first
		/// gtCanvas found, or null once the root is passed without a match.
		/// </summary>
		public static gtCanvas GetParentCanvas(Transform transform)
		{
			gtCanvas parentCanvas = transform.gameObject.GetComponent<gtCanvas>();
			if(parentCanvas)
			{
				return parentCanvas;
			}
			
			if(transform.parent)
			{
				return GetParentCanvas(transform.parent);
			}
			
			return null;
		}
		
		public static void LoadUIPrefabs(string hudNode)
		{
			// Does nothing when no instance exists; a non-empty hudNode limits loading to the HUD
			// prefabs with that node name.
			if(Instance == null)
				return;
			
			Instance.LoadUIObjects(hudNode);
		}
		
		public gtCanvas InstantiateUIPrefab<T>()
		{
			// Takes the first prefab in UIPrefabs that carries a T component, calls AddToUIManager
			// on the copy and returns it, leaving it without a parent; null if none matches.
			foreach(gtCanvas uiPrefab in UIPrefabs)
			{
				if(uiPrefab.GetComponent<T>() != null)
				{
					gtCanvas uiObj = Instantiate(uiPrefab) as gtCanvas;
					uiObj.AddToUIManager();
					return uiObj;
				}
			}
			return null;
		}
		
		public gtCanvas GetUIObject<T>()
		{
			// Null entries and canvases that Unity reports as destroyed are skipped, and the first
			// canvas carrying T wins.
			foreach(CanvasReference canvasRef in registeredHUDObjects)
			{
				if(canvasRef != null)
				{
					if(canvasRef.canvas && canvasRef.canvas.GetComponent<T>() != null)
					{
						return canvasRef.canvas;
					}
				}
			}
			return null;
		}
		
		public T GetUIObjectComponent<T>()
		{
			foreach(CanvasReference canvasRef in registeredHUDObjects)
			{
				if(canvasRef != null)
				{
					if(canvasRef.canvas && canvasRef.canvas.GetComponent<T>() != null)
					{
						return canvasRef.canvas.gameObject.GetComponent<T>();
					}
				}
			}
			return default(T);
		}
		
		public gtCanvas GetUIObject(string objectName)
		{
			// Exact match on the GameObject name, first registered match wins.
			foreach(CanvasReference canvasRef in registeredHUDObjects)
			{
				if(canvasRef != null)
				{
					if(canvasRef.canvas.gameObject.name == objectName)
					{
						return canvasRef.canvas;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Node name to the GameObject found for it; OnPostSceneChange clears it before reloading
		/// HUDs so nodes are searched for again in the new scene.
		/// </summary>
		Dictionary<string, GameObject> hudNodeCache = new Dictionary<string, GameObject>();
		public override void OnPostSceneChange (gtLocationData sceneData)
		{
			// clear cache
			hudNodeCache.Clear();
			LoadUIObjects();
		}
		
		public void ToggleUIVisibility(bool visible)
		{
			// For each registered canvas whose parent node has the name of some HudPrefab node,
			// the whole parent node is switched, so any other children of that node go with it.
			for(int i = 0; i < registeredHUDObjects.Count; i++)
			{
				for(int j = 0; j < HudPrefabs.Length; j++)
				{
                    if(string.Compare(registeredHUDObjects[i].canvas.transform.parent.name, HudPrefabs[j].HudNodeName) == 0)
					{
                        registeredHUDObjects[i].canvas.transform.parent.gameObject.SetActive(visible);
						break;
					}
				}
			}
		}
		
		public void ToggleConcedeCanvases(bool open, gtUILayer layer)
		{
			// The flag is stored on the layer first, so OpenCanvas then knows whether concede
			// canvases of this layer may open. gtUILayer calls this with false when its queue gets
			// a head and with true when the queue empties.
			layer.ShowConcedeCanvases = open;
			for(int i = 0; i < registeredHUDObjects.Count; i++)
			{
				if(registeredHUDObjects[i] != null && registeredHUDObjects[i].canvas)
				{
					if(registeredHUDObjects[i].canvas.priority == Priority.ConcedePriority && 
						registeredHUDObjects[i].canvas.canvasLayer == layer.LayerName)
					{
						if(open)
						{
							registeredHUDObjects[i].openCB();
						}
						else
						{
							registeredHUDObjects[i].closeCB(null, false);
						}
					}
				}
				else
				{//opportunity to clean this list of nulls
					// Removing an entry shifts the rest down, so i is stepped back to avoid
					// skipping the next one.
					registeredHUDObjects.RemoveAt(i--);
					gtLogger.LogWarning("ui", "Attempting to access null canvas in UI Manager dynamic list.");
				}
			}
			
		}
		
		//used to prevent player from doing anything right now, particularly on WP8
		public gtCanvas GetExclusiveTouchCanvas()
		{
			// Only active canvases with exclusiveTouch count. Screen-space overlay ones take
			// precedence, with any new highest renderOrder moved to the front: orders 3, 1, 5 give
			// [3], then [3,1], then [5,3,1], returning 5. With no overlay candidate, the first
			// world-space or camera canvas in registration order is returned, else null.
			currentExclusiveCanvases.Clear();
			currentExclusiveCanvases_WorldSpace.Clear();
			int highestRenderOrder = 0;
			for(int i = 0; i < registeredHUDObjects.Count; i++)
			{
				CanvasReference canvasRef = registeredHUDObjects[i];
				if(canvasRef.canvas && canvasRef.canvas.gameObject.activeInHierarchy && canvasRef.canvas.exclusiveTouch)
				{
					if(canvasRef.canvas.RenderMode == RenderMode.ScreenSpaceOverlay)
					{
						if(canvasRef.canvas.canvas.renderOrder > highestRenderOrder)
						{
							highestRenderOrder = canvasRef.canvas.canvas.renderOrder;
							currentExclusiveCanvases.Insert(0, canvasRef.canvas);
						}
						else
						{
							currentExclusiveCanvases.Add(canvasRef.canvas);
						}
					}
					else //world space and screenspace camera canvases may intermingle
					{
						currentExclusiveCanvases_WorldSpace.Add(canvasRef.canvas);
					}
				}
			}
			
			if(currentExclusiveCanvases.Count == 0)
			{
				if(currentExclusiveCanvases_WorldSpace.Count == 0)
				{
					return null;
				}
				else
				{
					return currentExclusiveCanvases_WorldSpace[0];
				}
			}
			
			return currentExclusiveCanvases[0];
		}
		
		public gtUILayer GetCanvasLayer(gtCanvas canvas)
		{
			// Linear search by name; null when the canvas's layer name matches no layer.
			foreach(gtUILayer layer in uiLayers)
			{
				if(layer.LayerName == canvas.canvasLayer)
				{
					return layer;
				}
			}
			return null;
		}

		public void OpenCanvas(CanvasReference canvas)
		{
			// An already registered canvas keeps its existing reference and callbacks.
			CanvasReference canvasRef = AddNewCanvas(canvas);
			if(canvasRef.canvas.priority > Priority.ConcedePriority)
			{
				foreach(gtUILayer layer in uiLayers)
				{
					// This runs on the first pass of the loop, so a canvas with no layer name
					// joins the first layer.
					if(string.IsNullOrEmpty(canvasRef.canvas.canvasLayer))
					{
						canvasRef.canvas.canvasLayer = layer.LayerName;
					}
					
					if(layer.LayerName == canvasRef.canvas.canvasLayer)
					{
						layer.AddCanvas(canvasRef);
						break;
					}
				}
			}
			else if(GetCanvasLayer(canvas.canvas).ShowConcedeCanvases || canvasRef.canvas.priority == Priority.AlwaysOn)
			{
				// Concede and AlwaysOn canvases bypass the queues: they open only if their layer
				// is currently showing concede canvases, or always for AlwaysOn.
				canvasRef.openCB();
			}
		}
		
		public void CloseCanvas(gtCanvas canvas)
		{
			// Unregistered canvases are ignored. Queued ones close through their layer, which
			// opens the next queued canvas, and the others are closed directly as a non-temporary
			// close with no completion callback.
			CanvasReference canvasRef = GetCanvasReferenceFromCanvas(canvas);
			if(canvasRef != null)
			{
				if(canvas.priority > Priority.ConcedePriority)
				{	
					GetCanvasLayer(canvas).CloseCanvas(canvasRef);
				}
				else
				{
					canvasRef.closeCB(null, false);
				}
			}
		}
		
		public void RemoveCanvasFromManager(gtCanvas canvas)
		{
			// A layer that loses its head canvas here opens the next one in its queue.
			CanvasReference objToRemove = GetCanvasReferenceFromCanvas(canvas);
			if(objToRemove != null && registeredHUDObjects.Contains(objToRemove))
			{
				registeredHUDObjects.Remove(objToRemove);
				
				foreach(gtUILayer layer in uiLayers)
				{
					layer.RemoveCanvas(objToRemove);
				}
			}
		}
		
		public CanvasReference AddNewCanvas(CanvasReference canvasRef)
		{
			// Matches by canvas reference; if found, the passed reference and its callbacks are
			// discarded in favour of the stored one.
			CanvasReference outCanvas = GetCanvasReferenceFromCanvas(canvasRef.canvas);
			
			if(outCanvas == null)
			{
				if(string.IsNullOrEmpty(canvasRef.canvas.canvasLayer))
				{
					if(uiLayers.Length > 0)
					{
						canvasRef.canvas.canvasLayer = uiLayers[0].LayerName;
					}
				}
				
				registeredHUDObjects.Add(canvasRef);
				return canvasRef;
			}
			
			return outCanvas;
		}
		
		/// <summary>
		/// Layers queue these objects by identity, so the same instance must be used when closing
		/// or removing a canvas.
		/// </summary>
		public class CanvasReference
		{
			public gtCanvas canvas;
			public gtCanvas.OnStartOpenCallback openCB;
			public gtCanvas.CloseLayerCB closeCB;
			
			public CanvasReference(gtCanvas canvas, gtCanvas.OnStartOpenCallback openCB, gtCanvas.CloseLayerCB closeCB)
			{
				this.canvas = canvas;
				this.openCB = openCB;
				this.closeCB = closeCB;
			}
		}
		
		public virtual void OpenScreen(string screenName, object data = null, string animOverride = "")
		{
			// Reopening the current screen only replaces the pending data. If another screen is
			// open, it is asked to close, with a callback that calls OpenScreen again, which
			// reaches the opener branch once ShutdownScreen has cleared currentScreen;
			// OnScreenShutdownCanceled runs if the close is refused.
			if(currentScreen != null && screenName == currentScreen.ScreenName)
			{//already open, no need to reload
				uiScreenData = data;
			}
			else if(currentScreen != null)
			{
				currentScreen.Close(()=>{OpenScreen(screenName, data, animOverride);},OnScreenShutdownCanceled,screenName);
			}
			else
			{
				uiScreenData = data;
				if(screenOpeners != null && screenOpeners.ContainsKey(screenName) && screenOpeners[screenName] != null)
				{
					screenOpeners[screenName](animOverride);
				}
				else
				{
					gtLogger.LogError("ui", "UIManager has no idea how to open screen '{0}'", screenName);
				}
			}
		}

		public virtual void ShutdownScreen(gtUIScreen screen)
		{
			// Only the current screen may clear currentScreen; any other screen is logged and left
			// alone.
			if(screen == currentScreen)
			{
				currentScreen = null;
			}
			else
			{
				gtLogger.LogError("ui", "Trying to shut down a ui screen that isn't the current one! currentScreen:{0} screen:{1}", currentScreen, screen);
			}
		}

		public virtual object SetCurrentScreen(gtUIScreen screen)
		{
			if(screen == null)
			{
				gtLogger.LogError("ui", "Cannot set current screen to null!");
				return null;
			}
			// Hands the data stored by OpenScreen to the screen that has just opened, once.
			currentScreen = screen;
			
			object returnData = uiScreenData;
			
			//clearing the data right away avoids dangling data references and extending lives of stuff
			uiScreenData = null;
			
			return returnData;
		}

		/// <summary>
		/// Empty hook for subclasses, run when the current screen refuses to close.
		/// </summary>
		protected virtual void OnScreenShutdownCanceled()
		{

		}
		
		protected virtual GameObject LoadScreenPrefab(string screenName)
		{
			// An empty screenName takes the first usable entry; otherwise the first entry with
			// that name is loaded under the node named "CanvasScreens".
			for(int i = 0; i < ScreenPrefabs.Length; i++)
			{
				ScreenPrefab sp = ScreenPrefabs[i];
				if(sp == null || (sp.canvasPrefab == null) || (!string.IsNullOrEmpty(screenName) && sp.ScreenName != screenName))
					continue;

				return LoadCanvas(sp.canvasPrefab, "CanvasScreens");
			}
			
			return null;
		}

		protected override void OnAwake ()
		{
			// Registry and layers must exist before any canvas registers or loads.
			registeredHUDObjects = new List<CanvasReference>();
			uiLayers = new gtUILayer[layers.Length];
            for (int i = 0; i < uiLayers.Length; ++i)
            {
                uiLayers[i] = new gtUILayer(layers[i]);
            }
		}

		public override void OnPostLoadInit ()
		{
			base.OnPostLoadInit ();
			
			// Persistent HUDs go under the manager's own object, then scene HUDs under their named
			// nodes.
			LoadPersistentHUDs();
			LoadUIObjects();
		}
		
		protected void OnDestroy()
		{
			// Only the live singleton cleans up: each live canvas leaves every layer and its
			// GameObject is destroyed, immediately when not playing. The registry is then set to
			// null.
			if(Instance == this)
			{
				for(int i = 0; i < registeredHUDObjects.Count; i++)
				{
					if(registeredHUDObjects[i] != null && registeredHUDObjects[i].canvas)
					{
						foreach(gtUILayer layer in uiLayers)
						{
							layer.RemoveCanvas(registeredHUDObjects[i]);
						}
						//get rid of any uiobjects that haven't been destroyed yet
						if(Application.isPlaying)
						{
							Destroy(registeredHUDObjects[i].canvas.gameObject);
						}
						else
						{
							DestroyImmediate(registeredHUDObjects[i].canvas.gameObject);
						}
					}
				}
				
				registeredHUDObjects.Clear();
				registeredHUDObjects = null;
				
				base.OnDestroy();
			}
		}

		#region HudLoading
		protected virtual void LoadPersistentHUDs()
		{
			for(int i = 0; i < PersistentHUDs.Length; i++)
			{
				gtCanvas canvasPrefab = PersistentHUDs[i];
				LoadCanvas(canvasPrefab, gameObject);
			}
		}
		
		protected virtual void LoadUIObjects(string hudNode = null)
		{
			for(int i = 0; i < HudPrefabs.Length; i++)
			{
				HudPrefab hudPrefab = HudPrefabs[i];
				// A null or empty hudNode loads every HUD prefab.
				if(hudPrefab == null || hudPrefab.canvasPrefab == null || (!string.IsNullOrEmpty(hudNode) && hudPrefab.HudNodeName != hudNode))
					continue;
				
				LoadCanvas(hudPrefab.canvasPrefab, hudPrefab.HudNodeName);
			}
			
			// Visibility is reapplied in debug play builds so the HUDs just loaded follow the
			// current UIVisibility setting.
			if(Application.isPlaying && gtApplication.IsDebugBuild())
			{
				ToggleUIVisibility(UIVisibility);
			}
		}
		
		protected virtual GameObject LoadCanvas(gtCanvas prefab, string uiNodeName)
		{
			GameObject hudNode = null;
			// Only nodes that were found are cached, so a missing node is searched for again on
			// the next call; a null node makes the next overload return null.
			if (!hudNodeCache.TryGetValue(uiNodeName, out hudNode))
			{
				hudNode = GameObject.Find(uiNodeName); // cache this data
				if(hudNode != null)
				{
					hudNodeCache[uiNodeName] = hudNode;
				}
			}
			
			return LoadCanvas(prefab, hudNode);
		}
		
		private GameObject LoadCanvas(gtCanvas prefab, GameObject obj)
		{
			gtCanvas canvasPrefab = prefab;
			
			// Needs both a parent object and a prefab; otherwise nothing is created.
			if(obj == null || canvasPrefab == null)
				return null;
			
			//remove any previously instantiated Huds with the same object -- not entirely resilient, but dev should accommodate
            for (int i = 0; i < obj.transform.childCount; ++i)
            {
                // Only the first child whose name equals the prefab's is removed.
                Transform t = obj.transform.GetChild(i);
                if (t.name == canvasPrefab.name)
                {
                    if (Application.isPlaying)
                    {
                        // In play mode Destroy is deferred to the end of the frame, so the old
                        // copy briefly exists beside the new one.
                        Destroy(t.gameObject);
                    }
                    else
                    {
                        DestroyImmediate(t.gameObject);
                    }
                    break;
                }
            }
                
			// A same-named asset from the asset bundle manager takes precedence over the
			// serialized prefab.
			GameObject prefabObj = gtAssetBundleManager.LoadFile<GameObject>(canvasPrefab.gameObject.name);
			if (prefabObj == null)
			{
				prefabObj = canvasPrefab.gameObject;
			}
			GameObject newCanvas = Instantiate(prefabObj) as GameObject;
			
			gtCanvas canvas = newCanvas.GetComponent<gtCanvas>();
			if(canvas != null)
			{
				//reset name to avoid "(clone)"
				newCanvas.gameObject.name = canvasPrefab.name;
				newCanvas.transform.SetParent(obj.transform);
				
				if(string.IsNullOrEmpty(canvas.canvasLayer))
				{
					if(uiLayers.Length > 0)
					{
						canvas.canvasLayer = uiLayers[0].LayerName;
					}
				}
				
				canvas.AddToUIManager();
				return newCanvas;
			}
			else
			{
				// A root without a gtCanvas is destroyed and the call returns null.
				Destroy(newCanvas);
			}
			return null;
		}
		#endregion
	
		CanvasReference GetCanvasReferenceFromCanvas(gtCanvas canvas)
		{
			// Returns null once OnDestroy has cleared the registry.
			if(registeredHUDObjects != null)
			{
				foreach(CanvasReference canvasRef in registeredHUDObjects)
				{
					if(canvasRef.canvas == canvas)
					{
						return canvasRef;
					}
				}
			}
			return null;
		}
	}
}
