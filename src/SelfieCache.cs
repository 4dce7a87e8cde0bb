using System;

/// <summary>
/// Where the player's selfies are kept on the device.
/// </summary>
public static class SelfieCache
{
    /// <summary>
    /// The folder (ending in a separator) the player's selfie images are saved in.
    /// </summary>
    public static string GetPlayerSelfieSavePath()
    {
        throw new NotImplementedException();
    }
}
