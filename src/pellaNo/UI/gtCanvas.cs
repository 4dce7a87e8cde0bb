using System;
using UnityEngine;
using pellaNo.Manager;

namespace pellaNo.UI
{
	/// <summary>
	/// A UI canvas managed by the UI manager: HUDs, popups, screens and world-space task canvases.
	/// Opening and closing go through the manager's layers, which keep one canvas of each layer open
	/// at a time by priority; the layer opens the canvas (its GameObject becomes active and
	/// OnStartOpen runs) and closes it (OnStartClose listeners animate out and call back, then the
	/// GameObject is deactivated and the layer is told). Without a UI manager the canvas opens and
	/// closes by itself.
	/// </summary>
	public class gtCanvas : MonoBehaviour
	{
		#region Delegates

		/// <summary>Called when the canvas starts opening.</summary>
		public delegate void OnStartOpenCallback();

		/// <summary>Handed to OnStartClose listeners, who call it when their close animation is
		/// done.</summary>
		public delegate void OnFinishCloseCallback(bool closed);

		/// <summary>How a layer closes a canvas: onClosed (may be null) is called with the canvas
		/// once it has closed; a temporary close lets a queued canvas reopen later.</summary>
		public delegate void CloseLayerCB(Action<gtCanvas, bool> onClosed, bool temporaryClose);

		#endregion

		#region Fields

		/// <summary>Where the canvas stands in its layer's queue.</summary>
		public gtUIManager.Priority priority = gtUIManager.Priority.Low;

		/// <summary>Name of the UI manager layer the canvas opens in (empty = the first layer).</summary>
		public string canvasLayer = string.Empty;

		/// <summary>Whether the canvas waits in its layer's queue while a higher one is open.</summary>
		public bool allowQueuing = true;

		/// <summary>While open, only this canvas takes touches.</summary>
		public bool exclusiveTouch;

		/// <summary>Kept across scene loads.</summary>
		public bool keepOnSceneChange;

		/// <summary>Opens through the UI manager when it starts, unless something opened it
		/// before (popups, which are only instantiated).</summary>
		public bool openOnStart;

		/// <summary>Runs when the canvas starts opening (assigned or added to by its screen).</summary>
		public OnStartOpenCallback OnStartOpen;

		/// <summary>Raised when the canvas starts closing; every listener calls the given callback
		/// when it is done.</summary>
		public event Action<OnFinishCloseCallback> OnStartClose;

		Canvas unityCanvas;
		gtUIManager.CanvasReference reference;
		Action<gtCanvas, bool> pendingClosed;
		bool pendingTemporaryClose;
		bool closing;

		#endregion

		#region Properties

		/// <summary>The Unity canvas on the same GameObject.</summary>
		public Canvas canvas
		{
			get
			{
				if (unityCanvas == null)
				{
					unityCanvas = GetComponent<Canvas>();
				}

				return unityCanvas;
			}
		}

		public RenderMode RenderMode
		{
			get { return canvas != null ? canvas.renderMode : RenderMode.ScreenSpaceOverlay; }
		}

		public string SortingLayerName
		{
			set
			{
				if (canvas != null)
				{
					canvas.sortingLayerName = value;
				}
			}
		}

		public int SortingOrder
		{
			set
			{
				if (canvas != null)
				{
					canvas.sortingOrder = value;
				}
			}
		}

		/// <summary>Whether the close under way is for a while: a higher canvas of the layer came
		/// over this one, which opens again after it.</summary>
		public bool ClosingForAWhile { get { return pendingTemporaryClose && allowQueuing; } }

		/// <summary>Takes touches even while another canvas has exclusive touch (the bottom HUD
		/// during the gift screens).</summary>
		public bool IgnoreExclusiveTouch { get; set; }

		gtUIManager.CanvasReference Reference
		{
			get
			{
				if (reference == null)
				{
					reference = new gtUIManager.CanvasReference(this, StartOpen, StartClose);
				}

				return reference;
			}
		}

		#endregion

		#region Creation

		/// <summary>
		/// A new GameObject with a canvas of the given render mode and a gtCanvas.
		/// </summary>
		public static gtCanvas CreateUICanvas(string name, RenderMode renderMode, bool ignoreHierarchy = true)
		{
			GameObject canvasObject = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(gtCanvas));
			gtCanvas created = canvasObject.GetComponent<gtCanvas>();
			created.canvas.renderMode = renderMode;
			gtUIObject.AttachToHierarchy(canvasObject.transform, ignoreHierarchy);
			return created;
		}

		protected virtual void Awake()
		{
			if (keepOnSceneChange)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

		protected virtual void Start()
		{
			if (openOnStart && reference == null)
			{
				AddToUIManager();
			}
		}

		protected virtual void OnDestroy()
		{
			gtUIManager manager = gtUIManager.Instance;
			if (manager != null)
			{
				manager.RemoveCanvasFromManager(this);
			}
		}

		#endregion

		#region Open / close

		/// <summary>
		/// Registers the canvas with the UI manager and opens it through its layer (right away, or
		/// when its turn in the layer's queue comes).
		/// </summary>
		public void AddToUIManager()
		{
			gtUIManager manager = gtUIManager.Instance;
			if (manager == null)
			{
				StartOpen();
				return;
			}

			manager.OpenCanvas(Reference);
		}

		public void Open()
		{
			AddToUIManager();
		}

		/// <summary>
		/// Closes the canvas through its layer, which then opens the next canvas in its queue.
		/// </summary>
		public void Close()
		{
			gtUIManager manager = gtUIManager.Instance;
			if (manager == null)
			{
				StartClose(null, false);
				return;
			}

			manager.CloseCanvas(this);
		}

		void StartOpen()
		{
			closing = false;
			pendingClosed = null;

			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			if (OnStartOpen != null)
			{
				OnStartOpen();
			}
		}

		void StartClose(Action<gtCanvas, bool> onClosed, bool temporaryClose)
		{
			closing = true;
			pendingClosed = onClosed;
			pendingTemporaryClose = temporaryClose;

			if (OnStartClose != null)
			{
				OnStartClose(FinishClose);
			}
			else
			{
				FinishClose(true);
			}
		}

		void FinishClose(bool closed)
		{
			if (!closing)
			{
				return;
			}

			closing = false;
			Action<gtCanvas, bool> onClosed = pendingClosed;
			pendingClosed = null;

			if (this != null && gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}

			if (onClosed != null)
			{
				onClosed(this, pendingTemporaryClose);
			}
		}

		#endregion
	}
}
