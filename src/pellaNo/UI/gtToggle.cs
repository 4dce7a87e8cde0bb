/*
 * Extends Unity's Toggle to expose tweenable properties through its image, raise OnToggle on every
 * value change, and optionally show its state by switching two GameObjects instead of a graphic.
 * Awake wires the value listener, turns navigation off and swaps in 2x sprites when gtScreen asks
 * for them. Clicks also play a sound through gtAudioManager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pellaNo.Manager;

namespace pellaNo.UI
{
	[AddComponentMenu("UI/Toggle", 30)]
	public class gtToggle : UnityEngine.UI.Toggle, IGtTweenable
	{
		public delegate void ToggleCallback(bool toggleState);
		/// <summary>
		/// Starts with an empty handler so OnToggle can be invoked without a null check.
		/// </summary>
		public event ToggleCallback OnToggle = delegate(bool a){};
		
		public enum ToggleType
		{
			Graphic, //traditional toggle
			GameObject, //turns specified gameobjects on/off
		}

		public ToggleType toggleType = ToggleType.GameObject;
		
		/// <summary>
		/// Initial size that MakeUIToggle gives a new toggle.
		/// </summary>
		private static Vector2 defaultSize = new Vector2(160,30);
		
		public Sprite highlighted2x;
		public Sprite pressed2X;
		public Sprite disabled2x;
		public AudioClip buttonSound;
		
		//for gameobject toggletype
		public GameObject onGameObject;
		public GameObject offGameObject;
		
		
		#region IGtTweenable
		public virtual RectTransform rectTransform { get { return (RectTransform)transform; } }
		GameObject IGtTweenable.gameObject { get { return gameObject; } }
		/// <summary>
		/// Color is a struct, so the color is copied, changed and assigned back.
		/// </summary>
		public virtual float Alpha { get { return image.color.a; } set { Color tempColor = image.color; tempColor.a = value; image.color = tempColor; } }
		public virtual Color Colour { get { return image.color; } set { image.color = value; } }
		public virtual Vector2 Dimensions { get { return rectTransform.sizeDelta; } set { rectTransform.sizeDelta = value; } }
		public virtual Vector3 LocalScale { get { return rectTransform.localScale; } set { rectTransform.localScale = value; } }
		public virtual Vector3 LocalPosition { get { return rectTransform.localPosition; } set { rectTransform.localPosition = value; } }
		public virtual Vector3 Position { get { return rectTransform.position; } set { rectTransform.position = value; } }
		public virtual Vector2 AnchoredPosition { get { return rectTransform.anchoredPosition; } set { rectTransform.anchoredPosition = value; } }
		public virtual Vector2 SizeDelta { get { return rectTransform.sizeDelta; } set { rectTransform.sizeDelta = value; } }
	
		/// <summary>
		/// Empty bodies that only satisfy IGtTweenable.
		/// </summary>
		public virtual void OnFadeTween(float val){}
		public virtual void OnChildAlphaTween(float val1, float val2){}
		public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback){}
		public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback){}
		#endregion
		
		public static gtToggle MakeUIToggle(string name = "Toggle", bool ignoreHeirarchy = true)
		{
			// Adding gtToggle here runs its Awake before offGameObject and onGameObject are set,
			// so the two images are shown or hidden by hand below to match isOn.
			GameObject go = new GameObject(name, new Type[]{ typeof(RectTransform), typeof(gtToggle)});
			gtToggle toggle = go.GetComponent<gtToggle>();
			toggle.rectTransform.sizeDelta = defaultSize;

			gtImage offDot = gtImage.CreateUIImage("toggle-img-off", true);
			offDot.rectTransform.SetParent(toggle.rectTransform);
			gtImage onDot = gtImage.CreateUIImage("toggle-img-on", true);
			onDot.rectTransform.SetParent(toggle.rectTransform);
			toggle.offGameObject = offDot.gameObject;
			toggle.onGameObject = onDot.gameObject;
			offDot.gameObject.SetActive(!toggle.isOn);
			onDot.gameObject.SetActive(toggle.isOn);
			
			gtUIObject.AttachToHierarchy(toggle.transform, ignoreHeirarchy);
			return toggle;
		}
		
		public void OnToggleSwitched(bool toggleState)
		{
			// Ignored outside play mode. OnToggle is raised first, then each object is switched
			// only if its active state differs.
			if(!Application.isPlaying)
				return;
			
			OnToggle(toggleState);
			
			if(toggleType == ToggleType.GameObject)
			{
				if(onGameObject && onGameObject.activeSelf != toggleState)
					onGameObject.SetActive(toggleState);
				if(offGameObject && offGameObject.activeSelf != !toggleState)
					offGameObject.SetActive(!toggleState);
			}
		}
		
		public override void OnPointerClick(PointerEventData eventData)
		{
			// The sound plays after the base click handling; a missing clip only logs a warning,
			// and only when an audio manager is found.
			base.OnPointerClick(eventData);
			
			gtAudioManager audio = gtGameManager.Instance.GetGtComponent<gtAudioManager>();
			if(audio != null)
			{
				if(buttonSound != null)
				{
					audio.PlaySound(buttonSound, true);
				}
				else
				{
					gtLogger.LogWarning("audio missing on toggle: " + gameObject.name);
				}
			}
		}

		#region gtScreen support
		
		protected override void Awake()
		{
			// The listener is added before base.Awake, which runs last after the setup below.
			onValueChanged.AddListener(OnToggleSwitched);
			
			//no keyboard/controller navigation for now
			Navigation nav = navigation;
			// Navigation is a struct, so it is copied, changed and assigned back to take effect.
			nav.mode = Navigation.Mode.None;
			navigation = nav;
			
			if(toggleType == ToggleType.GameObject)
			{
				// Clearing graphic keeps the base Toggle from fading a checkmark, since state
				// shows through the two objects instead.
				graphic = null;
				
				//initialize the state of the game objects
				if(onGameObject && onGameObject.activeSelf != isOn)
					onGameObject.SetActive(isOn);
				if(offGameObject && offGameObject.activeSelf != !isOn)
					offGameObject.SetActive(!isOn);
			}
			
			if(gtScreen.Use2xAssets())
			{
				// SpriteState is a struct too; each 2x sprite replaces its slot, and under
				// SpriteSwap a slot that has a sprite but no 2x version logs a warning.
				SpriteState spriteState = this.spriteState;
				string heirarchyString = gtHelpers.GetHeirarchyDirectory(gameObject);
				
				if(highlighted2x)
				{
					spriteState.highlightedSprite = highlighted2x;
				}
				else if(transition == Selectable.Transition.SpriteSwap && spriteState.highlightedSprite != null)
				{
					gtLogger.LogWarning("gui", "Missing 2x highlighted sprite for button object " + heirarchyString + ".");
				}
				
				if(pressed2X)
				{
					spriteState.pressedSprite = pressed2X;
				}
				else if(transition == Selectable.Transition.SpriteSwap && spriteState.pressedSprite != null)
				{
					gtLogger.LogWarning("gui", "Missing 2x pressed sprite for button object " + heirarchyString + ".");
				}
				
				if(disabled2x)
				{
					spriteState.disabledSprite = disabled2x;
				}
				else if(transition == Selectable.Transition.SpriteSwap && spriteState.disabledSprite != null)
				{
					gtLogger.LogWarning("gui", "Missing 2x disabled sprite for button object " + heirarchyString + ".");
				}
				
				this.spriteState = spriteState;
			}
			
			base.Awake();
		}
		
		private static gtToggle CreateUIToggle_Editor()
		{
			return MakeUIToggle("Toggle", false);
		}
		#endregion
	}
}
