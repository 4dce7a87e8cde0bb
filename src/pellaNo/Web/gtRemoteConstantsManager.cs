using System;
using System.Collections.Generic;
using System.Globalization;

namespace pellaNo.Web
{
	/// <summary>
	/// Values the server hands the game (feature switches, thresholds, texts), by key. The network
	/// layer fills it from the update check; the console can set values by hand. A key that was
	/// never set, or a value that does not convert, gives the caller's default.
	/// </summary>
	public class gtRemoteConstantsManager
	{
		readonly Dictionary<string, object> constants = new Dictionary<string, object>();

		public void Set(string key, object value)
		{
			if (string.IsNullOrEmpty(key))
			{
				return;
			}

			constants[key] = value;
		}

		public T Get<T>(string key, T defaultValue)
		{
			object value;
			if (string.IsNullOrEmpty(key) || !constants.TryGetValue(key, out value) || value == null)
			{
				return defaultValue;
			}

			if (value is T)
			{
				return (T)value;
			}

			try
			{
				Type target = typeof(T);
				if (target == typeof(bool))
				{
					string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
					if (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
					{
						return (T)(object)true;
					}
					if (text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase))
					{
						return (T)(object)false;
					}
					return defaultValue;
				}

				return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				gtLogger.LogWarning("network", "Remote constant \"{0}\" value \"{1}\" is not a {2}.", key, value, typeof(T).Name);
				return defaultValue;
			}
		}

		/// <summary>
		/// The stored value as text, or an empty string when the key was never set.
		/// </summary>
		public string GetAsString(string key)
		{
			object value;
			if (string.IsNullOrEmpty(key) || !constants.TryGetValue(key, out value) || value == null)
			{
				return string.Empty;
			}

			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
