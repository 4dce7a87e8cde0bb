/*
 * Makes a furniture scene object clickable through the inherited options flow. Start adds a
 * pointer-click trigger, enabled only once SetClickable has run, and a click opens options only
 * when there is more than one piece.
 */
using UnityEngine;
using pellaNo;
using pellaNo.Rendering;
using pellaNo.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FurnitureItem : FurnitureClickable {
	
	FurnitureDef furnitureDef;
	public FurnitureDef FurnitureDef { get { return furnitureDef; } set { furnitureDef = value; } }
	private bool clickable = false;
	
	void Start() {
		gtFlashScene scene = GetComponent<gtFlashScene>();
		// A UI canvas without a GraphicRaycaster gets one; otherwise the main camera gets a
		// gtRaycaster2D and the scene gets a trigger collider sized to its RectTransform.
		if(scene.UICanvas && !scene.UICanvas.GetComponent<GraphicRaycaster>()) {
			scene.UICanvas.gameObject.AddComponent<GraphicRaycaster>();
		}
		else {
			if(Camera.main) {
				if(!Camera.main.gameObject.GetComponent<gtRaycaster2D>()) {
					Camera.main.gameObject.AddComponent<gtRaycaster2D>();
				}
			}
			BoxCollider2D collider = scene.gameObject.AddComponent<BoxCollider2D>();
			collider.size = scene.GetComponent<RectTransform>().sizeDelta;
			collider.isTrigger = true;
		}
		EventTrigger events = scene.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerClick;
		entry.callback = new EventTrigger.TriggerEvent();
		entry.callback.AddListener( OnClick );
		events.triggers = new List<EventTrigger.Entry>();
		events.triggers.Add(entry);
		// If SetClickable runs before Start, it only sets this flag; after Start it enables the
		// trigger directly.
		events.enabled = clickable;
    }
	
	public void SetClickable() {
		gtFlashScene scene = GetComponent<gtFlashScene> ();
		EventTrigger trigger = scene.gameObject.GetComponent<EventTrigger> ();
		if (trigger != null) {
			trigger.enabled = true;
		}
		clickable = true;
	}
	
	public void OnClick(BaseEventData baseEvent) {
		if(FurnitureDefs.Count > 1) {
			base.OnClick();
		}
	}
}
