using System;
using UnityEngine;
using pellaNo.Manager;
using System.Collections.Generic;
using pellaNo.Objects;
using pellaNo.UI;

namespace pellaNo.UI
{
	/// <summary>
	/// Keeps a queue of canvases sorted highest priority first. Only index 0 is open, and the ones
	/// behind it wait their turn.
	/// </summary>
	public class gtUILayer
	{
		string layerName;
		bool showConcedeCanvases = true;
		List<gtUIManager.CanvasReference> canvasQueue = new List<gtUIManager.CanvasReference>();
		
		public gtUILayer(string layerName)
		{
			this.layerName = layerName;
		}
		
		public string LayerName { get { return layerName; } }
		public bool ShowConcedeCanvases { get { return showConcedeCanvases; } set { showConcedeCanvases = value; } }
		
		public void RemoveCanvas(gtUIManager.CanvasReference canvas)
		{
			if(canvas != null && canvasQueue.Contains(canvas))
			{
				int index = canvasQueue.IndexOf(canvas);
				canvasQueue.RemoveAt(index);
				// Removing the head hands focus to the next canvas, or shows the concede canvases
				// again if the queue is now empty.
				if(index == 0)
				{
					OpenCurrentCanvas();
				}
			}
		}
		
		public void CloseCanvas(gtUIManager.CanvasReference canvas, bool temporaryClose = false)
		{
			if(canvasQueue.Contains(canvas))
			{
				// Only the open head canvas runs its close callback, which can be animated. A
				// queued one is dropped at once.
				if(canvasQueue.Count > 0 && canvas == canvasQueue[0])
				{
					canvas.closeCB(OnClosedCanvas, temporaryClose);
				}
				else
				{
					OnClosedCanvas(canvas.canvas, temporaryClose);
				}
			}
		}
		
		public void AddCanvas(gtUIManager.CanvasReference newCanvas)
		{
			if(canvasQueue.Count > 0)
			{
				if(!canvasQueue.Contains(newCanvas))
				{
					gtUIManager.Priority newPriority = newCanvas.canvas.priority;
					//list is already sorted because we always maintain it as highest priority first
					for(int i = 0; i < canvasQueue.Count; i++)
					{
						//if the new one is higher priority, close and save the current canvas and add the new one in proper order
						if(newPriority > canvasQueue[i].canvas.priority)
						{
							// A newcomer that outranks the open head goes into slot 1, and then
							// the head is closed temporarily. The head then leaves the queue
							// unless it allows queuing, which lets the newcomer become the head.
							if(i == 0)
							{
								if(canvasQueue.Count > i+1)
								{
									canvasQueue.Insert(i+1, newCanvas);
								}
								else
								{
									canvasQueue.Add(newCanvas);
								}
								CloseCanvas(canvasQueue[i], true);
							}
							else if(newCanvas.canvas.allowQueuing)
							{
								canvasQueue.Insert(i, newCanvas);
								newCanvas.canvas.gameObject.SetActive(false);
							}
							return;
						}
					}
					
					// A newcomer that outranks nothing goes to the end only if it allows queuing.
					if(newCanvas.canvas.allowQueuing)
					{
						canvasQueue.Add(newCanvas);
						// A queued canvas waits hidden until it is the head (OpenCurrentCanvas shows it).
						newCanvas.canvas.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				canvasQueue.Add(newCanvas);
				OpenCurrentCanvas();
			}
		}
		
		private void OpenCurrentCanvas()
		{
			//if there just was a canvas closed we have to call back up
			if(canvasQueue.Count > 0)
			{
				if(canvasQueue[0] != null)
				{
					canvasQueue[0].openCB();
					gtUIManager.Instance.ToggleConcedeCanvases(false, this);
				}
				else
				{
					// Null entries at the head are skipped by removing them and trying the next
					// one.
					canvasQueue.RemoveAt(0);
					OpenCurrentCanvas();
				}
			}
			else
			{
				gtUIManager.Instance.ToggleConcedeCanvases(true, this);
			}
		}
		
		private void OnClosedCanvas(gtCanvas canvas, bool temporaryClose = false)
		{
			// A temporary close keeps a canvas that allows queuing in the queue so it can reopen
			// later. Any other close removes it.
			if(!canvas.allowQueuing || !temporaryClose)
			{
				foreach(gtUIManager.CanvasReference canvasRef in canvasQueue)
				{
					if(canvas == canvasRef.canvas)
					{
						RemoveCanvas(canvasRef);
						break;
					}
				}
			}
			else if(canvasQueue.Count > 1 && canvasQueue[0].canvas == canvas)
			{
				// The head closed for a while steps behind the higher canvas that came, which opens.
				canvasQueue.Insert(2, canvasQueue[0]);
				canvasQueue.RemoveAt(0);
				OpenCurrentCanvas();
			}
		}
	}
}
