using System;
using System.IO;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// The framework side of cross-promotion with the maker's other games: the ids shared with them.
/// </summary>
public class gtCrossoverManager : gtComponent
{
    /// <summary>Folder, in the device's shared storage, where each game leaves its player id.</summary>
    const string SharedFolder = "crossover";

    /// <summary>
    /// Leaves the player id where the other games can read it (on losing focus): a file named
    /// after this app's bundle id in the shared crossover folder. Nothing is written before the
    /// player has an id.
    /// </summary>
    public virtual void SavePlayerIdToSharedData()
    {
        gtPlayer player = gtGameManager.Instance.GetGtComponent<gtPlayer>();
        if (player == null || string.IsNullOrEmpty(player.PlayerId))
        {
            return;
        }

        string bundleId = string.IsNullOrEmpty(gtApplication.GetBundleId()) ? "app" : gtApplication.GetBundleId();
        try
        {
            string folder = Path.Combine(AJavaTools.GameInfo.GetExternalFilesPath(), SharedFolder);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, bundleId + ".player_id"), player.PlayerId);
        }
        catch (Exception e)
        {
            gtLogger.LogError("crossover", "Could not share the player id: {0}", e.Message);
        }
    }
}
