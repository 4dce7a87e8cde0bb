using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Utilities;

namespace pellaNo.Manager
{
	/// <summary>
	/// The game's string table (loading texts such as "gt_loading_text", the texts of localized UI
	/// labels) and its profanity check for text the player types. Its asset is a text file under
	/// Resources named after the asset ("Strings", and "Strings_&lt;code&gt;" for each other language):
	/// CSV rows "key,value" ('#' rows are comments),
	/// and a row "profanity,word,word,..." listing the words the check rejects. Without the file the
	/// table is empty: lookups fall back as described on each.
	/// </summary>
	public class gtStringManager : gtScriptableObject<gtStringManager>
	{
		const string StringsAssetName = "Strings";
		const string ProfanityKey = "profanity";

		Dictionary<string, string> strings;
		HashSet<string> profanity;

		/// <summary>
		/// The string for the key, or the key itself when the table has none (so a missing text
		/// still shows, and formats, as something).
		/// </summary>
		public string this[string key]
		{
			get
			{
				string value = GetString(key);
				return value ?? key;
			}
		}

		/// <summary>
		/// The string for the key, or null when the table has none.
		/// </summary>
		public string GetString(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}

			LoadTable();
			string value;
			return strings.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>
		/// True when any word of the text (split on everything but letters, digits and
		/// apostrophes) is on the profanity list, ignoring case.
		/// </summary>
		public bool DoesStringContainProfanity(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			LoadTable();
			if (profanity.Count == 0)
			{
				return false;
			}

			int start = -1;
			for (int i = 0; i <= text.Length; ++i)
			{
				bool wordChar = i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '\'');
				if (wordChar && start < 0)
				{
					start = i;
				}
				else if (!wordChar && start >= 0)
				{
					if (profanity.Contains(text.Substring(start, i - start)))
					{
						return true;
					}
					start = -1;
				}
			}

			return false;
		}

		protected override string GetAssetName()
		{
			return StringsAssetName;
		}

		void LoadTable()
		{
			if (strings != null)
			{
				return;
			}

			strings = new Dictionary<string, string>();
			profanity = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			ReadTable(StringsAssetName);

			// Another language's table ("Strings_fr") lies over the primary one: a key it lacks
			// keeps the primary language's text.
			gtLocalizationManager localization = gtLocalizationManager.Instance;
			string languageCode = gtLocalizationManager.GetCurrentLanguageCode();
			if (localization != null && languageCode != localization.GetBaseLanguageCode())
			{
				ReadTable(StringsAssetName + "_" + languageCode);
			}
		}

		void ReadTable(string assetName)
		{
			TextAsset asset = gtAssetBundleManager.LoadFile<TextAsset>(assetName);
			if (asset == null)
			{
				asset = Resources.Load<TextAsset>(assetName);
			}

			if (asset == null)
			{
				gtLogger.LogWarning("strings", "No string table \"{0}\" found; strings fall back to their keys.", assetName);
				return;
			}

			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(asset);
			for (int i = 0; i < rows.Count; ++i)
			{
				List<string> row = rows[i];
				if (row.Count == 0 || row[0].Length == 0 || row[0][0] == '#')
				{
					continue;
				}

				if (row[0] == ProfanityKey)
				{
					for (int j = 1; j < row.Count; ++j)
					{
						string word = row[j].Trim();
						if (word.Length > 0)
						{
							profanity.Add(word);
						}
					}
					continue;
				}

				strings[row[0]] = row.Count > 1 ? row[1] : string.Empty;
			}
		}
	}
}
