using System;

namespace pellaNo.Localization
{
    /// <summary>
    /// A data class for languages.
    /// </summary>
    [Serializable]
    public class LanguageInfo
	{
        /// <summary>
        /// Gets or sets the language code.
        /// </summary>
        /// <value>
        /// The language code.
        /// This is usually a two letter string, like "en" or "zh".
        /// </value>
        public string LanguageCode = string.Empty;
        /// <summary>
        /// A second code that FindLanguageByCode and FindLanguageIndexByCode also accept,
        /// case-insensitively. Empty means none.
        /// </summary>
        public string AltLanguageCode = string.Empty;

        /// <summary>
        /// Gets or sets the full name of the language.
        /// </summary>
        /// <value>
        /// The name of the language.
        /// This is usually a plain name, like "English" or "Chinese".
        /// </value>
        public string Name = string.Empty;

        /// <summary>
        /// Gets or sets the native name of the language.
        /// </summary>
        /// <value>
        /// The name of the native language.
        /// This is usually the language written in its own alphabet/script like "אית" or "Eesti".
        /// </value>
        public string NativeName = string.Empty;

		/// <summary>
		/// True if this is the primary language.
		/// </summary>
		public bool IsPrimaryLanguage;

		/// <summary>
		/// True if the language is a right to left language.
		/// </summary>
		public bool IsRightLeft;
    }
}
