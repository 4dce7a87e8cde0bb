using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellaNo.Objects;
using pellaNo;

namespace pellaNo
{
	namespace UI
	{
		/// @brief An image GameObject the user can manipulate.
		[AddComponentMenu("UI/Image", 10)]
		public class gtImage : Image, IGtTweenable
		{
			gtEventHandler eventHandler;
	 
			public Sprite sprite2x;
			public bool keepOnSceneChange;
			[HideInInspector] public bool applyLayoutElementWidth;	/**< Applys width of sprite to the layout elemnts in the game object. */
			[HideInInspector] public bool applyLayoutElementHeight;	/**< Applys height of sprite to the layout elemnts in the game object. */
			[HideInInspector] public gtMarker imageMarker;
			public bool markerColour = true, markerAlpha = true, markerScale = true;

			/** @prop Alpha
			 * @get Returns the Alpha of the color the image is shading.
			 * @set Sets the Alpha of the color the image is shading.
			 * @type float
			 */
			public virtual float Alpha
			{
				set
				{ 
					Color color = base.color;
					color.a = value; 
					base.color = color;
				}
					
				get{ return base.color.a; }
			}

			public virtual Color Colour
			{
				set{ base.color = value; }
				get{ return base.color; }
			}

			public virtual Vector2 Dimensions
			{
				set { base.rectTransform.sizeDelta = value; }
				get { return base.rectTransform.sizeDelta; }
			}

			public virtual Vector3 LocalScale
			{
				get { return base.rectTransform.localScale; }
				set { base.rectTransform.localScale = value; }
			}

			public virtual Vector3 LocalPosition
			{
				get { return base.rectTransform.localPosition; }
				set { base.rectTransform.localPosition = value; }
			}

			public virtual Vector3 Position
			{
				set { base.rectTransform.position = value; }
				get { return rectTransform.position; }
			}

			public virtual Vector2 AnchoredPosition
			{
				set { base.rectTransform.anchoredPosition = value; }
				get { return base.rectTransform.anchoredPosition; }
			}

			public virtual Vector2 SizeDelta
			{
				set { base.rectTransform.sizeDelta = value; }
				get { return base.rectTransform.sizeDelta; }
			}

			/**
			 * @property EventHandler
			 * @desciption Allows the user to attach a listener to an event. Possible events to listen to are OnDestroyed. 
			 * @type gtEventHandler
			 */
	      	public gtEventHandler EventHandler
	      	{
	         	protected set { eventHandler = value; }
	         	get
	         	{
		            if (eventHandler == null) 
		            {
		               eventHandler = new gtEventHandler();
		            }
		            return eventHandler;
	        	}
	      	}

			public static gtImage CreateUIImage(string name = "Image", bool ignoreHierarchy = true)
			{
				GameObject imageObj = new GameObject (name, typeof (RectTransform), typeof (CanvasRenderer), typeof (gtImage));
				gtImage image = imageObj.GetComponent<gtImage> ();
				gtUIObject.AttachToHierarchy(imageObj.transform, ignoreHierarchy);
				return image;
			}

			public static void AddGtImage(GameObject obj)
			{
				gtImage gtimg = obj.GetComponent<gtImage>();
				if(null != gtimg)
					return; // Already has one!

				UnityEngine.UI.Image unityImage = obj.GetComponent<UnityEngine.UI.Image>();
				if(null == unityImage)
				{
					obj.AddComponent<gtImage>();
					return; // We're done, nothing to copy.
				}

				// Copy properties from unity UI image.
				Sprite sprite = unityImage.sprite;
				Color color = unityImage.color;
				bool preserveAspect = unityImage.preserveAspect;
				Image.Type imgType = unityImage.type;
				Image.FillMethod fillMethod = unityImage.fillMethod;
				int fillOrigin = unityImage.fillOrigin;
				float fillAmount = unityImage.fillAmount;
				bool fillClockWise = unityImage.fillClockwise;

				UnityEngine.Object.DestroyImmediate(unityImage);

				gtimg = obj.AddComponent<gtImage>();
				gtimg.sprite = sprite;
				gtimg.color = color;
				gtimg.preserveAspect = preserveAspect;
				gtimg.type = imgType;
				gtimg.fillMethod = fillMethod;
				gtimg.fillOrigin = fillOrigin;
				gtimg.fillAmount = fillAmount;
				gtimg.fillClockwise = fillClockWise;
			}

