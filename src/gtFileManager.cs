using System.Collections.Generic;
using UnityEngine;
using pellaNo.Manager;

/// <summary>
/// Finds the game's files: an asset is taken from a loaded asset bundle when one holds a copy
/// with the same name, otherwise from Resources; a movie is a downloaded video when one was
/// registered under its name, otherwise one built into the app. Also names the tags that open the
/// framework's binary files (gtFileHeader).
/// </summary>
public static class gtFileManager
{
    /// <summary>Tag of a framework file in the long header layout.</summary>
    public const string FileHeaderTag = "BLFH";

    /// <summary>Tag of a framework file in the compact header layout (the one written).</summary>
    public const string UnityFileHeaderTag = "BLUH";

    /// <summary>Downloaded videos: name (file name without extension) to full path.</summary>
    private static readonly Dictionary<string, string> videoPaths = new Dictionary<string, string>();

    /// <summary>
    /// Records where the downloaded video called name is kept, for PlayMovieFile.
    /// </summary>
    public static void RegisterVideo(string name, string fullPath)
    {
        videoPaths[name] = fullPath;
    }

    /// <summary>
    /// The asset at the path: the asset-bundle copy if there is one, otherwise the Resources one;
    /// null (with an error logged) when neither exists.
    /// </summary>
    public static T LoadResource<T>(AssetPath path) where T : UnityEngine.Object
    {
        if (path == null)
        {
            gtLogger.LogError("files", gtErrorCode.BadData, "LoadResource was given no path.");
            return null;
        }

        T asset = gtAssetBundleManager.LoadFile<T>(path);
        if (asset == null)
        {
            asset = Resources.Load<T>(path.ResourcePath);
        }

        if (asset == null)
        {
            gtLogger.LogError("files", gtErrorCode.BadHandle, "No {0} found at \"{1}\".", typeof(T).Name, path);
        }

        return asset;
    }

    /// <summary>
    /// Plays a downloaded (or built-in) movie full screen.
    /// </summary>
    public static void PlayMovieFile(string movieName, FullScreenMovieControlMode controlMode)
    {
        string path;
        if (!videoPaths.TryGetValue(movieName, out path))
        {
            path = movieName;
        }
        gtLogger.Log("files", "Playing movie {0}", path);
        Handheld.PlayFullScreenMovie(path, Color.black, controlMode);
    }
}
