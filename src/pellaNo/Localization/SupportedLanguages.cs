using System;
using System.Collections.Generic;

namespace pellaNo.Localization
{
    /// <summary>
    /// A data class for loading language meta data.
    /// </summary>
    [Serializable]
	public class SupportedLanguages
	{
        /// <summary>
        /// The primary language code
        /// </summary>
        public string PrimaryLanguage = string.Empty;

        /// <summary>
        /// A list of all supported languages found in meta data files.
        /// Meta data files are located at path gt.GetLocalizationPath()/Supported_Languages/
        /// </summary>
        public List<LanguageInfo> languages = new List<LanguageInfo>();

		/// <summary>
		/// A helper method to find a language's info based on passed language code.
		/// </summary>
		/// <returns>The language.</returns>
		/// <param name="languageCode">Language code.</param>
		public LanguageInfo FindLanguageByCode(string languageCode = "en")
		{
			// languageCode must not be null.
			languageCode = languageCode.ToLower();

			// Exact and alternate codes are tested across the whole list first, so a later exact
			// match beats an earlier prefix match. With "en" before "en-gb", looking up "en-gb" returns "en-gb".
			int exactIndex = FindLanguageIndexByCode(languageCode);
			if (exactIndex >= 0)
			{
				return this.languages[exactIndex];
			}

			// The remaining tests run per entry in list order.
			for (int i = 0; i < this.languages.Count; i++)
			{
				if (this.languages[i].LanguageCode.ToLower() == languageCode)
				{
					return this.languages[i];
				}

				if (! string.IsNullOrEmpty(languages[i].AltLanguageCode) && languages[i].AltLanguageCode.ToLower() == languageCode)
				{
					return this.languages[i];
				}

				// Uses Contains with LanguageCode as stored, not lowered. Entry "zh" matches
				// "zh-hant".
				if (languageCode.Contains(languages[i].LanguageCode + "-"))
				{
					return this.languages[i];
				}

				// The reverse direction: code "zh" matches entry "zh-hans".
				if (languages[i].LanguageCode.Contains(languageCode + "-"))
				{
					return this.languages[i];
				}
			}

			return null;
		}

        /// <summary>
        /// A helper method to find a language's info based on passed language code.
        /// This version of the method will return and array index instead of a LanguageInfo object.
        /// </summary>
        /// <param name="languageCode">Language code.</param>
        public int FindLanguageIndexByCode(string languageCode = "en")
        {
            // Exact or alternate codes only, with no region matching, so this can return -1 where
            // FindLanguageByCode finds an entry.
            languageCode = languageCode.ToLower();

            for (int i = 0; i < this.languages.Count; i++)
            {
                if (this.languages[i].LanguageCode.ToLower() == languageCode)
                {
                    return i;
                }

                if (!string.IsNullOrEmpty(languages[i].AltLanguageCode) && languages[i].AltLanguageCode.ToLower() == languageCode)
                {
                    return i;
                }
            }

            return -1;
        }

		/// <summary>
		/// Finds the language by name.
		/// </summary>
		/// <returns>The language.</returns>
		/// <param name="name">Name.</param>
		public LanguageInfo FindLanguageByName(string name = "English")
		{
			// Case-insensitive; the first match is returned. name must not be null.
			name = name.ToLower();

			for (int i = 0; i < this.languages.Count; i++)
			{
				if (this.languages[i].Name.ToLower() == name)
				{
					return this.languages[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the language by native name.
		/// </summary>
		/// <returns>The language.</returns>
		/// <param name="name">Name.</param>
		public LanguageInfo FindLanguageByNativeName(string name = "English")
		{
			name = name.ToLower();

			for (int i = 0; i < this.languages.Count; i++)
			{
				if (this.languages[i].NativeName.ToLower() == name)
				{
					return this.languages[i];
				}
			}

			return null;
		}
	}
}
