// Stand-in for Unity's engine type UnityEngine.PlayerPrefs: int/float/string values by key, read lazily
// from and saved to PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		/// <summary>
		/// Values come from PlayerPrefs.json, read on first use, and an unreadable file logs a
		/// warning and starts empty; Unity keeps prefs in platform storage such as the registry.
		/// </summary>
		static Store Values
		{
			get
			{
				if (store == null)
				{
					store = new Store();
					if (File.Exists(FilePath))
					{
						try
						{
							store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store();
						}
						catch (JsonException e)
						{
							Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message);
						}
					}
				}
				return store;
			}
		}

		/// <summary>
		/// Forgets the values read (the next use reads the file again).
		/// </summary>
		internal static void Unload()
		{
			store = null;
		}

		static void Remove(string key)
		{
			Values.ints.Remove(key);
			Values.floats.Remove(key);
			Values.strings.Remove(key);
		}

		public static void SetInt(string key, int value) { Remove(key); Values.ints[key] = value; }
		public static void SetString(string key, string value) { Remove(key); Values.strings[key] = value ?? ""; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Values.ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static float GetFloat(string key)
		{
			float value;
			return Values.floats.TryGetValue(key, out value) ? value : 0f;
		}

		public static string GetString(string key)
		{
			string value;
			return Values.strings.TryGetValue(key, out value) ? value : "";
		}

		public static bool HasKey(string key)
		{
			return Values.ints.ContainsKey(key) || Values.floats.ContainsKey(key) || Values.strings.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			Values.ints.Clear();
			Values.floats.Clear();
			Values.strings.Clear();
		}

		public static void Save()
		{
			if (store == null)
				return;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
		}
	}
}
