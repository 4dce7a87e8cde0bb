using System.Globalization;
using UnityEngine;

namespace pellaNo.Utilities
{
	/// <summary>
	/// Conversions from the text forms used in data files.
	/// </summary>
	public class gtConvert
	{
		/// <summary>
		/// A hex colour, "RRGGBB" or "RRGGBBAA", with or without a leading '#' ("838ca5",
		/// "FFFFFFFF"). Without an alpha pair the colour is opaque. Text that is not such a colour
		/// gives white and logs an error.
		/// </summary>
		public static Color ConvertStringToColor(string colourString)
		{
			string hex = colourString == null ? string.Empty : colourString.Trim();
			if (hex.StartsWith("#"))
			{
				hex = hex.Substring(1);
			}

			if (hex.Length != 6 && hex.Length != 8)
			{
				gtLogger.LogError("convert", "\"{0}\" is not a hex colour.", colourString);
				return Color.white;
			}

			byte[] channels = new byte[] { 255, 255, 255, 255 };
			for (int i = 0; i < hex.Length / 2; ++i)
			{
				if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out channels[i]))
				{
					gtLogger.LogError("convert", "\"{0}\" is not a hex colour.", colourString);
					return Color.white;
				}
			}

			return new Color(channels[0] / 255f, channels[1] / 255f, channels[2] / 255f, channels[3] / 255f);
		}
	}
}
