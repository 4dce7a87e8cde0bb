using System;
using System.Collections.Generic;

namespace pellaNo.Objects
{
	/// <summary>
	/// Identifies one save bucket: its id and the version of its layout. A saved bucket carries it
	/// under "META" as a dictionary ({"id": ..., "version": ...}); a component reading its bucket
	/// checks Version before trusting the rest.
	/// </summary>
	public class gtSaveMetaData
	{
		public const string IdKey = "id";
		public const string VersionKey = "version";

		public gtSaveMetaData(string uniqueId, int version)
		{
			UniqueId = uniqueId;
			Version = version;
		}

		/// <summary>
		/// Reads the "META" dictionary of a loaded bucket. Numbers from the save arrive as Int64;
		/// a missing or unreadable version reads as 0, which no component accepts.
		/// </summary>
		public gtSaveMetaData(Dictionary<string, object> data)
		{
			UniqueId = string.Empty;
			if (data == null)
			{
				return;
			}

			object value;
			if (data.TryGetValue(IdKey, out value) && value != null)
			{
				UniqueId = Convert.ToString(value);
			}

			if (data.TryGetValue(VersionKey, out value) && value != null)
			{
				try
				{
					Version = Convert.ToInt32(value);
				}
				catch (Exception)
				{
					Version = 0;
				}
			}
		}

		public string UniqueId { get; private set; }

		public int Version { get; private set; }

		/// <summary>
		/// The dictionary stored under "META" in the saved bucket.
		/// </summary>
		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data[IdKey] = UniqueId;
			data[VersionKey] = Version;
			return data;
		}
	}
}
