using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellaNo;
using pellaNo.Localization;
using pellaNo.Manager;

namespace pellaNo
{
	namespace UI
	{
        /// @brief A text element that is localized to the assigned language.
		[AddComponentMenu("UI/Localized Text", 12)]
		public class gtLocalizedText : gtUIText
        {
            public string StringTableName;
            [HideInInspector]
            public LocalizedFontType FontType;
            public List<LocalizedFont> LocalizedFonts = new List<LocalizedFont>();

            public static gtLocalizedText CreateUILocalizedText(string name = "Text(Localized)", bool ignoreHierarchy = true)
            {
                GameObject textObj = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(gtLocalizedText));
                gtLocalizedText text = textObj.GetComponent<gtLocalizedText>();
				text.StringTableName = string.Empty;
				text.text = "New Text";
                text.Colour = Color.black;
                gtUIObject.AttachToHierarchy(text.transform, ignoreHierarchy);
                return text;
            }

            public string LocalizedText
            {
                get
                {
                    if (!String.IsNullOrEmpty(StringTableName) && gtStringManager.Exists())
                    {
                        string getString = gtStringManager.Instance.GetString(StringTableName);
                        if(!String.IsNullOrEmpty(getString))
                        {
                            return getString;
                        }
                    }
                    return text;
                }
            }

            public void Refresh(gtEvent pEvent = null)
            {
                if(FontType != null && !String.IsNullOrEmpty(FontType.FontTypeName))
				{
					string languageCode = gtLocalizationManager.GetCurrentLanguageCode();
					LocalizedFontType fontType = gtLocalizationManager.GetFontType(FontType.FontTypeName);
					
					if(fontType != null)
					{
						FontType = fontType;
					}

					LocalizedFont locFont = FontType.GetFont(languageCode);
					font = locFont.LocFont;
					fontSize = locFont.FontSize;
				}
                else
                {
                    font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
                    fontSize = 14;
                }
                text = LocalizedText;
            }

            protected override void Start()
            {
                base.Start();

                gtLocalizationManager.RemoveLanguageChangeListener(Refresh);
            	gtLocalizationManager.AddLanguageChangeListener(Refresh);
            }

            protected override void OnEnable()
            {
                base.OnEnable();    
            }

            protected override void OnDestroy()
            {
            	gtLocalizationManager.RemoveLanguageChangeListener(Refresh);
                base.OnDestroy();
            }

            #region Editor Code
#if UNITY_EDITOR
            [UnityEditor.MenuItem("GameObject/UI/Localized Text", false)]
#endif
            private static gtLocalizedText CreateUILocalizedText_Editor()
            {
                return CreateUILocalizedText("Text(Localized)", false);
            }
            #endregion
        }
	}
}
