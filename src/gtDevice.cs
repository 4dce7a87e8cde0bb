using System.Globalization;
using UnityEngine;

/// <summary>
/// The device's identity as the server sees it: a GUID made on the first start and kept in
/// PlayerPrefs, and the device language.
/// </summary>
public static class gtDevice
{
    const string deviceIdPrefsKey = "device_id";

    static string deviceGUID = string.Empty;

    /// <summary>
    /// The device id sent with every request (empty until CreateDeviceID has run).
    /// </summary>
    public static string DeviceGUID
    {
        get { return deviceGUID; }
    }

    /// <summary>
    /// Reads the stored device id, making and storing a new one on the first start.
    /// </summary>
    public static void CreateDeviceID()
    {
        deviceGUID = PlayerPrefs.GetString(deviceIdPrefsKey);
        if (string.IsNullOrEmpty(deviceGUID))
        {
            SetDeviceID(gtHelpers.GUID());
        }
    }

    /// <summary>
    /// Replaces the device id and stores it (debug command "deviceid").
    /// </summary>
    public static void SetDeviceID(string deviceId)
    {
        deviceGUID = deviceId ?? string.Empty;
        PlayerPrefs.SetString(deviceIdPrefsKey, deviceGUID);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The two-letter code of the device language ("en"); English when the system names none.
    /// </summary>
    public static string GetDeviceLanguageCode()
    {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        if (culture == null || culture.Equals(CultureInfo.InvariantCulture) || culture.TwoLetterISOLanguageName == "iv")
        {
            return "en";
        }

        return culture.TwoLetterISOLanguageName;
    }
}