			/** @fn OnFadeTween
			 * @desc Used to fade the image.
			 * @param fadeAmount Amount the image should fade.
			 */
			public virtual void OnFadeTween(float fadeAmount)
			{
			}

			public virtual void OnChildAlphaTween(float alpha, float progress)
			{
			}

			/**
			 * @name RemoveDestroyListener
			 * @desc Removes all previously added listeners to the given callback function.
			 * @param listener a reference to the object that will listen for image destruction.
			 * @param callback a callback function to be called when the evt is raised.
			 */
			public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
			{
				EventHandler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
			}

			/**
			 * @name AddDestroyListeners
			 * @desc Specifies a listener for image destruction. This listener's callback method will be called when an image is destroyed.
			 * @param listener a reference to the object that will listen for image destruction.
			 * @param callback a callback function to be called when the evt is raised.
			 */
			public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
			{
				EventHandler.AddCallback(ObjectEventType.Destroyed, callback, listener, true);
			}

			protected override void OnDestroy()
			{
				// Raise our event to other listeners.
				gtEvent imageEvent = new gtEvent(ObjectEventType.Destroyed, gameObject);
				EventHandler.Raise(imageEvent);

				base.OnDestroy();
			}
			
			protected void ApplyLayoutElementSizes() 
			{
				if ( sprite == null )
					return;

				LayoutElement layoutElement = GetComponent<LayoutElement>();
				if ( layoutElement == null )
					return;
				
				Rect spriteRect = sprite.rect;

				// Set width and height based on sprite rect and override preffered/min values.
				if (applyLayoutElementWidth) 
				{
					layoutElement.minWidth = layoutElement.minWidth >= 0 ? spriteRect.width : layoutElement.minWidth;
					layoutElement.preferredWidth = layoutElement.preferredWidth >= 0 ? spriteRect.width : layoutElement.preferredWidth;
				}
				
				if ( applyLayoutElementHeight ) 
				{
					layoutElement.minHeight = layoutElement.minHeight >= 0 ? spriteRect.height : layoutElement.minHeight;
					layoutElement.preferredHeight = layoutElement.preferredHeight >= 0 ? spriteRect.height : layoutElement.preferredHeight;
				}
			}

			protected virtual void LoadAssets() 
			{
				if ( gtScreen.Use2xAssets() ) 
				{
					if ( sprite2x != null ) 
					{
						sprite = sprite2x;
					} 
					else 
					{
						string baseDir = gtHelpers.GetHeirarchyDirectory(gameObject);
						gtLogger.LogWarning("gui", "Missing 2x sprite for gtImage object " + baseDir + ".");
					}
				}
			}

			protected override void Awake()
			{
				ApplyLayoutElementSizes();

                if(Application.isPlaying)
				    LoadAssets();

                base.Awake();
            }
			
	        protected override void Start()
	        {
				// If we don't destroy our object, keep it.
				if ( keepOnSceneChange ) 
				{
					DontDestroyOnLoad(gameObject);
				}

				base.Start();
	        }
	        
	       	protected override void OnEnable()
			{
				base.OnEnable();
			}

	        private void Update()
	        {
		    	if(imageMarker != null && imageMarker.GetParentFlashScene() != null && imageMarker.GetParentFlashScene().doneLoadingSprites)
		    	{
					if(markerColour == true)
					{
				    	Color colorImage = new Color(imageMarker.markerColour.r, imageMarker.markerColour.g, imageMarker.markerColour.b, this.color.a);		
				    	this.color = colorImage;	    	
					}
						
					if(markerAlpha == true)
						Alpha = imageMarker.markerColour.a;

					if(markerScale == true)
		    			this.transform.localScale = (gtScreen.Use2xAssets()) ? imageMarker.MarkerScale*2.0f : imageMarker.MarkerScale;	
		    	}
	        }
			
			#region Editor Code
			
#if UNITY_EDITOR
			[UnityEditor.MenuItem("GameObject/UI/gtImage", false)]
#endif
			private static gtImage CreateUIImage_Editor()
			{
				return CreateUIImage("Image", false);
			}
			
			#endregion
		}
	}
}
