using System.IO;
using UnityEngine;

/// <summary>
/// Where the player's selfies are kept on the device.
/// </summary>
public static class SelfieCache
{
    private const string SelfieFolder = "selfies";

    /// <summary>
    /// The folder (ending in a separator) the player's selfie images are saved in; made when it is
    /// not there yet.
    /// </summary>
    public static string GetPlayerSelfieSavePath()
    {
        string folder = Path.Combine(Application.persistentDataPath, SelfieFolder);
        Directory.CreateDirectory(folder);
        return folder + Path.DirectorySeparatorChar;
    }
}
