using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using pellaNo;

/// <summary>
/// Small helpers the whole game shares: the string hash used for quest, list and reward ids,
/// colour parsing, number and time formatting, random checks, platform and build names.
/// </summary>
public static class gtHelpers
{
    #region Hash

    /// <summary>
    /// The framework's hash of a string (32-bit FNV-1a over its UTF-16 code units). It is the same
    /// in every run, so hashes may be saved (quest ids) and compared with hashes of data names.
    /// A null or empty string hashes to 0.
    /// </summary>
    public static int Hash(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return 0;
        }

        unchecked
        {
            uint hash = 2166136261;
            for (int i = 0; i < str.Length; ++i)
            {
                hash ^= str[i];
                hash *= 16777619;
            }

            return (int)hash;
        }
    }

    #endregion

    #region Random

    /// <summary>
    /// Seeds the engine's random numbers from the clock.
    /// </summary>
    public static void Random_Seed()
    {
        UnityEngine.Random.seed = (int)(DateTime.UtcNow.Ticks & 0x7fffffff);
    }

    /// <summary>
    /// True with the given chance, in percent (0 never, 100 always).
    /// </summary>
    public static bool PercentageCheck(float percentage)
    {
        if (percentage <= 0f)
        {
            return false;
        }

        return UnityEngine.Random.Range(0f, 100f) < percentage;
    }

    /// <summary>
    /// A new unique id, as 32 hex digits with dashes.
    /// </summary>
    public static string GUID()
    {
        return Guid.NewGuid().ToString();
    }

    #endregion

    #region Formatting

    const long secondsInDay = 86400;

    /// <summary>
    /// Parses "rrggbb" or "rrggbbaa" (a leading '#' is allowed) into a colour. Anything else gives
    /// white, with an error logged.
    /// </summary>
    public static Color Colour_FromHexString(string hex)
    {
        if (hex != null)
        {
            hex = hex.Trim().TrimStart('#');
        }

        uint value;
        if (hex == null || (hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
            gtLogger.LogError("helpers", gtErrorCode.BadData, "\"{0}\" is not a hex colour.", hex);
            return Color.white;
        }

        if (hex.Length == 6)
        {
            value = (value << 8) | 0xff;
        }

        return new Color(((value >> 24) & 0xff) / 255f, ((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f);
    }

    /// <summary>
    /// A whole number with thousands separators: 1234567 gives "1,234,567".
    /// </summary>
    public static string FormatNumber(long number)
    {
        return number.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A countdown as a clock: "h:mm:ss", or "mm:ss" under an hour.
    /// </summary>
    public static string SecondsAsClockString(long seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }

        long hours = seconds / 3600;
        long minutes = (seconds % 3600) / 60;
        long secs = seconds % 60;
        if (hours > 0)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", hours, minutes, secs);
        }

        return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}", minutes, secs);
    }

    /// <summary>
    /// A duration in its two largest units: "2d 5h", "3h 20m", "4m 10s", "9s". Without seconds
    /// the smallest unit shown is minutes ("4m", and "0m" under a minute).
    /// </summary>
    public static string SecondsAsDurationString(long seconds, bool includeSeconds = true)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }

        long days = seconds / secondsInDay;
        long hours = (seconds % secondsInDay) / 3600;
        long minutes = (seconds % 3600) / 60;
        long secs = seconds % 60;

        if (days > 0)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}d {1}h", days, hours);
        }

        if (hours > 0)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}h {1}m", hours, minutes);
        }

        if (!includeSeconds)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}m", minutes);
        }

        if (minutes > 0)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}m {1}s", minutes, secs);
        }

        return string.Format(CultureInfo.InvariantCulture, "{0}s", secs);
    }

    #endregion

    #region Paths and objects

    /// <summary>
    /// Joins two path parts with one '/' between them.
    /// </summary>
    public static string PathCombine(string path1, string path2)
    {
        if (string.IsNullOrEmpty(path1))
        {
            return path2 ?? string.Empty;
        }

        if (string.IsNullOrEmpty(path2))
        {
            return path1;
        }

        return path1.TrimEnd('/', '\\') + "/" + path2.TrimStart('/', '\\');
    }

    /// <summary>
    /// The object's place in the hierarchy, "root/child/object".
    /// </summary>
    public static string GetHeirarchyDirectory(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return string.Empty;
        }

        StringBuilder path = new StringBuilder(gameObject.name);
        Transform parent = gameObject.transform.parent;
        while (parent != null)
        {
            path.Insert(0, parent.name + "/");
            parent = parent.parent;
        }

        return path.ToString();
    }

    #endregion

    #region Platform

    /// <summary>
    /// The platform the game runs on, by its engine name ("Android").
    /// </summary>
    public static string GetPlatform()
    {
        return Application.platform.ToString();
    }

    /// <summary>
    /// The build type by name ("Distribution").
    /// </summary>
    public static string GetBuildType()
    {
        return gtApplication.GetApplicationBuildType().ToString();
    }

    #endregion
}
