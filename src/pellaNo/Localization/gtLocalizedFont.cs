/*
 * Per-language font lookup for one named font type. GetFont returns the list entry whose code
 * matches exactly, stamping the type's FontSize onto it. When none matches, it returns a new
 * built-in Arial entry without adding it to the list. CheckForLanguage makes sure an entry exists:
 * when the code is missing, it adds one that reuses the base language's font from the localization
 * manager, or Arial if that is missing too, so later GetFont calls find it.
 */
using System;
using System.Collections.Generic;
using pellaNo.Manager;
using UnityEngine;

namespace pellaNo.Localization
{
    [Serializable]
    public class LocalizedFont
    {
        public string LanguageCode;
        /// <summary>
        /// Not serialized, so the size is never saved per entry; the owning type's FontSize is
        /// copied in at lookup.
        /// </summary>
        [NonSerialized]
        public int FontSize = 14;
        public Font LocFont;
    }

    [Serializable]
    public class LocalizedFontType
    {
        public string FontTypeName = string.Empty;
        public int FontSize = 14;

        public List<LocalizedFont> FontList = new List<LocalizedFont>();

        public LocalizedFont GetFont(string languageCode)
        {
            LocalizedFont locFont = null;
            for (int i = 0; i < FontList.Count; i++)
            {
                // The match is exact and case-sensitive; with duplicate codes the first entry
                // wins.
                if (FontList[i].LanguageCode == languageCode)
                {
                    locFont = FontList[i];
                    // This changes the shared list entry itself, so anyone holding it sees the
                    // type's current size.
                    locFont.FontSize = FontSize;
                    break;
                }
            }

            if (locFont == null)
            {
                gtLogger.LogError("managers", "Failed to find font for type \"{0}\" and \"{1}\", falling back to Arial.ttf", FontTypeName, languageCode);

				// This fallback is not cached, so each miss logs again and builds a fresh entry.
				locFont = new LocalizedFont();
				locFont.LocFont = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
                locFont.LanguageCode = languageCode;
                locFont.FontSize = FontSize;
            }

            return locFont;
        }

        public void CheckForLanguage(string languageCode)
        {
            // A null or empty code adds nothing.
            if (string.IsNullOrEmpty(languageCode))
            {
                return;
            }

            LocalizedFont locFont = null;
            for (int i = 0; i < FontList.Count; i++)
            {
                if (FontList[i].LanguageCode == languageCode)
                {
                    locFont = FontList[i];
                    break;
                }
            }

            if (locFont == null)
            {
                var baseLanguageCode = gtLocalizationManager.Instance.GetBaseLanguageCode();

                if (baseLanguageCode != null)
                {
                    gtLogger.LogError("managers", "Failed to find font for type \"{0}\" and \"{1}\", falling back to base language.", FontTypeName, languageCode);

                    for (int i = 0; i < FontList.Count; i++)
                    {
                        if (FontList[i].LanguageCode == baseLanguageCode)
                        {
							// The new entry shares the base font asset but will carry the
							// requested code, so the base entry itself is left unchanged.
							locFont = new LocalizedFont();
							locFont.LocFont = FontList[i].LocFont;
							break;
						}
                    }
                }

				if (locFont == null)
				{
					gtLogger.LogError("managers", "Failed to find font for type \"{0}\" and \"{1}\", falling back to Arial.ttf", FontTypeName, languageCode);

					locFont = new LocalizedFont();
					locFont.LocFont = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
				}

                // Applied to whichever fallback was chosen. Once the entry is added, repeated
                // calls for the same code find it and add nothing more.
                locFont.LanguageCode = languageCode;
                locFont.FontSize = FontSize;
                FontList.Add(locFont);
            }
        }
    }
}
