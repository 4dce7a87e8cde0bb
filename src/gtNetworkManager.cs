using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Web;

/// <summary>
/// The game's link to its server: which server to talk to (liveServer in release builds,
/// debugServer in debug builds; both set in the inspector, or by the player stand-in), the request
/// timeout, the remote constants, and the soft update: the update check lists the asset bundles
/// and videos to download, and the Updater keeps track of what is still needed.
/// </summary>
public class gtNetworkManager : gtStaticComponent<gtNetworkManager>
{
    /// <summary>
    /// One server: the scheme and host ("https://host:port") and the path of the game's service
    /// on it ("/game").
    /// </summary>
    [Serializable]
    public class ServerInfo
    {
        public string hostServer = string.Empty;
        public string gamePath = string.Empty;
    }

    /// <summary>
    /// Answer of the update check: whether it reached the server, how many assets need
    /// downloading, the update's title and message, and the app's entry of the answer.
    /// </summary>
    public delegate void UpdateCheckCallback(bool success, int numAssets, string updateTitle, string updateMsg, object appJSONNode);

    const string UpdateCheckEndpoint = "/update_check";
    const string UpdateCheckSalt = "SALT_UPDATE_CHECK_PLACEHOLDER";

    #region Inspector

    public ServerInfo liveServer = new ServerInfo();
    public ServerInfo debugServer = new ServerInfo();

    /// <summary>Seconds a request may take before it counts as failed.</summary>
    public float normalRequestTimeout = 30f;

    /// <summary>Server the debug web builds are fetched from.</summary>
    public string webBuildServerAddress = string.Empty;

    #endregion

    #region Fields

    readonly List<gtBundleDef> softUpdateBundles = new List<gtBundleDef>();
    readonly List<gtBundleDef> softUpdateVideos = new List<gtBundleDef>();
    readonly gtRemoteConstantsManager remoteConstantManager = new gtRemoteConstantsManager();
    readonly AssetUpdater updater = new AssetUpdater();

    /// <summary>The debug panel (a canvas of its own) for joining asset groups, made when first shown.</summary>
    GameObject assetGroupPanel;

    #endregion

    #region Properties

    /// <summary>
    /// True while a network manager component exists.
    /// </summary>
    public static bool Exists()
    {
        return Instance != null;
    }

    /// <summary>
    /// The base URL of every endpoint: host and game path of the server this build uses.
    /// </summary>
    public string HostPath
    {
        get
        {
            ServerInfo server = gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Debug ? debugServer : liveServer;
            if (server == null)
            {
                return string.Empty;
            }

            return (server.hostServer ?? string.Empty) + (server.gamePath ?? string.Empty);
        }
    }

    public gtRemoteConstantsManager RemoteConstantManager
    {
        get { return remoteConstantManager; }
    }

    /// <summary>
    /// What of the soft update is still to download, and what has been loaded.
    /// </summary>
    public AssetUpdater Updater
    {
        get { return updater; }
    }

    #endregion

    #region Soft update

