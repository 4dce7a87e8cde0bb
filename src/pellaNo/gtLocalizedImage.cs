using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellaNo;
using pellaNo.Localization;
using pellaNo.Manager;

namespace pellaNo
{
	namespace UI
	{
		/// @brief An image that is localized to the assigned language.
		[AddComponentMenu("UI/Localized Image", 11)]
		public class gtLocalizedImage : gtImage 
		{
			[Serializable]
			public class LocalizeSprites{
				public string LangCode;
				public Sprite LocSprite;
				public Sprite LocSprite2x;
				public Color LocSpriteColour = Color.white;
			}
	        [HideInInspector]
	        public List<LocalizeSprites> LocalizationImages = new List<LocalizeSprites>();

	        public static gtLocalizedImage CreateUILocalizedImage(string name = "Image(Localized)", bool ignoreHierarchy = true)
	        {
		        GameObject imageObj = new GameObject (name, typeof (RectTransform), typeof (CanvasRenderer), typeof (gtLocalizedImage));
		        gtLocalizedImage image = imageObj.GetComponent<gtLocalizedImage> ();
		        gtUIObject.AttachToHierarchy(image.transform, ignoreHierarchy);
				return image;
			}

			public void UpdateLanguageLists()
			{
			}	

			/// Enables to the specified object.
			protected override void OnEnable()
			{
				base.OnEnable();
				UpdateLanguageLists();
			}

			protected override void OnDestroy()
			{
				gtLocalizationManager.RemoveLanguageChangeListener(OnLanguageChange);
				base.OnDestroy();
			}

			/// Raised when the language change event.
			protected virtual void OnLanguageChange(gtEvent locEvent)
	        {
				// This function is a callback for when the LocalizationManager has its language changed.
				// This function changes the images localized to the selected language.
				gtLocalizationEvent evt = (gtLocalizationEvent)locEvent;
				LanguageInfo info = evt.LanguageInfo;
				if(info == null)
				{
					gtLogger.LogError("managers", gtErrorCode.BadOperation, "No LanguageInfo");
					return;
				}

				for(int i = 0; i < LocalizationImages.Count; i++)
				{
					if(info.LanguageCode == LocalizationImages[i].LangCode)
					{
						this.sprite = LocalizationImages[i].LocSprite;
						this.color = LocalizationImages[i].LocSpriteColour;
						break;
					}
				}
	        }

			/// <summary>
			/// Loads the assets.
			/// </summary>	
			protected override void LoadAssets()
			{
				if(gtLocalizationManager.CurrentLanguage != null)
				{
					gtLocalizationManager.RemoveLanguageChangeListener(OnLanguageChange);
					gtLocalizationManager.AddLanguageChangeListener(OnLanguageChange);

					for(int i = 0; i < LocalizationImages.Count; i++)
					{
						if(gtLocalizationManager.CurrentLanguage.LanguageCode == LocalizationImages[i].LangCode)
						{
							if(gtScreen.Use2xAssets() && LocalizationImages[i].LocSprite2x != null)
							{
								this.sprite = LocalizationImages[i].LocSprite2x;
							}
							else
							{
								this.sprite = LocalizationImages[i].LocSprite;
							}
							this.color = LocalizationImages[i].LocSpriteColour;
							break;
						}
					}
				}
			}

			#region Editor Code
			
#if UNITY_EDITOR
			[UnityEditor.MenuItem("GameObject/UI/Localized Image", false)]
#endif
			private static gtLocalizedImage CreateUILocalizedImage_Editor()
			{
				return CreateUILocalizedImage("Image(Localized)", false);
			}
			
			#endregion
		}
	}
}