    /// <summary>
    /// Asks the server for the soft update (asset bundles, videos, level packs, remote constants,
    /// server time); callback gets the answer. False when the request could not be sent.
    /// </summary>
    public bool CheckForUpdates(UpdateCheckCallback callback)
    {
        gtRequest request = gtRequest.GetRequestGameObject("UpdateCheckRequest");
        request.transform.SetParent(transform);
        request.Init();
        request.Method = gtRequest.RequestMethod.Get;
        gtErrorCode err = request.SetEndpoint(UpdateCheckEndpoint);
        if (err == gtErrorCode.Success)
        {
            request.CallOnComplete = delegate(gtResponse response)
            {
                OnUpdateCheckComplete(response, callback);
            };
            err = request.Send(UpdateCheckSalt);
        }

        if (err != gtErrorCode.Success)
        {
            gtLogger.LogError("network", err, "Update check could not be sent to {0}", HostPath);
            Destroy(request.gameObject);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the update check's answer: remote constants, server time, and the app's entry
    /// (title, message, bundles, videos, level packs, level videos).
    /// </summary>
    void OnUpdateCheckComplete(gtResponse response, UpdateCheckCallback callback)
    {
        Dictionary<string, object> answer = response.StatusCode == 200 ? MiniJSON.Json.Deserialize(response.ResponseString) as Dictionary<string, object> : null;
        if (answer == null)
        {
            gtLogger.LogWarning("network", "Update check failed: {0}", response.GetStatusString());
            if (callback != null)
            {
                callback(false, 0, string.Empty, string.Empty, null);
            }
            return;
        }

        Dictionary<string, object> constants = answer.ContainsKey("constants") ? answer["constants"] as Dictionary<string, object> : null;
        if (constants != null)
        {
            foreach (KeyValuePair<string, object> constant in constants)
            {
                remoteConstantManager.Set(constant.Key, constant.Value);
            }
        }

        if (answer.ContainsKey("server_time"))
        {
            long serverTime = Convert.ToInt64(answer["server_time"]);
            gtLogger.Log("time", "Server time {0}, device time {1}", serverTime, gtTime.SecondsSince1970(false));
        }

        Dictionary<string, object> app = answer.ContainsKey("app") ? answer["app"] as Dictionary<string, object> : null;
        ReadBundles(app, "bundles", softUpdateBundles);
        ReadBundles(app, "videos", softUpdateVideos);
        updater.SetListed(softUpdateBundles, ReadBundles(app, "level_packs", new List<gtBundleDef>()), ReadBundles(app, "level_videos", new List<gtBundleDef>()));

        int numAssets = updater.NeededBundles.Count + softUpdateVideos.FindAll(video => !updater.IsVideoLoaded(video)).Count;
        if (callback != null)
        {
            callback(true, numAssets, GetString(app, "title"), GetString(app, "msg"), app);
        }
    }

    /// <summary>Number of soft-update asset bundles the last update check listed.</summary>
    public int BundleCount()
    {
        return softUpdateBundles.Count;
    }

    public gtBundleDef GetBundle(int index)
    {
        return index >= 0 && index < softUpdateBundles.Count ? softUpdateBundles[index] : null;
    }

    /// <summary>Number of soft-update videos the last update check listed.</summary>
    public int VideoCount()
    {
        return softUpdateVideos.Count;
    }

    public gtBundleDef GetVideoBundle(int index)
    {
        return index >= 0 && index < softUpdateVideos.Count ? softUpdateVideos[index] : null;
    }

    /// <summary>
    /// Shows or hides the debug panel for joining asset groups; answers what it did.
    /// </summary>
    public string ToggleAssetGroupPanel()
    {
        if (assetGroupPanel == null)
        {
            assetGroupPanel = new GameObject("AssetGroupPanel", typeof(RectTransform), typeof(Canvas));
            assetGroupPanel.transform.SetParent(transform);
        }
        else
        {
            assetGroupPanel.SetActive(!assetGroupPanel.activeSelf);
        }

        return "AssetGroupPanel " + (assetGroupPanel.activeSelf ? "enabled" : "disabled");
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Fills list with the bundles listed under key in the app's entry:
    /// [{"url", "version", "background_level", "immediate_level", "requires_restart"}].
    /// </summary>
    static List<gtBundleDef> ReadBundles(Dictionary<string, object> app, string key, List<gtBundleDef> list)
    {
        list.Clear();
        List<object> entries = app != null && app.ContainsKey(key) ? app[key] as List<object> : null;
        if (entries == null)
        {
            return list;
        }

        for (int i = 0; i < entries.Count; ++i)
        {
            Dictionary<string, object> entry = entries[i] as Dictionary<string, object>;
            if (entry == null || string.IsNullOrEmpty(GetString(entry, "url")))
            {
                gtLogger.LogWarning("softupdate", "Skipping a malformed entry of \"{0}\".", key);
                continue;
            }

            list.Add(new gtBundleDef(GetString(entry, "url"), GetInt(entry, "version"), false, GetInt(entry, "background_level"), GetInt(entry, "immediate_level"),
                entry.ContainsKey("requires_restart") && Convert.ToBoolean(entry["requires_restart"])));
        }

        return list;
    }

    static string GetString(Dictionary<string, object> node, string key)
    {
        return node != null && node.ContainsKey(key) && node[key] != null ? Convert.ToString(node[key]) : string.Empty;
    }

    static int GetInt(Dictionary<string, object> node, string key)
    {
        return node != null && node.ContainsKey(key) && node[key] != null ? Convert.ToInt32(node[key]) : 0;
    }

    /// <summary>
    /// Escapes text for use inside a URL (a group name in a query string).
    /// </summary>
    public static string EscapeURL(string text)
    {
        return WWW.EscapeURL(text ?? string.Empty);
    }

    #endregion

    /// <summary>
    /// Bookkeeping of the soft update: the bundles still needed, the level packs and level videos
    /// the update check listed (each with the player level from which it is downloaded in the
    /// background, and the level from which the game waits for it), and what has been loaded.
    /// Bundles and videos are told apart by URL and version.
    /// </summary>
    public class AssetUpdater
    {
        readonly List<gtBundleDef> neededBundles = new List<gtBundleDef>();
        readonly List<gtBundleDef> levelPacks = new List<gtBundleDef>();
        readonly List<gtBundleDef> levelVideos = new List<gtBundleDef>();
        readonly List<gtBundleDef> loadedBundles = new List<gtBundleDef>();
        readonly List<gtBundleDef> loadedVideos = new List<gtBundleDef>();

        /// <summary>
        /// Takes the update check's lists: the soft-update bundles not loaded yet are needed.
        /// </summary>
        internal void SetListed(List<gtBundleDef> bundles, List<gtBundleDef> packs, List<gtBundleDef> videos)
        {
            neededBundles.Clear();
            neededBundles.AddRange(bundles.FindAll(bundle => !loadedBundles.Exists(loaded => SameAsset(loaded, bundle))));
            levelPacks.Clear();
            levelPacks.AddRange(packs);
            levelVideos.Clear();
            levelVideos.AddRange(videos);
        }

        /// <summary>Bundles listed by the update check and not loaded yet.</summary>
        public List<gtBundleDef> NeededBundles
        {
            get { return neededBundles; }
        }

        /// <summary>The folder downloaded videos are kept in, ending in '/'.</summary>
        public string FullVideoFolderPath
        {
            get { return Application.persistentDataPath + "/videos/"; }
        }

        /// <summary>
        /// Marks a bundle as loaded; it is no longer needed.
        /// </summary>
        public void RegisterBundleLoaded(gtBundleDef bundle)
        {
            if (bundle == null)
            {
                return;
            }

            neededBundles.RemoveAll(needed => SameAsset(needed, bundle));
            if (!loadedBundles.Exists(loaded => SameAsset(loaded, bundle)))
            {
                loadedBundles.Add(bundle);
            }
        }

        /// <summary>
        /// True when the update check listed a level pack with this URL and version.
        /// </summary>
        public bool HasLevelPack(string url, int version)
        {
            return levelPacks.Exists(pack => pack.version == version && string.Equals(pack.url, url, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fills the level packs not loaded yet that a player of this level must wait for
        /// (immediate) and those to fetch in the background; true when either has any.
        /// </summary>
        public bool CheckLevelPack(int playerLevel, ref List<gtBundleDef> immediateBundles, ref List<gtBundleDef> backgroundBundles)
        {
            return SplitByLevel(levelPacks, loadedBundles, playerLevel, ref immediateBundles, ref backgroundBundles);
        }

        /// <summary>
        /// Fills the level videos not loaded yet that a player of this level fetches in the
        /// background; true when there are any.
        /// </summary>
        public bool GetBackgroundLevelVideos(int playerLevel, ref List<gtBundleDef> backgroundVideos)
        {
            List<gtBundleDef> immediate = null;
            SplitByLevel(levelVideos, loadedVideos, playerLevel, ref immediate, ref backgroundVideos);
            return backgroundVideos.Count > 0;
        }

        /// <summary>
        /// Fills the level videos not loaded yet that a player of this level must wait for; true
        /// when there are any.
        /// </summary>
        public bool GetImmediateLevelVideos(int playerLevel, ref List<gtBundleDef> immediateVideos)
        {
            List<gtBundleDef> background = null;
            SplitByLevel(levelVideos, loadedVideos, playerLevel, ref immediateVideos, ref background);
            return immediateVideos.Count > 0;
        }

        /// <summary>
        /// True for a video loaded in this run, or kept in the video folder at that version by an earlier one.
        /// </summary>
        public bool IsVideoLoaded(gtBundleDef video)
        {
            return video != null && (loadedVideos.Exists(loaded => SameAsset(loaded, video))
                || (PlayerPrefs.HasKey(VersionName(video)) && File.Exists(FullVideoFolderPath + Path.GetFileName(video.url))));
        }

        /// <summary>
        /// Stores a downloaded video in the video folder and marks it loaded; PlayerPrefs keep its version
        /// under "name$version", gtGameManager's versionName, for the next start.
        /// </summary>
        public void RegisterVideoLoaded(gtBundleDef video, byte[] bytes)
        {
            string fileName = Path.GetFileName(video.url);
            Directory.CreateDirectory(FullVideoFolderPath);
            File.WriteAllBytes(FullVideoFolderPath + fileName, bytes);
            if (!loadedVideos.Exists(loaded => SameAsset(loaded, video)))
            {
                loadedVideos.Add(video);
            }
            PlayerPrefs.SetInt(VersionName(video), 1);
            PlayerPrefs.Save();
            UpdateFileManagerWithVideo(Path.GetFileNameWithoutExtension(video.url), FullVideoFolderPath + fileName);
        }

        /// <summary>
        /// Tells the file manager where the video called name is kept.
        /// </summary>
        public void UpdateFileManagerWithVideo(string name, string fullPath)
        {
            gtFileManager.RegisterVideo(name, fullPath);
        }

        static bool SplitByLevel(List<gtBundleDef> listed, List<gtBundleDef> loaded, int playerLevel, ref List<gtBundleDef> immediate, ref List<gtBundleDef> background)
        {
            if (immediate == null)
            {
                immediate = new List<gtBundleDef>();
            }

            if (background == null)
            {
                background = new List<gtBundleDef>();
            }

            immediate.Clear();
            background.Clear();
            for (int i = 0; i < listed.Count; ++i)
            {
                gtBundleDef asset = listed[i];
                if (loaded.Exists(done => SameAsset(done, asset)))
                {
                    continue;
                }

                if (asset.immediateLevel > 0 && playerLevel >= asset.immediateLevel)
                {
                    immediate.Add(asset);
                }
                else if (playerLevel >= asset.backgroundLevel)
                {
                    background.Add(asset);
                }
            }

            return immediate.Count > 0 || background.Count > 0;
        }

        static string VersionName(gtBundleDef video)
        {
            return Path.GetFileNameWithoutExtension(video.url) + "$" + video.version;
        }

        static bool SameAsset(gtBundleDef a, gtBundleDef b)
        {
            return a.version == b.version && string.Equals(a.url, b.url, StringComparison.OrdinalIgnoreCase);
        }
    }
}
