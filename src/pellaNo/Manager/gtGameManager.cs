/*
 * Acts as the persistent singleton MonoBehaviour that boots the game and then hosts its
 * components. Awake builds an ordered list of load steps, and while IsLoading is true Update runs
 * the step at loadSequenceIndex once per frame; a step finishes by incrementing that index, so a
 * step waiting on a download, popup or callback just returns and is polled again. The steps and
 * several coroutines share mutable state, chiefly currentAssetIndex, currentAssetDownload,
 * loadingAssetBundle and hasDownloaded, so the order in which they touch it matters. Restart fades
 * the screen, destroys all components, reruns Awake and loads the load scene, with StartLoading
 * putting the sequence back at its first step. Components are kept in one list, found by type
 * through GetGtComponent, and notified of load, scene change and fade events in registration
 * order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;
using pellaNo.Web;
using pellaNo;
using pellaNo.Screen;
using pellaNo.Objects;
using pellaNo.Utilities;
using pellaNo.Math;
using pellaNo.IAP;
using pellaNo.UI;
using pellaNo.Rendering;
using pellaNo.torveLio;
using pellaNo.Manager;
using Prime31;

namespace pellaNo.Manager
{

    public class gtGameManager : MonoBehaviour, IGtEventHandler
    {
        /// <summary>
        /// Drives CheckForSoftUpdates: CheckNeeded sends a request and moves to Checking,
        /// OnUpdateCheck sets CheckSucceeded or CheckFailed, CheckSucceeded becomes Complete on the
        /// next pass, and Complete advances the load sequence. CheckFailed holds until
        /// HandleCantConnectClick sets CheckNeeded again.
        /// </summary>
        public enum AssetUpdaterState
        {
            None,
            CheckNeeded,
            Checking,
            CheckFailed,
            CheckSucceeded,
            Downloading,
            Complete,
            Count
        }

        /// <summary>
        /// Awake casts the integer returned by the native GetRenderingDevice call straight into
        /// this type, so the explicit member values must keep matching what that call returns.
        /// </summary>
        public enum GfxDeviceRenderer
        {
            OpenGL = 0,
            D3D9 = 1,
            D3D11 = 2,
            GCM = 3,
            Null = 4,
            Xenon = 6,
            OpenGLES20 = 8,
            OpenGLES30 = 11,
            GXM = 12,
            PS4 = 13,
            XboxOne = 14,
            Metal = 16,
            Count = 17
        }

        [System.NonSerialized]
        protected List<LoadSequenceStep> loadSequence = new List<LoadSequenceStep>();
        /// <summary>
        /// True from creation and after StartLoading until LoadComplete calls FinishLoading;
        /// IsLoading exposes it and Update runs load steps only while it is set.
        /// </summary>
        protected bool isGameManagerLoading = true;
        protected string loadingStatusText = "Loading...";

        /// <summary>
        /// A load step takes no arguments and signals completion only by incrementing
        /// loadSequenceIndex; otherwise DoLoading runs it again on the next frame.
        /// </summary>
        protected delegate void LoadSequenceStep();

        /// <summary>
        /// Builds the predicate for FindLastIndex; delegate equality holds when both delegates wrap
        /// the same method on the same target, so a step added twice is matched at its last
        /// position.
        /// </summary>
        protected static System.Predicate<LoadSequenceStep> CompareLoadSequenceStep(LoadSequenceStep step){
            return delegate(LoadSequenceStep compare){
                return step == compare;
            };
        }
        protected string previousSceneName = string.Empty;
        protected string currentSceneName = string.Empty;

        /// <summary>
        /// Set by CreateSingleton. Update calls Awake again whenever this is null, and OnDestroy
        /// only cleans up when it points at the object being destroyed.
        /// </summary>
        private static gtGameManager managerInstance = null;
        /// <summary>
        /// Scratch names for DownloadVideoFile: nameFull is the url's file name, nameBase the same
        /// without extension, and versionName joins nameBase and the version with '$'. For a url
        /// ending in intro.mp4 at version 3 they become intro.mp4, intro and intro$3.
        /// </summary>
        private string nameBase = string.Empty;
        private string nameFull = string.Empty;
        private string versionName = string.Empty;

        /// <summary>
        /// PlayerPrefs key where SaveLevelBundle keeps each downloaded level pack as url+version
        /// entries joined by cachedBundleSeperator, for example a+3$b+5; LoadCachedLevelBundles
        /// reads it back at the next start.
        /// </summary>
        const string cachedBundleKey = "downloaded_bundle_list";
        const string cachedBundleSeperator = "$";

        /// <summary>
        /// Index into loadSequence of the step DoLoading runs; a value outside the list makes
        /// DoLoading do nothing. StartLoading resets it to 0.
        /// </summary>
        protected int loadSequenceIndex;
        /// <summary>
        /// Keeps CheckForWebBuild from starting a second FetchWebBuildAssetBundles while one is in
        /// flight; StartLoading clears it.
        /// </summary>
        protected bool checkingForWebBuilds = false;
        protected bool checkingVersion = false;
        /// <summary>
        /// Set while a bundle, level pack or video download is in progress; steps check it to wait
        /// rather than start another download, and several also check it before advancing.
        /// </summary>
        protected bool loadingAssetBundle = false;
        // this is for downloading from the apk, which opens it as a WWW file at the beginning of the path
        protected bool loadingAPKBundle = false;
        /// <summary>
        /// Recorded by PreSceneChange when logLoadTimes is on; PostSceneChange and Update report
        /// elapsed real time and frames from these.
        /// </summary>
        protected float sceneChangeStartTime;
        protected int sceneChangeStartFrame;
        /// <summary>
        /// Prevents LoadSaveData from issuing a second Load while one is pending;
        /// OnLoadSaveDataDone clears it.
        /// </summary>
        protected bool loadingSaveData = false;

        /// <summary>
        /// Starts with an empty handler, so HandledGameEvent can invoke it without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event gtQuestDataManager.QuestEventCallback OnGameEvent = delegate(QuestEventData args) { };

        /// <summary>
        /// Null until some instance's Awake has run CreateSingleton successfully.
        /// </summary>
        public static gtGameManager Instance {
            get { return managerInstance; }
        }

        /// <summary>
        /// Order matters: LoadStart sets the updater state CheckForSoftUpdates reads, save data
        /// loads before game components are created and initialized, and the level pack and video
        /// steps come after those and read player_level through GetGtComponent.
        /// CheckForGameManagerUpdate follows the downloads because it restarts when they set
        /// hasDownloaded, and LoadComplete is last since it ends loading instead of advancing. An
        /// override can call this and splice extra steps in with AddToLoadSequenceAfter or
        /// AddToLoadSequenceBefore.
        /// </summary>
        protected virtual void DefineLoadSequence()
        {
            loadSequence.Clear();
            AddToLoadSequence(LoadStart);
            AddToLoadSequence(JoinDefaultAssetGroup);
            AddToLoadSequence(CheckForSoftUpdates);
            AddToLoadSequence(CheckDeviceSupport);
            AddToLoadSequence(CheckVersion);
            AddToLoadSequence(DownloadSoftUpdateBundles);
            AddToLoadSequence(DownloadSoftUpdateVideos);
            AddToLoadSequence(LoadCachedLevelBundles);
            AddToLoadSequence(CheckForWebBuild);
            AddToLoadSequence(LoadSaveData);
            AddToLoadSequence(LoadGameComponents);
            AddToLoadSequence(LoadInitComponents);
            AddToLoadSequence(DownloadLevelBundles);
            AddToLoadSequence(DownloadLevelVideos);
            AddToLoadSequence(CheckForGameManagerUpdate);
            AddToLoadSequence(LoadCachedFlashScenes);
            AddToLoadSequence(LoadComplete);
        }

        /// <summary>
        /// Runs the current step once per call; Update calls this every frame while IsLoading. A
        /// step that returns without incrementing loadSequenceIndex is simply polled again, which
        /// is how every wait on a download or callback works.
        /// </summary>
        protected virtual void DoLoading()
        {
            if (loadSequenceIndex >= 0 && loadSequenceIndex < loadSequence.Count)
            {
                loadSequence[loadSequenceIndex]();
            }
        }

        /// <summary>
        /// Holds the sequence on this step while UnsupportedDevicePopupActive is set;
        /// HandleUnsupportedDeviceClick clears it.
        /// </summary>
        protected virtual void CheckDeviceSupport()
        {
            if(UnsupportedDevicePopupActive)
            {
                return;
            }

            ++loadSequenceIndex;
        }

        /// <summary>
        /// Seeds the random generator and assigns the A/B group before any other step, and sets
        /// assetUpdaterState to CheckNeeded so CheckForSoftUpdates sends a fresh request.
        /// </summary>
        protected virtual void LoadStart()
        {
            loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];
            assetUpdaterState = AssetUpdaterState.CheckNeeded;
            gtHelpers.Random_Seed();
            SetAbGroup();
            ++loadSequenceIndex;
        }

        /// <summary>
        /// Starts one asynchronous check and then returns on each later frame while
        /// isCheckingVersion is set. OnVersionCheckCompleted advances only for NotFound or
        /// UpToDate; for OutOfDate or Unsupported it just clears the flag, so the next frame issues
        /// another check and the sequence stays on this step.
        /// </summary>
        protected virtual void CheckVersion()
        {
            if(!isCheckingVersion)
            {
                gtGameVersionCheck versionCheck = new gtGameVersionCheck();
                versionCheck.Check(gtApplication.GetAppVersion(), OnVersionCheckCompleted);
                isCheckingVersion = true;
            }
        }

        protected void OnVersionCheckCompleted(string currentVersion, gtGameVersionCheck.VersionStatus status)
        {
            versionStatus = status;
            PrintVersionCheck(currentVersion, status);

            if(status == gtGameVersionCheck.VersionStatus.NotFound || status == gtGameVersionCheck.VersionStatus.UpToDate)
            {
                ++loadSequenceIndex;
            }

            isCheckingVersion = false;
        }

        /// <summary>
        /// Logs the build version next to the reported live version; NotFound still lets loading
        /// proceed, and OutOfDate is the only status logged as a warning.
        /// </summary>
        public void PrintVersionCheck(string currentVersion, gtGameVersionCheck.VersionStatus status)
        {
            string buildVersion = gtApplication.GetAppVersion();
            switch (status)
            {
                case gtGameVersionCheck.VersionStatus.NotFound:
                    gtLogger.LogError("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Not Found! Proceeding...", buildVersion, currentVersion);
                    break;
                case gtGameVersionCheck.VersionStatus.Unsupported:
                    gtLogger.LogError("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Unsupported!", buildVersion, currentVersion);
                    break;
                case gtGameVersionCheck.VersionStatus.OutOfDate:
                    gtLogger.LogWarning("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Out of Date!", buildVersion, currentVersion);
                    break;
                case gtGameVersionCheck.VersionStatus.UpToDate:
                    gtLogger.LogSuccess("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Up to Date!", buildVersion, currentVersion);
                    break;
                default:
                    gtLogger.LogError("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Unknown Code!", buildVersion, currentVersion);
                    break;
            }
        }

        /// <summary>
        /// Advances at once without sending any request.
        /// </summary>
        protected void JoinDefaultAssetGroup()
        {
            ++loadSequenceIndex;
        }

        /// <summary>
        /// Advances the sequence whether or not the join succeeded; a failure is only logged.
        /// </summary>
        protected void OnJoinDefaultAssetGroupComplete(bool success)
        {
            gtLogger.LogSuccess("Default asset group joined!");
            if (!success)
            {
                gtLogger.LogError("Failed at joining default asset group!");
            }
            isJoiningAssetGroup = false;
            ++loadSequenceIndex;
        }

        /// <summary>
        /// Calls OnPostLoadInit on the Crittercism component first and then on each registered
        /// component in registration order, after save data and game components are in place.
        /// </summary>
        protected virtual void LoadInitComponents()
        {
            if (Crittercism != null)
            {
                Crittercism.OnPostLoadInit();
            }

            for (int i = 0; i < componentList.Count; ++i)
            {
                componentList[i].OnPostLoadInit();
            }

            ++loadSequenceIndex;
        }

        /// <summary>
        /// Ends loading by calling FinishLoading rather than incrementing loadSequenceIndex, so
        /// Update stops calling DoLoading. An empty defaultSceneName falls back to the scene
        /// manager's default scene, and the FPS HUD is created once and only in the editor or a
        /// debug build.
        /// </summary>
        protected virtual void LoadComplete()
        {
            gtChatDataManager.Instance.Init();
            if (string.IsNullOrEmpty(defaultSceneName))
            {
                defaultSceneName = Instance.GetGtComponent<gtSceneManager>().GetDefaultScene().UniqueId;
            }

            if (fpsHUD == null && fpsHUDPrefab != null && Application.isPlaying)
            {
                if (Application.isEditor || gtApplication.IsDebugBuild())
                {
                    fpsHUD = GameObject.Instantiate(fpsHUDPrefab) as gtFPSHUD;
                }
            }

            InitLinkData();
            FinishLoading();
        }

        /// <summary>
        /// Forcing CheckNeeded makes CheckForSoftUpdates send a new request even after an earlier
        /// check completed. Outside loading the index increments it performs have no effect,
        /// because StartLoading resets the index before the next load.
        /// </summary>
        public void CheckSoftUpdates()
        {
            assetUpdaterState = AssetUpdaterState.CheckNeeded;
            CheckForSoftUpdates();
        }

        /// <summary>
        /// Advances at once without a network manager or with networking disabled. Otherwise it is
        /// a polled state machine: one pass sends the request, the callback sets CheckSucceeded,
        /// the next pass sets Complete and the pass after that restores the loading text and
        /// advances.
        /// </summary>
        protected virtual void CheckForSoftUpdates()
        {
            if (gtNetworkManager.Exists() == false || Instance.disableNetwork)
            {
                ++loadSequenceIndex;
                return;
            }

            loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_connect_text"];
            switch (assetUpdaterState)
            {
                case AssetUpdaterState.CheckNeeded:
                    // When the network manager refuses the request the state stays CheckNeeded, so
                    // the request is tried again on the next pass.
                    if (gtNetworkManager.Instance.CheckForUpdates(OnUpdateCheck))
                    {
                        // Stays set until OnUpdateCheck reaches OnServerTimeSyncComplete, which
                        // clears it.
                        syncingTimeWithServer = true;
                        assetUpdaterState = AssetUpdaterState.Checking;
                    } else {
                        gtLogger.Log("managers", "Couldn't connect to server...");
                    }
                    break;
                case AssetUpdaterState.CheckSucceeded:
                    assetUpdaterState = AssetUpdaterState.Complete;
                    break;
                case AssetUpdaterState.Complete:
                    loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];
                    ++loadSequenceIndex;
                    break;
                case AssetUpdaterState.Checking:
                    break;
                // Waits here until the Can't Connect alert's HandleCantConnectClick resets the
                // state to CheckNeeded.
                case AssetUpdaterState.CheckFailed:
                    break;
                case AssetUpdaterState.None:
                default:
                    ++loadSequenceIndex;
                    break;
            }
        }

        /// <summary>
        /// Polled step that fetches the network manager's bundle list one entry per pass through
        /// currentAssetIndex and resets that index to 0 once every entry is handled. Each bundle is
        /// tried from the streaming assets copy and from its url in turn, and the step pauses
        /// entirely while the Can't Connect popup is up.
        /// </summary>
        protected virtual void DownloadSoftUpdateBundles()
        {
            // Debug builds with ignoreAssetBundles skip every soft update bundle; the timer is
            // updated when moving on, as in the other download steps.
            if (gtNetworkManager.Exists() == false || (gtApplication.IsDebugBuild() == true && ignoreAssetBundles == true))
            {
                ++loadSequenceIndex;
                gtTimer.Update();
                return;
            }

            if(CantConnectPopupActive)
            {
                return;
            }

            if (!loadingAssetBundle)
            {
                // If necessary bundles are done loading, continue
                if (currentAssetIndex >= gtNetworkManager.Instance.BundleCount())
                {
                    ++loadSequenceIndex;
                    currentAssetIndex = 0;
                    gtTimer.Update();
                }
                // If a bundle needs loading, load it
                else if (currentAssetDownload == null)
                {
                    // Get the current bundle we need to load
                    currentBundleDef = gtNetworkManager.Instance.GetBundle(currentAssetIndex);
                    // A missing definition is skipped rather than retried.
                    if (currentBundleDef == null)
                    {
                        ++currentAssetIndex;
                        loadingAssetBundle = false;
                        return;
                    }

                    // If loaded, continue
                    if (gtAssetBundleManager.HasBundle(currentBundleDef.url, currentBundleDef.version))
                    {
                        ++currentAssetIndex;
                        loadingAssetBundle = false;
                        gtNetworkManager.Instance.Updater.RegisterBundleLoaded(currentBundleDef);
                    }
                    // If not loaded, load it!
                    else
                    {
                        // The cache check only picks the status text; both cases go through
                        // LoadFromCacheOrDownload, which serves a cached copy of that url and
                        // version when Unity has one.
                        bool isCached = Caching.IsVersionCached(currentBundleDef.url, currentBundleDef.version);
                        if (!isCached)
                        {
                            loadingStatusText = string.Format(gtScriptableObject<gtStringManager>.Instance["gt_download_text"], currentAssetIndex + 1, gtNetworkManager.Instance.BundleCount());
                        }
                        else
                        {
                            loadingStatusText = string.Format("Loading Cached Bundle {0} of {1}", currentAssetIndex + 1, gtNetworkManager.Instance.BundleCount());
                        }

                        AssetDownloading = true;
                        loadingAssetBundle = true;
                        // loadingAPKBundle alternates on each attempt for the same bundle. It
                        // starts false for a new bundle, so the first attempt flips it to true and
                        // reads the streaming assets copy; if that yields no bundle the index
                        // stays, the next pass flips it to false and tries the url, and a further
                        // failure flips it back to the streaming assets copy.
                        loadingAPKBundle = !loadingAPKBundle;
                        if (loadingAPKBundle)
                        {
                            currentAssetDownload = WWW.LoadFromCacheOrDownload(GetStreamingAssetsBundlePath(currentBundleDef.url), currentBundleDef.version);
                        }
                        else
                        {
                            currentAssetDownload = WWW.LoadFromCacheOrDownload(currentBundleDef.url, currentBundleDef.version);
                        } 
                    }
                }
            }
            else // isDownloading == true
            {
                // If the request object is gone while the flag is still set, the entry is skipped
                // and both flags cleared.
                if (currentAssetDownload == null)
                {
                    loadingAssetBundle = false;
                    loadingAPKBundle = false;
                    ++currentAssetIndex;
                    return;
                }
                else if (currentAssetDownload.isDone)
                {
                    AssetDownloading = false;
                    // A finished request without an assetBundle counts as a failure;
                    // currentAssetIndex is left unchanged so the same bundle is attempted again on
                    // the next pass.
                    if (currentAssetDownload.assetBundle == null)
                    {
                        // Errors from the streaming assets attempt are only logged;
                        // OnAssetBundleDownloadError also ignores them while loadingAPKBundle is
                        // set.
                        if (loadingAPKBundle)
                        {
                            gtLogger.LogError("softupdate", string.Format("Failed to load assetBundle for {0} from the APK, trying the web.", currentBundleDef.url));        
                        }
                        else if (!string.IsNullOrEmpty(currentAssetDownload.error))
                        {
                            if (currentBundleDef != null)
                            {
                                gtLogger.LogError(
                                    "softupdate",
                                    "Failed to load asset bundle, url: {0}, error: {1}",
                                    currentBundleDef.url,
                                    currentAssetDownload.error);
                            }

                            OnAssetBundleDownloadError(currentAssetDownload.error);
                        }
                    }
                    else
                    {
                        // Clearing loadingAPKBundle on success means the next bundle again starts
                        // with its streaming assets copy.
                        loadingAPKBundle = false;
                        gtNetworkManager.Instance.Updater.RegisterBundleLoaded(currentBundleDef);
                        gtAssetBundleManager.AddBundle(currentBundleDef, currentAssetDownload.assetBundle);
                        // load next bundle on next update
                        ++currentAssetIndex;
                    }

                    // Every finished request, good or bad, is disposed and the current references
                    // cleared, which the next pass reads as ready to start another.
                    loadingAssetBundle = false;
                    currentAssetDownload.Dispose();
                    currentBundleDef = null;
                    currentAssetDownload = null;
                }
            }
        }

        /// <summary>
        /// Advances one video download by one step per call and is shared by the soft update,
        /// immediate and background video paths through currentAssetDownload, currentVideoDownload,
        /// loadingAssetBundle and currentAssetIndex. A first call either registers an existing file
        /// or starts a WWW request; later calls wait for it, store the bytes through the updater
        /// and advance the index. A failed download leaves the index, so the same video is
        /// requested again.
        /// </summary>
        protected virtual void DownloadVideoFile(gtBundleDef video, int currentIndex, int videoCount)
        {
            if (video == null)
            {
                return;
            }

            loadingStatusText = string.Format("Loading {0} of {1} Videos", currentIndex + 1, videoCount);
            // Are we actually downloading something yet?
            if (currentAssetDownload == null)
            {
                currentVideoDownload = video;

                if (!string.IsNullOrEmpty(currentVideoDownload.url))
                {
                    nameFull = Path.GetFileName(currentVideoDownload.url);
                    nameBase = Path.GetFileNameWithoutExtension(currentVideoDownload.url);
                    versionName = nameBase + "$" + currentVideoDownload.version.ToString();
                }

                // Returns without advancing when no name could be derived, so the caller sees the
                // same index on its next call.
                if (string.IsNullOrEmpty(versionName) || versionName == "$")
                {
                    gtLogger.LogError("softupdate", "Something failed and versionName for a video is empty. Abort!");
                    return;
                }
                
                bool doesVideoCacheExist = false;
                
                // doesVideoCacheExist is true exactly when the updater reports the video as not
                // loaded, which routes it to the download branch below; a loaded video goes to the
                // registering branch.
                if (!gtNetworkManager.Instance.Updater.IsVideoLoaded(currentVideoDownload)) 
                {
                    doesVideoCacheExist = true;
                }
                
                // We actually have this, just register and go on
                // Otherwise download it
                if (!doesVideoCacheExist)
                {
                    // The path is the updater's FullVideoFolderPath with the file name appended
                    // directly, without a separator in between.
                    gtNetworkManager.Instance.Updater.UpdateFileManagerWithVideo(nameBase, gtNetworkManager.Instance.Updater.FullVideoFolderPath + nameFull);
                    nameBase = string.Empty;
                    loadingAssetBundle = false;
                    ++currentAssetIndex;
                }
                else if ((currentVideoDownload != null) && !string.IsNullOrEmpty(currentVideoDownload.url))
                {
                    // The plain WWW request yields the raw file bytes, which RegisterVideoLoaded
                    // receives once it finishes.
                    currentAssetDownload = new WWW(currentVideoDownload.url);
                    loadingAssetBundle = true;
                    gtLogger.Log("softupdate", "Downloading video from {0}", currentVideoDownload.url);
                }
                else
                {
                    gtLogger.LogError("SoftUpdate", "Unable to download a video file because currentVideoDownload is null or url is null!");
                }
            }
                // We have an asset which is currently downloading
            else
            {
                if (currentAssetDownload == null)
                {
                    nameBase = string.Empty;
                    nameFull = string.Empty;
                    versionName = string.Empty;
                    loadingAssetBundle = false;
                    ++currentAssetIndex;
                    return;
                }
                else if(currentAssetDownload.isDone)
                {
                    // Success stores the bytes and moves on; an error goes to
                    // OnAssetBundleDownloadError and keeps the index so the video is requested
                    // again.
                    if (string.IsNullOrEmpty(currentAssetDownload.error))
                    {
                        gtNetworkManager.Instance.Updater.RegisterVideoLoaded(currentVideoDownload, currentAssetDownload.bytes);
                        ++currentAssetIndex;
                    }
                    else
                    {
                        gtLogger.LogError("softupdate", "Failed to download video, url: {0}, error: {1}", currentVideoDownload.url, currentAssetDownload.error);
                        OnAssetBundleDownloadError(currentAssetDownload.error);
                    }
                    currentAssetDownload.Dispose();
                    loadingAssetBundle = false;
                    currentVideoDownload = null;
                    currentAssetDownload = null;
                }
            }
        }

        /// <summary>
        /// Calls DownloadVideoFile each frame for the entry at currentAssetIndex and advances only
        /// when no download is in flight and the index has passed the video count, resetting the
        /// index to 0 for the next step.
        /// </summary>
        protected virtual void DownloadSoftUpdateVideos()
        {
            if (gtNetworkManager.Exists() == false || (gtApplication.IsDebugBuild() == true && ignoreAssetBundles == true))
            {
                ++loadSequenceIndex;
                gtTimer.Update();
                return;
            }

            DownloadVideoFile(gtNetworkManager.Instance.GetVideoBundle(currentAssetIndex), currentAssetIndex, gtNetworkManager.Instance.VideoCount());
            if (!loadingAssetBundle && currentAssetIndex >= gtNetworkManager.Instance.VideoCount())
            {
                currentAssetIndex = 0;
                ++loadSequenceIndex;
                gtTimer.Update();
            }
        }

        /// <summary>
        /// Unsubscribes itself and clears CantConnectPopupActive, which releases the download step
        /// and the level pack coroutines that wait on that flag.
        /// </summary>
        void HandleAssetDownloadFailedClick(string buttonTitle)
        {
            EtceteraManager.alertButtonClickedEvent -= HandleAssetDownloadFailedClick;
            CantConnectPopupActive = false;
        }

        /// <summary>
        /// Shows the Can't Connect alert only for errors whose text contains offline or hostname,
        /// and never during a streaming assets attempt or while the alert is already up. The alert
        /// is given this object's name and HandleAssetDownloadFailedClick as the method to call
        /// back.
        /// </summary>
        private void OnAssetBundleDownloadError(string error)
        {
            if(loadingAPKBundle)
            {
                return;
            }

            if(CantConnectPopupActive)
            {
                return;
            }

            if (error.Contains("offline") || error.Contains("hostname"))
            {
                string[] buttonTitles = new string[] { "Try Again" };
                AJavaTools.UI.ShowAlert(gameObject.name, "HandleAssetDownloadFailedClick", "Can't Connect", "We can't connect to the network. Please check your network connection and try again.", buttonTitles[0], string.Empty, string.Empty);
                CantConnectPopupActive = true;
            }
        }

        /// <summary>
        /// On success adds the bundle, registers it with the updater and advances
        /// currentAssetIndex; with success false it returns at once, so failure paths keep their
        /// index.
        /// </summary>
        private void OnAssetBundleDownloadComplete(gtBundleDef bundleDef, AssetBundle bundle, bool success = true)
        {
            if (!success)
                return;

            gtAssetBundleManager.AddBundle(bundleDef, bundle);
            gtNetworkManager.Instance.Updater.RegisterBundleLoaded(bundleDef);
            ++currentAssetIndex;
        }

        /// <summary>
        /// Appends url+version to the saved list without looking for an existing entry, so a pack
        /// saved twice appears twice and LoadCachedLevelBundles skips the second copy once the
        /// first is loaded. Example: a saved list a+3 plus bundle b at version 5 becomes a+3$b+5.
        /// </summary>
        private void SaveLevelBundle(gtBundleDef bundle)
        {
            string cachedBundleList = PlayerPrefs.GetString(cachedBundleKey);
            if (!string.IsNullOrEmpty(cachedBundleList))
            {
                PlayerPrefs.SetString(cachedBundleKey, cachedBundleList + cachedBundleSeperator + bundle.url + '+' + bundle.version);
            }
            else
            {
                PlayerPrefs.SetString(cachedBundleKey, bundle.url + '+' + bundle.version);
            }
            PlayerPrefs.Save();
        }

        // Loads the cached Level Bundles that were downloaded in previous game sessions
        private void LoadCachedLevelBundles()
        {
            // The first pass only splits the saved list and resets currentAssetIndex; later passes
            // handle one entry each, loading a bundle only when the updater still needs it,
            // matched by exact version and case-insensitive url, or when HasLevelPack reports it.
            // cachedBundles returns to null at the end, so a later run parses the list afresh.
            if (cachedBundles == null)
            {
                string cachedBundleList = PlayerPrefs.GetString(cachedBundleKey);

                if (string.IsNullOrEmpty(cachedBundleList))
                {
                    ++loadSequenceIndex;
                    gtTimer.Update();
                    return;
                }

                cachedBundles = cachedBundleList.Split(cachedBundleSeperator.ToCharArray());
                currentAssetIndex = 0;
            }
            else
            {
                if (currentAssetDownload == null) // We need to download the next one
                {
                    if (currentAssetIndex >= cachedBundles.Length)
                    {
                        cachedBundles = null;
                        ++loadSequenceIndex;
                        gtTimer.Update();
                        return;
                    }

                    // An entry must split into exactly two parts on '+', so a url containing '+'
                    // is skipped; Convert.ToInt32 throws FormatException when the version part is
                    // not a whole number.
                    string[] split = cachedBundles[currentAssetIndex].Split('+');
                    if (split.Length != 2)
                    {
                        ++currentAssetIndex;
                        return;
                    }
                    loadingStatusText = "Loading Cached Data...";
                    string url = split[0];
                    int version = Convert.ToInt32(split[1]);

                    bool bundleNeeded = false;

                    List<gtBundleDef> neededBundles = gtNetworkManager.Instance.Updater.NeededBundles;
                    for (int i = 0; i < neededBundles.Count; ++i)
                    {
                        if (neededBundles[i].version == version && neededBundles[i].url.Equals(url, StringComparison.OrdinalIgnoreCase))
                        {
                            bundleNeeded = true;
                            break;
                        }
                    }
                    // HasLevelPack is consulted only when the needed list had no match.
                    bundleNeeded = bundleNeeded ? bundleNeeded : gtNetworkManager.Instance.Updater.HasLevelPack(url, version);

                    // Unneeded or already loaded bundles are still registered as loaded with the
                    // updater before being skipped.
                    if (!bundleNeeded || gtAssetBundleManager.HasBundle(url, version))
                    {
                        gtLogger.Log("softupdate", string.Format("Cached level Bundle {0} - {1} not needed or already loaded", url, version));
                        gtNetworkManager.Instance.Updater.RegisterBundleLoaded(new gtBundleDef(url, version, false));
                        ++currentAssetIndex;
                    }
                    else
                    {
                        currentBundleDef = new gtBundleDef(url, version, false);
                        currentAssetDownload = WWW.LoadFromCacheOrDownload(url, version);
                    }
                }
                else if (currentAssetDownload.isDone)
                {
                    AssetBundle cachedBundle = currentAssetDownload.assetBundle;
                    // A failed cached load is logged and skipped, not retried.
                    if (currentBundleDef != null && cachedBundle != null)
                    {
                        gtLogger.LogSuccess("softupdate", string.Format("Loaded cached level bundle {0} - {1}", currentBundleDef.url, currentBundleDef.version));
                        OnAssetBundleDownloadComplete(currentBundleDef, cachedBundle, true);
                    }
                    else
                    {
                        gtLogger.LogError("softupdate", "Failed to load a cached level bundle, error: {0}", currentAssetDownload.error);
                        ++currentAssetIndex;
                    }
                    currentAssetDownload.Dispose();
                    currentAssetDownload = null;
                    currentBundleDef = null;
                }
            }
        }

        /// <summary>
        /// Downloads background level packs one at a time, starting a new coroutine for each next
        /// index rather than looping. A failed pack keeps its index and is requested again by the
        /// next coroutine, which first waits while the Can't Connect popup is up. hasDownloaded is
        /// set only for packs marked requiresRestart, and nothing here restarts the game.
        /// </summary>
        private IEnumerator DownloadLevelPackInBackground(int assetIndex)
        {
            if (assetIndex >= backgroundLevelBundles.Count)
            {
                loadingAssetBundle = false;
                yield break;
            }

            while(CantConnectPopupActive)
            {
                yield return null;
            }

            gtBundleDef bundleDef = backgroundLevelBundles[assetIndex];
            // Null entries and packs already held are skipped without a request.
            if (bundleDef == null || gtAssetBundleManager.HasBundle(bundleDef.url, bundleDef.version))
            {
                StartCoroutine(DownloadLevelPackInBackground(assetIndex + 1));
                yield break;
            }

            WWW asset = WWW.LoadFromCacheOrDownload(bundleDef.url, bundleDef.version);
            gtLogger.Log("softupdate", "Downloading {0} background level pack", bundleDef.url);
            // Yielding the WWW suspends the coroutine until the request finishes.
            yield return asset;
            if (asset.isDone)
            {
                if (!string.IsNullOrEmpty(asset.error))
                {
                    gtLogger.LogError(
                        "softupdate",
                        "Failed to fetch background level pack, url: {0}, error: {1}",
                        bundleDef.url,
                        asset.error);

                    OnAssetBundleDownloadComplete(bundleDef, null, false);
                    OnAssetBundleDownloadError(asset.error);
                }
                else
                {
                    // A successful pack is saved to PlayerPrefs so LoadCachedLevelBundles can load
                    // it from the cache at the next start.
                    SaveLevelBundle(bundleDef);
                    gtAssetBundleManager.AddBundle(bundleDef, asset.assetBundle);
                    gtNetworkManager.Instance.Updater.RegisterBundleLoaded(bundleDef);

                    if (bundleDef.requiresRestart == true)
                    {
                        hasDownloaded = true;
                    }

                    ++assetIndex;
                }

                asset.Dispose();

                StartCoroutine(DownloadLevelPackInBackground(assetIndex));
            }
        }

        /// <summary>
        /// Returns false when nothing has been downloaded. Otherwise it optionally cancels any
        /// pending save and forces a new one, restarts at once when not loading, and returns true
        /// either way, which callers use to skip starting background downloads.
        /// </summary>
        private bool MustRestartGameForDownload(bool forceSave)
        {
            if (!hasDownloaded)
            {
                return false;
            }

            if (forceSave)
            {
                gtSaveGameManager saveMgr = this.GetGtComponent<gtSaveGameManager>();
                if (saveMgr)
                {
                    saveMgr.CancelSave(true);
                    saveMgr.TriggerSave(true, true, true);
                }
            }

            // During loading, no restart happens here. CheckForGameManagerUpdate is the step that
            // restarts when hasDownloaded is set, so the flag is kept for it.
            if (!IsLoading)
            {
                Restart(true);
                hasDownloaded = false;
            }

            return true;
        }

        /// <summary>
        /// The blocking counterpart of the background chain: loadingAssetBundle stays set so
        /// DownloadLevelBundles waits, the status text shows progress, and each success sets
        /// hasDownloaded. Past the last index it advances the load sequence, forces a save, and
        /// starts the background chain only when MustRestartGameForDownload found nothing
        /// downloaded; otherwise CheckForGameManagerUpdate restarts later.
        /// </summary>
        private IEnumerator PrepareNextImmediateLevelPack(int assetIndex)
        {
            if (assetIndex >= immediateLevelBundles.Count)
            {
                loadingAssetBundle = false;
                ++loadSequenceIndex;
                gtTimer.Update();

                if (!MustRestartGameForDownload(true))
                {
                    if (backgroundLevelBundles.Count > 0)
                    {
                        StartCoroutine(DownloadLevelPackInBackground(0));
                    }
                }

                yield break;
            }

            while(CantConnectPopupActive)
            {
                yield return null;
            }

            loadingAssetBundle = true;

            gtBundleDef bundleDef = immediateLevelBundles[assetIndex];
            if (bundleDef == null || gtAssetBundleManager.HasBundle(bundleDef.url, bundleDef.version))
            {
                StartCoroutine(PrepareNextImmediateLevelPack(assetIndex + 1));
                yield break;
            }

            loadingStatusText = string.Format("Loading {0} of {1} Dynamic Data", assetIndex + 1, immediateLevelBundles.Count);

            WWW asset = WWW.LoadFromCacheOrDownload(bundleDef.url, bundleDef.version);
            gtLogger.Log("softupdate", "Downloading {0} immediate level pack", bundleDef.url);
            yield return asset;
            if (asset.isDone)
            {
                if (!string.IsNullOrEmpty(asset.error))
                {
                    gtLogger.LogError(
                        "softupdate",
                        "Failed to fetch level pack, url: {0}, error: {1}",
                        bundleDef.url,
                        asset.error);

                    OnAssetBundleDownloadComplete(bundleDef, null, false);
                    OnAssetBundleDownloadError(asset.error);
                }
                else
                {
                    SaveLevelBundle(bundleDef);
                    OnAssetBundleDownloadComplete(bundleDef, asset.assetBundle);
                    hasDownloaded = true;

                    ++assetIndex;
                }

                asset.Dispose();

                StartCoroutine(PrepareNextImmediateLevelPack(assetIndex));
            }
        }

        /// <summary>
        /// Asks the updater which level packs the current player_level needs, split into immediate
        /// and background lists. Outside loading, needed immediate packs set hasDownloaded and
        /// restart so they are fetched during the next load; during loading they run in
        /// PrepareNextImmediateLevelPack, which advances the sequence itself, while background
        /// packs alone start in a coroutine and the sequence moves on at once.
        /// </summary>
        public virtual void DownloadLevelBundles()
        {
            if (gtNetworkManager.Exists() == false || (gtApplication.IsDebugBuild() == true && Instance.disableNetwork == true))
            {
                ++loadSequenceIndex;
                gtTimer.Update();
                return;
            }

            // Returns while an immediate pack chain holds loadingAssetBundle, so the lists are not
            // cleared under it.
            if (loadingAssetBundle)
            {
                return;
            }

            int playerLevel = Instance.GetGtComponent<gtVariableTable>().GetValue("player_level");

            immediateLevelBundles.Clear();
            backgroundLevelBundles.Clear();

            if (gtNetworkManager.Instance.Updater.CheckLevelPack(playerLevel, ref immediateLevelBundles, ref backgroundLevelBundles))
            {
                if (!IsLoading && immediateLevelBundles.Count > 0)
                {
                    hasDownloaded = true;
                    MustRestartGameForDownload(true);
                }
                else
                {
                    if (immediateLevelBundles.Count > 0)
                    {
                        // StartCoroutine runs the coroutine up to its first yield at once, so
                        // loadingAssetBundle is normally already set before this step is polled
                        // again.
                        StartCoroutine(PrepareNextImmediateLevelPack(0));
                    }
                    else
                    {
                        StartCoroutine(DownloadLevelPackInBackground(0));

                        ++loadSequenceIndex;
                        gtTimer.Update();
                    }
                }
            }
            else
            {
                ++loadSequenceIndex;
                gtTimer.Update();
            }
        }

        /// <summary>
        /// Fetches the background video list once after each reset of hasBackgroundLevelVideos,
        /// then each frame either registers a video that is already loaded or advances its download
        /// through DownloadVideoFile. It uses the shared currentAssetIndex and currentAssetDownload
        /// and resets the index and loadingAssetBundle when the list is done.
        /// </summary>
        private IEnumerator DownloadBackgroundVideos()
        {
            int playerLevel = Instance.GetGtComponent<gtVariableTable>().GetValue("player_level");

            if (!hasBackgroundLevelVideos)
            {
                backgroundLevelVideos.Clear();
                // When the updater returns false the list stays empty, and the loop below ends on
                // its first pass because the count is zero.
                if (gtNetworkManager.Instance.Updater.GetBackgroundLevelVideos(playerLevel, ref backgroundLevelVideos))
                {
                    currentAssetIndex = 0;
                    hasBackgroundLevelVideos = true;
                    yield return null;
                }
            }

            while (true)
            {
                if (currentAssetIndex >= backgroundLevelVideos.Count)
                {
                    gtLogger.Log("softupdate", "Finished downloading {0} background level videos", currentAssetIndex);
                    currentAssetIndex = 0;
                    loadingAssetBundle = false;
                    yield break;
                }

                gtBundleDef def = backgroundLevelVideos[currentAssetIndex];
                
                if (!gtNetworkManager.Instance.Updater.IsVideoLoaded(def)) 
                {
                    DownloadVideoFile(def, currentAssetIndex, backgroundLevelVideos.Count);
                }
                else
                {
                    // A video kept from an earlier start is registered, so it plays from its file.
                    gtNetworkManager.Instance.Updater.UpdateFileManagerWithVideo(Path.GetFileNameWithoutExtension(def.url), gtNetworkManager.Instance.Updater.FullVideoFolderPath + Path.GetFileName(def.url));
                    ++currentAssetIndex;
                }
                yield return null;

            }
        }

        /// <summary>
        /// Clears hasImmediateLevelVideos so the next DownloadLevelVideos call queries the
        /// immediate list for the new player level.
        /// </summary>
        public void PrepareImmediateVideosForLevelup()
        {
            hasImmediateLevelVideos = false;
        }

        /// <summary>
        /// The first call after a reset fetches immediate videos for player_level; outside loading,
        /// any not yet loaded set hasDownloaded and trigger a restart so they are fetched during
        /// loading. Later calls step through the list with DownloadVideoFile and, when all are
        /// handled, advance the sequence and start the background video coroutine with a fresh
        /// list.
        /// </summary>
        public virtual void DownloadLevelVideos()
        {
            if (gtNetworkManager.Exists() == false || (gtApplication.IsDebugBuild() == true && Instance.disableNetwork == true))
            {
                ++loadSequenceIndex;
                gtTimer.Update();
                return;
            }

            int playerLevel = Instance.GetGtComponent<gtVariableTable>().GetValue("player_level");

            if (!hasImmediateLevelVideos)
            {
                bool hasImmediateVideo = false;

                immediateLevelVideos.Clear();

                if (gtNetworkManager.Instance.Updater.GetImmediateLevelVideos(playerLevel, ref immediateLevelVideos)
                    && !IsLoading)
                {
                    for (int i = 0; i < immediateLevelVideos.Count; ++i)
                    {
                        gtBundleDef def = immediateLevelVideos[i];
                        if (!gtNetworkManager.Instance.Updater.IsVideoLoaded(def))
                        {
                            hasImmediateVideo = true;
                        }
                    }

                    if (hasImmediateVideo)
                    {
                        hasDownloaded = true;
                        MustRestartGameForDownload(true);
                        return;
                    }
                }

                currentAssetIndex = 0;
                hasImmediateLevelVideos = true;

                // After a restart is triggered, the method returns above, so hasImmediateVideo is
                // always false here. During loading, background videos start only once the
                // immediate videos are done.
                if (!hasImmediateVideo && !IsLoading)
                {
                    StartCoroutine(DownloadBackgroundVideos());
                }
            }
            else
            {
                if (currentAssetIndex >= immediateLevelVideos.Count)
                {
                    gtLogger.Log("softupdate", "Finished downloading {0} immediate level videos", currentAssetIndex);
                    ++loadSequenceIndex;
                    loadingAssetBundle = false;
                    gtTimer.Update();
                    currentAssetIndex = 0;
                    // Clearing hasBackgroundLevelVideos makes the coroutine reload its list for
                    // the current level.
                    hasBackgroundLevelVideos = false;
                    StartCoroutine(DownloadBackgroundVideos());
                    return;
                }

                gtBundleDef def = immediateLevelVideos[currentAssetIndex];
                DownloadVideoFile(def, currentAssetIndex, immediateLevelVideos.Count);
            }
        }

        /// <summary>
        /// Only debug builds look for a web build; release builds, runs without network and runs
        /// that already loaded one move on. FetchWebBuildAssetBundles and its callbacks advance the
        /// sequence, and checkingForWebBuilds keeps this step from starting them twice.
        /// </summary>
        protected virtual void CheckForWebBuild()
        {
            if (gtApplication.IsDebugBuild() == false)
            {
                ++loadSequenceIndex;
                return;
            }

            //check for a web build, get the assets, and instantiate some prefabs!
            if (gtNetworkManager.Exists() && !loadedWebBuild && !Instance.disableNetwork)
            {
                if (!checkingForWebBuilds)
                {
                    loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_fetch_web_build"];
                    checkingForWebBuilds = true;
                    StartCoroutine(FetchWebBuildAssetBundles());
                }
            }
            else
            {
                ++loadSequenceIndex;
            }
        }

        /// <summary>
        /// Creates gameComponents the same way CreateCoreComponents creates the core ones: null
        /// slots are skipped, each created object is parented under the manager and registered, and
        /// a failure is logged without stopping the step.
        /// </summary>
        protected virtual void LoadGameComponents()
        {
            for (int i = 0; i < gameComponents.Length; ++i)
            {
                if (gameComponents[i] == null)
                    continue;

                gtComponent component = CreateComponent(gameComponents[i]);
                if (component != null)
                {
                    // Parenting under the manager, whose object DontDestroyOnLoad keeps, lets the
                    // component survive scene loads.
                    component.transform.SetParent(transform);
                    AddGtComponent(component);
                } else {
                    UnityEngine.Debug.LogError("Failed to load " + gameComponents[i].name + " component.");
                }
            }

            ++loadSequenceIndex;
        }

        /// <summary>
        /// Issues one load through the save manager and waits for OnLoadSaveDataDone; with no save
        /// manager the result is reported as failed straight away.
        /// </summary>
        protected virtual void LoadSaveData()
        {
            if (loadingSaveData)
            {
                return;
            }

            loadingSaveData = true;
            loadingStatusText = "Loading Save Data";

            gtSaveGameManager saveMgr = this.GetGtComponent<gtSaveGameManager>();
            if (saveMgr != null)
            {
                saveMgr.Load(OnLoadSaveDataDone);
            }
            else
            {
                // no save mgr, we'll just have to try anyways
                OnLoadSaveDataDone(false, null);
            }
        }

        /// <summary>
        /// Advances only on success. On failure it shows the given text or a default and clears
        /// loadingSaveData, so the next frame's LoadSaveData asks for the save again.
        /// </summary>
        protected virtual void OnLoadSaveDataDone(bool success, string failureLoadingStatusText = null)
        {
            if (success)
            {
                ++loadSequenceIndex;
                loadingStatusText = "Save Data Loaded";
            }
            else
            {
                loadingStatusText = failureLoadingStatusText == null ? "Failed to load Save Data" : failureLoadingStatusText;
            }

            loadingSaveData = false;
        }

        /// <summary>
        /// When an earlier step set hasDownloaded, this restarts instead of advancing; the restart
        /// runs StartLoading, which puts the sequence back at its first step, and hasDownloaded is
        /// cleared so a later pass does not restart again.
        /// </summary>
        protected virtual void CheckForGameManagerUpdate()
        {
            if (!gtNetworkManager.Exists())
            {
                ++loadSequenceIndex;
                gtTimer.Update();
                return;
            }

            if (hasDownloaded)
            {
                loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_apply_text"];
                gtLogger.LogSuccess("Saving", "gtGameManager.CheckForGameManagerUpdate().Restart(true)");
                Restart(true);
                hasDownloaded = false;
                loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];
                return;
            }

            // Resets the shared index for any later step that uses it.
            currentAssetIndex = 0;
            ++loadSequenceIndex;
        }

        /// <summary>
        /// Preloads every always-cached bl2d into the scene data cache, skipping empty slots;
        /// LoadFlashSceneData never evicts these entries.
        /// </summary>
        protected virtual void LoadCachedFlashScenes()
        {
            loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];

            // Load always cached bl2d's
            foreach (TextAsset bl2d in alwaysCachedBl2ds)
            {
                if (bl2d)
                {
                    LoadFlashSceneData(bl2d);
                }
            }

            ++loadSequenceIndex;
        }

        /// <summary>
        /// Inserts method right after the last occurrence of prevMethod; if prevMethod is absent
        /// the call only logs an error.
        /// </summary>
        protected void AddToLoadSequenceAfter(LoadSequenceStep prevMethod, LoadSequenceStep method)
        {
            AddToLoadSequence(method, prevMethod, true);
        }

        /// <summary>
        /// Inserts method right before the last occurrence of beforeMethod, with the same logged
        /// no-op when it is absent.
        /// </summary>
        protected void AddToLoadSequenceBefore(LoadSequenceStep beforeMethod, LoadSequenceStep method)
        {
            AddToLoadSequence(method, beforeMethod, false);
        }

        /// <summary>
        /// Appends to the end, so the order of calls in DefineLoadSequence is the run order.
        /// </summary>
        protected void AddToLoadSequence(LoadSequenceStep method)
        {
            loadSequence.Add(method);
        }

        /// <summary>
        /// Returns -1 when the step is not in the sequence.
        /// </summary>
        protected int GetLoadSequenceIndex(LoadSequenceStep method)
        {
            return loadSequence.FindLastIndex(CompareLoadSequenceStep(method));
        }

        protected virtual void OnFirstTimeStartup() { }
        protected virtual void OnStart() { }
        protected virtual void OnUpdate(bool isLoading) { }
        /// <summary>
        /// Triggers a save before destroying the logger and the string and localization singletons.
        /// </summary>
        protected virtual void OnAppExit()
        {
            gtSaveGameManager saveMgr = this.GetGtComponent<gtSaveGameManager>();
            if (saveMgr)
            {
                saveMgr.TriggerSave(true, true, false);
            }

            gtLogger.Destroy();
            gtScriptableObject<gtStringManager>.Destroy();
            gtScriptableObject<gtLocalizationManager>.Destroy();
        }

        /// <summary>
        /// Triggers a save and, when a crossover manager is registered, writes the player id to
        /// shared data.
        /// </summary>
        protected virtual void OnLoseFocus()
        {
            gtSaveGameManager saveMgr = this.GetGtComponent<gtSaveGameManager>();
            if (saveMgr)
            {
                saveMgr.TriggerSave(true, true, false);
            }

            gtCrossoverManager crossMgr = this.GetGtComponent<gtCrossoverManager>();
            if (crossMgr != null)
            {
                crossMgr.SavePlayerIdToSharedData();
            }
        }
        protected virtual void OnGainFocus() { }

        /// <summary>
        /// Rebuilds the atlas manager and recreates the localization and string singletons only
        /// when they are missing.
        /// </summary>
        protected virtual void OnEditorRecompile()
        {
            gtAtlasManager.Initialize(textureAtlases);

            if (!gtScriptableObject<gtLocalizationManager>.Exists()) {
                gtScriptableObject<gtLocalizationManager>.Create();
            }

            if (!gtScriptableObject<gtStringManager>.Exists()) {
                gtScriptableObject<gtStringManager>.Create();
            }
        }

        /// <summary>
        /// UserData must be a boxed bool, or the cast throws. In play mode with reload requested
        /// the game restarts and language listeners are cleared; in edit mode the event is raised
        /// again and every flash scene regenerates its meshes at once; play mode without reload
        /// does nothing here.
        /// </summary>
        public virtual void OnLanguageChange(gtEvent locEvent)
        {
            bool reloadAll = (bool)locEvent.UserData;

            if (Application.isPlaying && reloadAll)
            {
                Instance.Restart(true);
                gtLocalizationManager.ClearLanguageChangeListeners();
            }
            else if (!Application.isPlaying)
            {
                Raise(locEvent);
                gtFlashScene[] flashScenes = FindObjectsOfType<gtFlashScene>();
                for (int i = 0; i < flashScenes.Length; ++i)
                {
                    flashScenes[i].generateMeshesFlag = true;
                    ((gtSceneObject)flashScenes[i]).Update();
                }
            }
        }

        /// <summary>
        /// In play mode, before any restart-requiring download and when bundles are not ignored,
        /// loads each extensionless file in ../_AssetBundles relative to Application.dataPath as a
        /// version 0 bundle. The folder is created when missing, and .DS_Store and bundles already
        /// held are skipped.
        /// </summary>
        protected virtual void HandleLocalAssetBundles(string directory = "../_AssetBundles")
        {
            if (Application.isPlaying && hasDownloaded == false && ignoreAssetBundles == false)
            {
                if (!Application.isPlaying)
                {
                    gtAssetBundleManager.UnloadAll();
                }

                string localAssetBundleDataPath = gtHelpers.PathCombine(Application.dataPath, directory);

                if (!Directory.Exists(localAssetBundleDataPath))
                {
                    Directory.CreateDirectory(localAssetBundleDataPath);
                }

                DirectoryInfo dir = new DirectoryInfo(localAssetBundleDataPath);

                FileInfo[] info = dir.GetFiles("*.*");
                for (int i = 0; i < info.Length; ++i)
                {
                    if (info[i].Name != ".DS_Store" && info[i].Extension == string.Empty)
                    {
                        gtBundleDef def = new gtBundleDef("file://" + info[i].ToString(), 0, false);
                        if (!gtAssetBundleManager.HasBundle(def.url, def.version))
                        {
                            WWW asset = new WWW(def.url);
                            gtAssetBundleManager.AddBundle(def, asset.assetBundle);
                        }
                    }
                }
            }
        }

        protected virtual void UpdateCheckCallback(bool success, int numAssets, string updateTitle, string updateMsg, object appJSONNode) { }

        /// <summary>
        /// Stores 15 under message_check_delay on first use and otherwise returns whatever value is
        /// saved there.
        /// </summary>
        protected virtual uint GetMessageCheckDelay()
        {
            if (!PlayerPrefs.HasKey("message_check_delay"))
            {
                PlayerPrefs.SetInt("message_check_delay", 15);
            }
            return (uint)PlayerPrefs.GetInt("message_check_delay");
        }

        protected virtual void SetupDebugCommands()
        {
            torveLioCommands.Create<torveLioCommands>();
        }

        /// <summary>
        /// These wrappers forward to the lazily created EventHandler; the CallbackFunction overload
        /// always passes true as its fourth argument.
        /// </summary>
        public void AddCallback(Enum type, gtEventHandler.CallbackFunction func, object userData) { EventHandler.AddCallback(type, func, userData, true); }
        public void AddCallback(Enum type, System.Reflection.MethodInfo method, object userData) { EventHandler.AddCallback(type, method, userData); }
        public void RemoveCallbacks(Enum type) { EventHandler.RemoveCallbacks(type); }
        public void RemoveCallbacks(Enum type, gtEventHandler.CallbackFunction func) { EventHandler.RemoveCallbacks(type, func); }
        public void Raise(gtEvent pEvent) { EventHandler.Raise(pEvent); }

        /// <summary>
        /// Both static lookups go through the singleton's gtSceneManager component, so they need a
        /// created manager with that component registered.
        /// </summary>
        public static gtLocationData[] GetScenesInBuild()
        {
            return Instance.GetGtComponent<gtSceneManager>().GetScenesInBuild();
        }

        public static gtLocationData GetLocationDataFromLocationId(string locationId)
        {
            return Instance.GetGtComponent<gtSceneManager>().GetLocationDataFromLocationId(locationId);
        }

        /// <summary>
        /// Only the exact, case-sensitive name energy is compared with the player's energy; any
        /// other name logs a warning and reports the cost as affordable.
        /// </summary>
        public virtual bool CheckCost(string costName, int amount)
        {
            if(string.Compare(costName, "energy") == 0)
            {
                return this.GetGtComponent<gtPlayer>().Data.Energy >= amount;
            }
            gtLogger.LogWarning("managers", "CheckCost function in gtGameManager has not been implemented.");
            return true;
        }

        /// <summary>
        /// Only energy is actually spent; any other name logs a warning and reports success without
        /// spending anything.
        /// </summary>
        public virtual bool SpendCost(string costName, int amount)
        {
            if(string.Compare(costName, "energy") == 0)
            {
                return this.GetGtComponent<gtPlayer>().Data.SpendEnergy(amount);
            }
            gtLogger.LogWarning("managers", "SpendCost function in gtGameManager has not been implemented.");
            return true;

        }

        protected virtual void OnManagerDestroy() { }

        public virtual string GetLoadingMessage()
        {
            return loadingStatusText;
        }

        /// <summary>
        /// When no singleton exists, finds a manager already in the scene and runs its Awake
        /// directly; it never creates one, so a scene without a manager only logs a warning.
        /// </summary>
        public static void CreateGameManager()
        {
            if (gtGameManager.Instance == null)
            {
                gtGameManager manager = FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
                if (manager == null)
                {
                    gtLogger.LogWarning("managers", "No game manager in current scene!");
                    return;
                }

                manager.Awake();
            }
        }

        public static string GetStreamingAssetsBundlePath(string url)
        {
            if (string.IsNullOrEmpty(url) || !url.Contains("/"))
            {
                return null;
            }

            string platformPath = CustomAndroidUtils.StreamingAssetsAPKPath;
            string filename = url.Substring(url.LastIndexOf("/") + 1);

            return platformPath + filename;
        }
        
        /// <summary>
        /// Can run several times: from Unity, from Update when the singleton is missing, from
        /// CreateGameManager and from RestartGameEvent. A losing duplicate destroys its own object,
        /// and once isFirstTimeStartup is set a call stops after the logger setup, so the full
        /// setup runs once per start or restart.
        /// </summary>
        public void Awake()
        {
            Profiler.maxNumberOfSamplesPerFrame = -1;
            if (!CreateSingleton() && Instance.gameObject != gameObject)
            {
                DestroyImmediate(gameObject);
                return;
            }

            Logger.SetAsSingleton();

            if (isFirstTimeStartup)
            {
                return;
            }

            DefineLoadSequence();

            if (gtApplication.IsDebugBuild() && Application.isPlaying)
            {
                SetupDebugCommands();
            }

            gtScriptableObject<gtLocalizationManager>.Create();
            gtScriptableObject<gtStringManager>.Create();

            // Release builds force every debug toggle to its production value regardless of what
            // was serialized.
            if (!gtApplication.IsDebugBuild())
            {
                savingDisabled = false;
                savingProductionMode = true;
                disableAudio = false;
                skipFocusLoss = false;
                ignoreAssetBundles = false;
                force2xInEditor = false;
                disableNetwork = false;
                logLoadTimes = false;
                DisableClientChecks = true;
            }
            else if (Application.isPlaying) // debug and playing
            {
                gtLogger.Log("debug", "Saving Disabled: <b>{0}</b>", savingDisabled);
                gtLogger.Log("debug", "Production Mode Saving: <b>{0}</b>", savingProductionMode);
                gtLogger.Log("debug", "Disable Network: <b>{0}</b>", disableNetwork);
            }

            isFirstTimeStartup = true;
            // The native result is cast without a range check, so a value with no named member is
            // kept as a plain number.
            currentRenderer = (GfxDeviceRenderer)GetRenderingDevice();

            gtApplication.SetApplication(out mainApplication);

            gtHelpers.Random_Seed();

            gtDevice.CreateDeviceID();
            if (Application.isPlaying)
            {
                if (gtApplication.IsDebugBuild())
                {
                    if (debugHudObject == null && debugHud != null)
                    {
                        debugHudObject = (torveLioHud)Instantiate(debugHud);
                        debugHudObject.transform.SetParent(transform);
                    }
                    else
                    {
                        gtLogger.LogError("debug", "Debug HUD failed to instantiate!!");
                    }

                    // A debug-only PlayerPrefs switch wipes Unity's whole bundle cache at startup,
                    // so every bundle downloads again.
                    if (PlayerPrefs.GetInt("wipeAssetCacheOnLoad", 0) == 1)
                    {
                        gtLogger.Log("debug", "Wiping asset bundle cache!");
                        Caching.CleanCache();
                    }
                }

                gtTimer.Create();
                gtTweener.Create();

                AJavaTools.Init(gameObject);
                androidStoreLink = CustomAndroidUtils.AndroidStoreLink;

                // Core components exist only in play mode; componentList, which GetGtComponent
                // walks, is created here.
                CreateCoreComponents();
            }
            

            gtAtlasManager.Initialize(textureAtlases);

            OnAwake();
        }

        protected virtual void OnAwake() { }

        public void Start()
        {
            OnStart();
            CustomAndroidUtils.Init();
        }

        /// <summary>
        /// Recovers the singleton by calling Awake when it is missing. In play mode it ticks timers
        /// and tweens, checks the console and the clock, runs the current load step while loading
        /// and then the OnUpdate hook.
        /// </summary>
        public void Update()
        {
            if (managerInstance == null)
            {
                Awake();
            }

            if (!Application.isPlaying)
            {
                return;
            }

            gtTimer.Update();
            gtTweener.Update();
            torveLioConsole.CheckForOpen();
            CheckForClockManipulation();

            if (IsLoading)
            {
                DoLoading();
            }

            OnUpdate(isGameManagerLoading);

            // Logs once, exactly five frames after PreSceneChange recorded the frame count.
            if (logLoadTimes && Time.frameCount == sceneChangeStartFrame + 5)
            {
                gtLogger.Log("debug", "5 frames after scene load took: " + (Time.realtimeSinceStartup - sceneChangeStartTime) + " seconds");
            }

            if(CustomAndroidUtils.Instance != null)
            {
                CustomAndroidUtils.Instance.HandleUpdates();
            }
        }

        /// <summary>
        /// Only the active singleton cleans up, so a destroyed duplicate leaves the shared atlases
        /// and bundles in place.
        /// </summary>
        public void OnDestroy()
        {
            if (!managerInstance || managerInstance != this)
            {
                return;
            }

            OnManagerDestroy();
            gtAtlasManager.Cleanup();
            gtAssetBundleManager.UnloadAll();
        }

        public void OnApplicationQuit()
        {
            OnAppExit();
        }

        /// <summary>
        /// The first focus event after creation only arms canCheckFocus, and events during an
        /// in-app purchase are ignored. On regaining focus from the second session on, the clock
        /// sample is reset and saving turned off until the server time sync turns it back on,
        /// unless the clock_cheating kill switch is set; a new soft update check also starts when
        /// not loading and no Can't Connect alert is up.
        /// </summary>
        public void OnApplicationFocus(bool gainFocus)
        {
            if(CustomAndroidUtils.Instance != null && gainFocus)
            {
                CustomAndroidUtils.Instance.OnResume();
            }
            if (!canCheckFocus)
            {
                canCheckFocus = true;
                return;
            }

            bool iapInProgress = false;
            gtIAP<IAPProduct> iap = this.GetGtComponent<gtIAP<IAPProduct>>();
            if(iap != null)
            {
                iapInProgress = iap.IsInIAPPurchaseMode;
            }

            if(iapInProgress)
            {
                return;
            }

            if (gainFocus)
            {
                gtLogger.Log("managers", "Application GAINED focus");
                OnGainFocus();

                if(GameManager.Instance.Sessions >= 2)
                {
                    if(KillSwitchManager.IsKilled("clock_cheating"))
                    {
                        gtLogger.Log("Gain Focus - Clock cheating is currently enabled");
                    }
                    else
                    {
                        // Zeroing lastUpdateTime makes the next clock check take a fresh sample,
                        // so time spent in the background is not counted as a jump.
                        lastUpdateTime = 0;
                        this.GetGtComponent<gtSaveGameManager>().ToggleSaving(false);
                    }
                }
                if (!CantConnectPopupActive && !isGameManagerLoading)
                {
                    assetUpdaterState = AssetUpdaterState.CheckNeeded;
                    CheckForSoftUpdates();
                }

                CrossoverManager gc = this.GetGtComponent<CrossoverManager>();
                if(gc != null)
                {
                    gc.GetAllVars();
                }
            }
            else
            {
                gtLogger.Log("managers", "Application LOST focus");
                GameManager.Instance.GetGtComponent<gtCrittercism>().LogBreadcrumb("OnPause()");
                OnLoseFocus();
                // On losing focus, a server time sync is marked pending from the second session
                // on, which SyncingTimeWithServer reports; with the clock_cheating kill switch set
                // the flag is cleared instead.
                if(KillSwitchManager.IsKilled("clock_cheating"))
                {
                    gtLogger.Log("Lose Focus - Clock cheating is currently enabled");
                    syncingTimeWithServer = false;
                }
                else if(GameManager.Instance.Sessions >= 2)
                {
                    syncingTimeWithServer = true;
                }
            }
        }

        /// <summary>
        /// A bundle asset with the same name replaces the given file. In play mode parsed data is
        /// cached by name with its last loaded time refreshed on each hit; when the cache exceeds
        /// maxCachedBl2Ds plus the number of always-cached files, one entry that is not
        /// always-cached and has the oldest last loaded time is removed. With the default 4 and two
        /// always-cached files, adding a seventh entry evicts one. Edit mode parses afresh on each
        /// call.
        /// </summary>
        public gtFlashSceneData LoadFlashSceneData(TextAsset bl2dFile)
        {
            gtFlashSceneData data = null;
            if (Application.isPlaying)
            {
                TextAsset fileFromBundle = gtAssetBundleManager.LoadFile<TextAsset>(new AssetPath("", bl2dFile.name, ""));
                if (fileFromBundle)
                {
                    bl2dFile = fileFromBundle;
                }

                if (cachedSceneDatas.ContainsKey(bl2dFile.name))
                {
                    data = cachedSceneDatas[bl2dFile.name];
                    data.UpdateLastLoadedTime();
                }
                else
                {
                    data = new gtFlashSceneData(bl2dFile);
                    cachedSceneDatas.Add(bl2dFile.name, data);

                    if (cachedSceneDatas.Count > maxCachedBl2Ds + alwaysCachedBl2ds.Length)
                    {
                        string candidateName = string.Empty;
                        gtFlashSceneData candidate = null;
                        foreach (KeyValuePair<string, gtFlashSceneData> pair in cachedSceneDatas)
                        {
                            if (!IsFlashSceneDataAlwaysLoaded(pair.Key))
                            {
                                if (candidate == null || pair.Value.LastLoadedTime < candidate.LastLoadedTime)
                                {
                                    candidateName = pair.Key;
                                    candidate = pair.Value;
                                }
                            }
                        }

                        if (candidate != null && !string.IsNullOrEmpty(candidateName))
                        {
                            cachedSceneDatas.Remove(candidateName);
                        }
                    }
                }
            }
            else
            {
                data = new gtFlashSceneData(bl2dFile);

            }

            return data;
        }

        /// <summary>
        /// Matches by asset name with a linear scan of alwaysCachedBl2ds.
        /// </summary>
        public bool IsFlashSceneDataAlwaysLoaded(string bl2dName)
        {
            foreach (TextAsset bl2d in alwaysCachedBl2ds)
            {
                if (bl2d.name == bl2dName)
                {
                    return true;
                }
            }

            return false;
        }

        public void OpenAppStorePage()
        {
            if (AIAP_Wrapper.Instance != null)
            {
                AIAP_Wrapper.Instance.LaunchRateGame();
            }
        }

        /// <summary>
        /// Returns at once; the teardown happens in RestartGameEvent when the fade started by
        /// FadeToBlack completes, or immediately when no fade object can be made.
        /// </summary>
        public void Restart(bool destroyObject = false)
        {
            FadeToBlack();
        }

        /// <summary>
        /// Tears down and rebuilds in a set order: bundles are unloaded and StartLoading resets the
        /// sequence, components are destroyed from last to first and the list cleared,
        /// isFirstTimeStartup is cleared so Awake runs its full setup and recreates core
        /// components, and only then is the load scene loaded.
        /// </summary>
        private void RestartGameEvent(gtEvent evnt)
        {
            string loadSceneName = string.Empty;

            gtSceneManager sceneManager = Instance.GetGtComponent<gtSceneManager>();
            gtAssetBundleManager.UnloadAll();

            StartLoading();
            currentSceneName = string.Empty;

            if (sceneManager != null)
            {
                // Read here, before the loop below destroys the scene manager along with the other
                // registered components.
                loadSceneName = sceneManager.GetLoadScene();
            }
            else
            {
                gtLogger.LogError("debug", "Scene Manager was null, we will keep trucking for now!");
            }

            
            if (updatableComponentList != null)
            {
                updatableComponentList.Clear();
            }
            else
            {
                gtLogger.LogError("debug", "updatableComponetList was null, but lets keep trucking!");
            }

            if (componentList != null && componentList.Count > 0)
            {
                for (int i = componentList.Count - 1; i >= 0; --i)
                {
                    if (componentList[i] != null)
                    {
                        componentList[i].DestroyComponent();
                    }
                }
                componentList.Clear();
            }

            if (CrittercismGameObject != null)
            {
                Destroy(CrittercismGameObject);
            }

            // Without clearing this, the Awake call below would return right after the logger
            // setup.
            isFirstTimeStartup = false;

            // The string manager is destroyed here and created again by Awake.
            gtScriptableObject<gtStringManager>.Destroy();

            gtAtlasManager.Cleanup();
            Awake();

            isGameManagerLoading = true;

            if (!string.IsNullOrEmpty(loadSceneName))
            {
                Application.LoadLevel(loadSceneName);
            }
            else
            {
                gtLogger.LogError("debug", "The loadscenename was null! This is super fucking bad, lets try loading the load scene.");
                // Falls back to the scene named Loading when the scene manager gave no name.
                Application.LoadLevel("Loading");
            }
        }

        /// <summary>
        /// Outside loading, in release builds and when the remote switch is on, compares the
        /// current Unix time with the value from the previous call. The uint difference is cast to
        /// int before taking the absolute value, so a backward step also counts: last 1000 and now
        /// 990 wraps to a large uint, casts to -10 and gives 10. A difference of at least
        /// clock_manipulation_diff seconds, 90 by default, restarts the game and returns true.
        /// </summary>
        private bool CheckForClockManipulation()
        {
            gtRemoteConstantsManager MyManager = this.GetGtComponent<gtNetworkManager>().RemoteConstantManager;
            if(!IsLoading && !gtApplication.IsDebugBuild() && MyManager.Get<bool>("enable_clock_manipulation_fix", true))
            {
                uint currentTime = gtTime.SecondsSince1970(false);
                // Zero means no sample yet, so the first call only records the time.
                if(lastUpdateTime == 0)
                {
                    lastUpdateTime = currentTime;
                }
                else
                {
                    int updateDifference = Mathf.Abs((int)(currentTime - lastUpdateTime));
                    lastUpdateTime = currentTime;
                    if(updateDifference >= MyManager.Get<int>("clock_manipulation_diff", 90))
                    {
                        gtLogger.LogWarning("time", string.Format("Clock Manipulation detected (diff: {0}) - forcing game restart", updateDifference));
                        Restart(true);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Outside loading, turns saving back on only when no clock jump is found, the scene
        /// manager reports InScene and the loaded level is not PlayerSelect. It clears
        /// syncingTimeWithServer in every case.
        /// </summary>
        public void OnServerTimeSyncComplete()
        {
            if(!IsLoading)
            {
                gtLogger.Log("time", "Server Time Sync Complete - not in loading screen");
                if(!CheckForClockManipulation() && gtSceneManager.Instance.TransitionStage == gtSceneManager.TransitionType.InScene &&
                   Application.loadedLevelName != "PlayerSelect")
                {
                    gtLogger.Log("Server Time Sync Complete - saving toggled");
                    this.GetGtComponent<gtSaveGameManager>().ToggleSaving(true);
                }
            }
            else
            {
                gtLogger.Log("time", "Server Time Sync Complete - STILL in loading screen");
            }
            syncingTimeWithServer = false;
        }

        /// <summary>
        /// Below player level 7 this reports false whatever the flag holds.
        /// </summary>
        public bool SyncingTimeWithServer
        {
            get
            {
                bool result = syncingTimeWithServer;
                gtPlayer player = this.GetGtComponent<gtPlayer>();
                if(player != null && player.Data != null && player.Data.CurrentLevel < 7)
                {
                    result = false;
                }
                return result;
            }
        }

        public uint LastUpdateTime
        {
            get { return lastUpdateTime; }
            set { lastUpdateTime = value; }
        }

        /// <summary>
        /// A false result from WipeSaveData is only logged and leaves the data in place.
        /// </summary>
        public void WipeSave()
        {
            gtLogger.LogWarning("managers", "Erasing all save data.");
            if (!this.GetGtComponent<gtSaveGameManager>().WipeSaveData(string.Empty))
            {
                gtLogger.LogWarning("managers", "failed to wipe save, can't while saving.");
            }
        }

        /// <summary>
        /// Reads the saving kill switch on every access.
        /// </summary>
        public bool savingServerDisabled
        {
            get { return KillSwitchManager.IsKilled("saving"); }
        }

        public bool IsLoading
        {
            get
            {
                return isGameManagerLoading;
            }
        }

        public string LoadSceneName
        {
            get { return loadSceneName; }
        }

        /// <summary>
        /// Resets the flags the load steps gate themselves on, so a restart runs the sequence from
        /// its first step; currentAssetIndex, hasDownloaded and the download references are not
        /// changed here.
        /// </summary>
        public void StartLoading()
        {
            loadSequenceIndex           = 0;
            assetUpdaterState           = AssetUpdaterState.CheckNeeded;
            isGameManagerLoading        = true;
            checkingForWebBuilds        = false;
            checkingVersion             = false;
            loadingAssetBundle          = false;
            loadingAPKBundle            = false;
            loadingStatusText           = "Loading...";
        }

        public void FinishLoading()
        {
            isGameManagerLoading = false;
        }

        /// <summary>
        /// Puts the component in both lists; AddGtComponent also hooks its Destroyed event so
        /// OnComponentDestroyed removes it from both.
        /// </summary>
        public void AddUpdatableGtComponent(IGtComponent component)
        {
            updatableComponentList.Add(component);
            AddGtComponent(component);
        }

        /// <summary>
        /// Linear search in registration order returning the first component that is a T, including
        /// subclasses and interface implementations, or default(T), null for reference types, when
        /// none matches.
        /// </summary>
        public T GetGtComponent<T>() where T : IGtComponent
        {
            for (int i = 0; i < componentList.Count; ++i)
            {
                if (componentList[i] is T)
                {
                    return (T)componentList[i];
                }
            }

            return default(T);
        }

        public gtGameManager.GfxDeviceRenderer CurrentRenderer
        {
            get { return currentRenderer; }
        }

        /// <summary>
        /// Created on first access; assigning null through the protected setter makes the next
        /// access create a fresh handler.
        /// </summary>
        public gtEventHandler EventHandler
        {
            get
            {
                if (eventHandler == null)
                {
                    eventHandler = new gtEventHandler();
                }

                return eventHandler;
            }

            protected set
            {
                eventHandler = value;
            }
        }

        public gtApplication MainApplication {
            get { return mainApplication; }
        }

        public gtFPSHUD FpsHud {
            get { return fpsHUD; }
        }

        public gtGameVersionCheck.VersionStatus VersionStatus {
            get { return versionStatus; }
        }

        public Dictionary<string, string> Links {
            get { return links; }
        }

        public string CachedBundlePrefsKey {
            get { return cachedBundleKey; }
        }

        public string AppleStoreLink {
            get { return appleStoreLink; }
        }

        public string AndroidStoreLink {
            get { return androidStoreLink; }
        }

        /// <summary>
        /// True from the start of a soft update bundle request until that request finishes.
        /// </summary>
        public bool AssetDownloading { get; private set; }

        public virtual void DEBUG_TimeSkipped() {
        }

        /// <summary>
        /// Starts the load timer, when enabled, before notifying components in registration order.
        /// </summary>
        public virtual void PreSceneChange(gtLocationData sceneData)
        {
            if (logLoadTimes)
            {
                sceneChangeStartTime = Time.realtimeSinceStartup;
                sceneChangeStartFrame = Time.frameCount;
            }

            for (int i = 0; i < componentList.Count; ++i)
            {
                componentList[i].OnPreSceneChange(sceneData);
            }
        }

        /// <summary>
        /// A clock jump restarts the game and skips the component notifications for this scene.
        /// </summary>
        public virtual void PostSceneChange(gtLocationData sceneData)
        {
            if(CheckForClockManipulation())
            {
                gtLogger.Log("PostSceneChange - clock manipulation detected! Killing it");
                return;
            }

            for (int i = 0; i < componentList.Count; ++i)
            {
                componentList[i].OnPostSceneChange(sceneData);
            }

            if (logLoadTimes)
            {
                gtLogger.Log("debug", "Loaded scene: " + sceneData.UserFacingSceneName + " in " + (Time.realtimeSinceStartup - sceneChangeStartTime) + " seconds");
                sceneChangeStartTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Each call triggers a save through the save manager.
        /// </summary>
        public virtual void MarkForSave(bool forceNextUpdate = false)
        {
            this.GetGtComponent<gtSaveGameManager>().TriggerSave(true, false, false);
        }

        /// <summary>
        /// The base versions do nothing but return true outside loading and false during it.
        /// </summary>
        public virtual bool LoadLastSaveLocation()
        {
            return !IsLoading;
        }

        public virtual bool LoadPreviousLocation()
        {
            return !IsLoading;
        }

        /// <summary>
        /// Forwards the notification to each component in registration order.
        /// </summary>
        public virtual void PreFadeIn(gtLocationData sceneData)
        {
            for (int i = 0; i < componentList.Count; ++i)
            {
                componentList[i].OnPreFadeIn(sceneData);
            }
        }

        /// <summary>
        /// Forwards the notification to each component in registration order.
        /// </summary>
        public virtual void PostFadeIn(gtLocationData sceneData)
        {
            for (int i = 0; i < componentList.Count; ++i)
            {
                componentList[i].OnPostFadeIn(sceneData);
            }
        }

        /// <summary>
        /// Assigns a group once per install: the integer overload of Random.Range excludes its
        /// upper bound, so groupNumber falls in 1 to 20, and the stored value is kept for later
        /// runs.
        /// </summary>
        public void SetAbGroup()
        {
            if (!PlayerPrefs.HasKey("ab_group"))
            {
                int groupNumber = UnityEngine.Random.Range(1, 21);
                if (groupNumber < 1 || groupNumber > 20)
                {
                    groupNumber = 20;
                }
                PlayerPrefs.SetInt("ab_group", groupNumber);
                gtLogger.Log("ABgroup", "ab_group set to " + groupNumber.ToString() + ".");
            }
        }

        /// <summary>
        /// Converts each parameter with Convert.ToString, which turns null into an empty string,
        /// then invokes OnGameEvent.
        /// </summary>
        public virtual void HandledGameEvent(string eventName, List<object> eventParams)
        {
            QuestEventData args = new QuestEventData();
            args.eventType = eventName;
            for(int i=0; i<eventParams.Count; i++)
                args.eventParams.Add(Convert.ToString(eventParams[i]));
            OnGameEvent(args);
        }

        [HideInInspector]
        public gtLogger Logger = new gtLogger();

        [HideInInspector]
        public torveLioHud debugHud;

        [NonSerialized]
        protected torveLioHud debugHudObject;

        [NonSerialized]
        bool isCheckingVersion;

        bool isJoiningAssetGroup;
        gtGameVersionCheck.VersionStatus versionStatus;

        [NonSerialized]
        protected AssetUpdaterState assetUpdaterState;

        /// <summary>
        /// Every registered component in registration order; lookups, init calls and scene
        /// notifications walk it in that order, and RestartGameEvent destroys it back to front.
        /// </summary>
        List<IGtComponent> componentList;
        List<IGtComponent> updatableComponentList;

        gtApplication mainApplication;

        /// <summary>
        /// The bundle being fetched by DownloadSoftUpdateBundles or LoadCachedLevelBundles; cleared
        /// after each finished request.
        /// </summary>
        gtBundleDef currentBundleDef = null;
        gtBundleDef currentVideoDownload = null;

        /// <summary>
        /// Parsed saved bundle list; null means LoadCachedLevelBundles has not parsed it yet on
        /// this run.
        /// </summary>
        string[] cachedBundles = null;

        /// <summary>
        /// The single request in flight for the polled download steps; it is disposed and set to
        /// null when finished, and the steps read null as ready to start the next one.
        /// </summary>
        WWW currentAssetDownload = null;
        /// <summary>
        /// Position shared by the soft update bundle, cached bundle and video steps and the
        /// background video coroutine; each resets it to 0 when it finishes its list.
        /// </summary>
        int currentAssetIndex = 0;

        /// <summary>
        /// Set by the first full Awake; later Awake calls stop early until RestartGameEvent clears
        /// it.
        /// </summary>
        bool isFirstTimeStartup;
        /// <summary>
        /// False until the first focus event, which OnApplicationFocus otherwise ignores.
        /// </summary>
        bool canCheckFocus = false;
        /// <summary>
        /// Set when downloaded content needs a restart to take effect; CheckForGameManagerUpdate
        /// and MustRestartGameForDownload restart on it and clear it.
        /// </summary>
        bool hasDownloaded = false;
        bool loadedWebBuild = false;

        /// <summary>
        /// Whether the immediate and background video lists have been fetched; clearing either
        /// makes the next call query the updater again.
        /// </summary>
        bool hasImmediateLevelVideos = false;
        bool hasBackgroundLevelVideos = false;

        /// <summary>
        /// Web build entries still outstanding; the DownloadWebBuildBundle that brings it to zero
        /// or below advances the load sequence.
        /// </summary>
        int numDownloadingBundles = 0;

        gtGameManager.GfxDeviceRenderer currentRenderer;

        /// <summary>
        /// Native call into the AtlasWriter plugin; Awake casts its result into GfxDeviceRenderer.
        /// </summary>
        [DllImport("AtlasWriter")]
        private extern static int GetRenderingDevice();

        /// <summary>
        /// This and the debug toggles below are overwritten with fixed values by Awake in release
        /// builds, except encryptProductionSaves and disableLocks.
        /// </summary>
        [HideInInspector]
        public bool savingDisabled = false;

        [HideInInspector]
        public bool savingProductionMode = true;

        [HideInInspector]
        public bool disableAudio = false;

        [HideInInspector]
        public bool encryptProductionSaves = true;

        [HideInInspector]
        public bool skipFocusLoss = true;

        [HideInInspector]
        public bool ignoreAssetBundles = false;

        [HideInInspector]
        public bool force2xInEditor = false;

        [HideInInspector]
        public bool disableNetwork = false;

        [HideInInspector]
        public bool DisableClientChecks = false;

        [HideInInspector]
        public bool logLoadTimes = false;

        [HideInInspector]
        public bool disableLocks = false;

        [HideInInspector]
        public gtFPSHUD fpsHUDPrefab = null;

        [HideInInspector]
        [SerializeField]
        protected string loadSceneName;

        [SerializeField]
        [HideInInspector]
        protected string defaultSceneName = null;

        gtEventHandler eventHandler = null;

        [SerializeField]
        string appleStoreLink = string.Empty;
        [SerializeField]
        string androidStoreLink = string.Empty;

        /// <summary>
        /// Source for InitLinkData; a bundle asset with the same name takes precedence.
        /// </summary>
        public TextAsset linksCSV;

        [HideInInspector]
        public Vector2 max2x = new Vector2(2048, 1536);

        [HideInInspector]
        public Vector2 min2x = new Vector2(2048, 1536);

        [HideInInspector]
        public Vector2 max1x = new Vector2(1024, 768);

        [HideInInspector]
        public Vector2 min1x = new Vector2(960, 640);

        [HideInInspector]
        public gtScreen.ScaleFixTypes inBetweenScaleFix = gtScreen.ScaleFixTypes.ScaleDown2x;

        [HideInInspector]
        public TextureAtlasInfo[] textureAtlases;

        [HideInInspector]
        public float inBetweenExtraOffset;

        [HideInInspector]
        public float tooLargeExtraOffset;

        /// <summary>
        /// Number of parsed scene files LoadFlashSceneData keeps beyond the always-cached ones.
        /// </summary>
        [HideInInspector]
        public int maxCachedBl2Ds = 4;

        [HideInInspector]
        public TextAsset[] alwaysCachedBl2ds;

        [HideInInspector]
        public List<string> playerValues = new List<string>(gtConst.HardcodedValues);

        [HideInInspector]
        public uint playerEnergyRefreshTime = 300;

        [HideInInspector]
        public uint dropClickTimeReduction = 5;

        [HideInInspector]
        public int energyRegenAmount = 1;

        [HideInInspector]
        public int playerInitialEnergyMax = 20;

        [HideInInspector]
        public int maxABGroups = 20;

        [HideInInspector]
        public gtComponent[] coreComponents = new gtComponent[] {};

        public gtComponent[] gameComponents = new gtComponent[] {};

        /// <summary>
        /// While set, the bundle step and the level pack coroutines wait and
        /// OnAssetBundleDownloadError shows no second alert; the alerts' click handlers clear it.
        /// </summary>
        bool CantConnectPopupActive = false;

        bool DiskFullPopupActive = false;

        /// <summary>
        /// Unsubscribes itself and clears DiskFullPopupActive.
        /// </summary>
        void HandleDiskFullPopupClicked(string buttonTitle)
        {
            EtceteraManager.alertButtonClickedEvent -= HandleDiskFullPopupClicked;
            DiskFullPopupActive = false;
        }

        /// <summary>
        /// Starts from default title, body and button text and replaces each with the matching
        /// remote constant when the network manager and its remote constants are available.
        /// </summary>
        public void DisplayDiskFullPopup()
        {
            if(DiskFullPopupActive)
            {
                return;
            }

            string[] buttonTitles = new string[] { "OK" };
            string title = "UH OH!";
            string body = "There is not enough free storage space on your device! You may wish to view your device usage settings for ways to increase the available storage.";

            gtNetworkManager network = GameManager.Instance.GetGtComponent<gtNetworkManager>();
            if (network != null)
            {
                pellaNo.Web.gtRemoteConstantsManager remoteManager = network.RemoteConstantManager;
                if (remoteManager != null)
                {
                    buttonTitles[0] = remoteManager.Get("disk_full_button_text", buttonTitles[0]);
                    title = remoteManager.Get("disk_full_title_text", title);
                    body = remoteManager.Get("disk_full_body_text", body);
                }
            }
        }

        /// <summary>
        /// Set when a soft update request is sent or focus is lost, cleared by
        /// OnServerTimeSyncComplete.
        /// </summary>
        bool syncingTimeWithServer = false;

        /// <summary>
        /// Unsubscribes itself and clears UnsupportedDevicePopupActive, releasing
        /// CheckDeviceSupport.
        /// </summary>
        void HandleUnsupportedDeviceClick(string buttonTitle)
        {
            EtceteraManager.alertButtonClickedEvent -= HandleUnsupportedDeviceClick;
            UnsupportedDevicePopupActive = false;
        }
 
        /// <summary>
        /// Callback for the soft update request. Success records CheckSucceeded and, outside
        /// loading, restarts when assets were reported; failure records CheckFailed, shows the
        /// Can't Connect alert unless one is up and restarts outside loading. Both paths then
        /// finish the server time sync and call the UpdateCheckCallback hook.
        /// </summary>
        void OnUpdateCheck(bool success, int numAssets, string updateTitle, string updateMsg, object appJSONNode)
        {
            if (success)
            {
                assetUpdaterState = AssetUpdaterState.CheckSucceeded;
                if (!isGameManagerLoading && numAssets > 0)
                {
                    gtLogger.Log("Restarting for assets!");
                    Restart(true);
                }
            }
            else
            {
                assetUpdaterState = AssetUpdaterState.CheckFailed;

                string[] buttonTitles = new string[] { "Try Again" };
                if (!CantConnectPopupActive)
                {
                    AJavaTools.UI.ShowAlert(gameObject.name, "HandleCantConnectClick", "Can't Connect", "We can't connect to the network. Please check your network connection and try again.", buttonTitles[0], string.Empty, string.Empty);
                }

                if (!isGameManagerLoading)
                {
                    gtLogger.Log("No connection - restarting!");
                    Restart(true);
                }
            }

            OnServerTimeSyncComplete();

            UpdateCheckCallback(success, numAssets, updateTitle, updateMsg, appJSONNode);
        }

        //returns string with web server + web build folder
        string MakeBaseWebBuildURL()
        {
            string url = gtNetworkManager.Instance.webBuildServerAddress;
            string webBuild = PlayerPrefs.GetString("webBuildFolder");
            if (url[url.Length - 1] != '/')
            {
                url += "/";
            }

            if (webBuild[webBuild.Length - 1] != '/')
            {
                webBuild += "/";
            }

            url += webBuild;

            return url;
        }

        //opens the file with the url's of web assets and makes a web request for each one
        IEnumerator FetchWebBuildAssetBundles()
        {
            // Waits until Unity's cache is ready before any cached download. Without a server
            // address or a stored webBuildFolder the step simply advances; otherwise
            // unitybundles.txt is requested and BundleListCb continues.
            while (!Caching.ready)
            {
                yield return null;
            }

            string webBuildFolder = PlayerPrefs.GetString("webBuildFolder");
            
            if (!string.IsNullOrEmpty(gtNetworkManager.Instance.webBuildServerAddress) && !string.IsNullOrEmpty(webBuildFolder))
            {
                string baseURL = MakeBaseWebBuildURL();

                string texturl = baseURL + "unitybundles.txt";
                gtRequest bundleRequest = gtRequest.GetRequestGameObject("webbuild_network_object");
                bundleRequest.Init(-1f, true, true);
                bundleRequest.SetUrl(texturl);
                bundleRequest.CallOnComplete += BundleListCb;
                bundleRequest.Send(string.Empty);
            }
            else
            {
                ++loadSequenceIndex;
            }

            yield break;
        }

        //callback about the list of bundles from the web build tools, starts a download for each bundle
        void BundleListCb(gtResponse response)
        {
            // Any non-200 status or empty body advances the load sequence without loading
            // anything.
            if (response.StatusCode != 200 || string.IsNullOrEmpty(response.ResponseString))
            {
                ++loadSequenceIndex;
                return;
            }
            
            string bundleList = response.ResponseString;

            // The list is split on ';' and each entry is appended to the base url; .mp4 entries
            // are not downloaded here.
            string[] bundleString = bundleList.Split(new char[] { ';' });

            string baseURL = MakeBaseWebBuildURL(); 

            for (int i = 0; i < bundleString.Length; ++i)
            {
                // The counter is raised for each listed entry; each finished
                // DownloadWebBuildBundle lowers it, and the one that brings it to zero or below
                // advances the sequence.
                ++numDownloadingBundles;

                if (Path.GetExtension(bundleString[i]) == ".mp4")
                {
                    continue;
                }

                StartCoroutine(DownloadWebBuildBundle(baseURL + bundleString[i]));
            }
        }

        //gets a web bundle
        IEnumerator DownloadWebBuildBundle(string url)
        {
            // Each request takes its version from GetWebBundleVersion; a failed bundle is logged
            // but still counts toward finishing the step.
            WWW webBundle = WWW.LoadFromCacheOrDownload(url, GetWebBundleVersion());
            yield return webBundle;
            --numDownloadingBundles;

            if (!string.IsNullOrEmpty(webBundle.error))
            {
                gtLogger.LogError("manager", "Failed to fetch web bundle, url: \"{0}\", error: {1}", url, webBundle.error);
                if (numDownloadingBundles <= 0)
                {
                    ++loadSequenceIndex;
                }
            }
            else
            {
                // Registered under the version currently stored in PlayerPrefs; loadedWebBuild
                // then stops CheckForWebBuild from fetching again.
                gtAssetBundleManager.AddBundle(new gtBundleDef(url, PlayerPrefs.GetInt("webBuildVersion"), true), webBundle.assetBundle);
                loadedWebBuild = true;

                if (numDownloadingBundles <= 0)
                {
                    ++loadSequenceIndex;
                }
            }
        }

        //check for auto updating a web build, if we need to, give it a new version
        int GetWebBundleVersion()
        {
            // With auto update on, returns the stored version and saves it plus one, so each call
            // hands LoadFromCacheOrDownload a higher version than the last and the cached copy is
            // bypassed: stored 3 returns 3 and leaves 4, and the next call returns 4. With
            // disable_auto_update_wb at 1 the stored version is reused and cached copies are
            // served.
            bool autoUpdateDisabled = PlayerPrefs.GetInt("disable_auto_update_wb") == 1;

            if (autoUpdateDisabled)
            {
                return PlayerPrefs.GetInt("webBuildVersion");
            }
            else
            {
                int webBuildVersion = PlayerPrefs.GetInt("webBuildVersion");
                PlayerPrefs.SetInt("webBuildVersion", webBuildVersion + 1);
                return webBuildVersion;
            }
        }

        /// <summary>
        /// Replaces both component lists with new empty ones before creating the core components,
        /// so anything registered earlier drops out of the lists.
        /// </summary>
        void CreateCoreComponents() {
            componentList = new List<IGtComponent>();
            updatableComponentList = new List<IGtComponent>();

            for (int i = 0; i < coreComponents.Length; ++i)
            {
                if (coreComponents[i] == null)
                    continue;
                gtComponent component = CreateComponent(coreComponents[i]);
                if (component != null)
                {
                    component.transform.SetParent(transform);
                    AddGtComponent(component);
                } else {
                    UnityEngine.Debug.LogError("Failed to load " + coreComponents[i].name + " component.");
                }
            }
        }

        /// <summary>
        /// Prefers an asset with the prefab's name from the loaded bundles, so downloaded content
        /// can replace a built-in component, and instantiates the prefab only when none is found.
        /// </summary>
        private T CreateComponent<T>(T prefab) where T : gtComponent
        {
            if (prefab == null)
            {
                return null;
            }

            T created = gtAssetBundleManager.LoadFile<T>(prefab.name);
            if (created == null && prefab != null)
            {
                created = Instantiate(prefab);
            }
            
            return created;
        }

        /// <summary>
        /// Removes the component carried in the event's UserData from both lists, then rescans each
        /// list from the start after every removal until no null entry remains.
        /// </summary>
        void OnComponentDestroyed(gtEvent evnt)
        {
            componentList.Remove((IGtComponent)evnt.UserData);
            updatableComponentList.Remove((IGtComponent)evnt.UserData);

            bool initialized = false;
            while (!initialized)
            {
                initialized = true;
                for (int i = 0; i < componentList.Count; ++i)
                {
                    if (componentList[i] == null)
                    {
                        initialized = false;
                        componentList.RemoveAt(i);
                        break;
                    }
                }
            }

            initialized = false;
            while (!initialized)
            {
                initialized = true;
                for (int i = 0; i < updatableComponentList.Count; ++i)
                {
                    if (updatableComponentList[i] == null)
                    {
                        initialized = false;
                        updatableComponentList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hooks the component's Destroyed event before adding it, so a component destroyed later
        /// removes itself from the lists.
        /// </summary>
        void AddGtComponent(IGtComponent component)
        {
            component.EventHandler.AddCallback(ObjectEventType.Destroyed, OnComponentDestroyed, null, true);

            componentList.Add(component);
        }

        /// <summary>
        /// Example: in [LoadStart, LoadSaveData, LoadComplete], adding Step after LoadSaveData
        /// finds index 1, adds 1 and inserts at 2, giving [LoadStart, LoadSaveData, Step,
        /// LoadComplete]; adding before inserts at 1 instead. A missing reference step only logs.
        /// </summary>
        void AddToLoadSequence(LoadSequenceStep method, LoadSequenceStep referenceMethod, bool addAfter)
        {
            int index = GetLoadSequenceIndex(referenceMethod);
            if (index == -1)
            {
                gtLogger.LogError(
                    "managers",
                    "Could not add \"{0}\" to the load sequence because \"{1}\" does not exist in the load sequence.",
                    method.Method.Name,
                    referenceMethod.Method.Name);
                return;
            }
            index += addAfter ? 1 : 0;
            loadSequence.Insert(index, method);
        }

        /// <summary>
        /// Creates the transition object through the UI manager and tweens its alpha over the scene
        /// manager's transition duration multiplied by 1000, calling RestartGameEvent when the
        /// tween completes; without a UI manager or transition object it restarts at once.
        /// </summary>
        void FadeToBlack()
        {
            gtUIManager uiManager = this.GetGtComponent<gtUIManager>();
            if (uiManager != null)
            {
                fadeObject = uiManager.InstantiateUIPrefab<gtTransitionObject>().GetComponent<gtTransitionObject>();
                if (fadeObject != null)
                {
                    fadeObject.gameObject.SetActive(true);
                    fadeObject.image.gameObject.SetActive(true);
                    gtTweener.AddTween(this.fadeObject, Instance.GetGtComponent<gtSceneManager>().TransitionDuration * 1000f, gtTweener.ProgressStyle.EaseInOut, true).TweenAlpha(1f, 0f).WithCallback(RestartGameEvent, null);
                }
                else
                {
                    gtLogger.LogError("DEBUG", "Fade to black nulled. fade object was null.");
                    RestartGameEvent(null);
                }
            }
            else
            {
                gtLogger.LogError("DEBUG", "Fade object nulled! UIManager was null!");
                RestartGameEvent(null);
            }
        }

        pellaNo.UI.gtTransitionObject fadeObject = null;

        /// <summary>
        /// Unix seconds of the previous clock check; 0 means the next check only takes a sample.
        /// </summary>
        private uint lastUpdateTime = 0;

        /// <summary>
        /// Holds CheckDeviceSupport while set; HandleUnsupportedDeviceClick clears it.
        /// </summary>
        bool UnsupportedDevicePopupActive = false;

        /// <summary>
        /// Resetting assetUpdaterState to CheckNeeded makes CheckForSoftUpdates send a new request
        /// on its next pass.
        /// </summary>
        void HandleCantConnectClick(string buttonTitle)
        {
            assetUpdaterState = AssetUpdaterState.CheckNeeded;
            CantConnectPopupActive = false;
        }

        private gtFPSHUD fpsHUD;

        private GameObject CrittercismGameObject;
        /// <summary>
        /// LoadInitComponents calls OnPostLoadInit on this before the listed components;
        /// RestartGameEvent destroys CrittercismGameObject.
        /// </summary>
        gtComponent Crittercism;

        // Level Videos/Immediate - for videos that lock progression till you watch them
        // Level Videos/Background - for all other videos
        private List<gtBundleDef> immediateLevelBundles = new List<gtBundleDef>();
        private List<gtBundleDef> backgroundLevelBundles = new List<gtBundleDef>();
        private List<gtBundleDef> immediateLevelVideos = new List<gtBundleDef>();
        private List<gtBundleDef> backgroundLevelVideos = new List<gtBundleDef>();

        /// <summary>
        /// Parsed scene data keyed by asset name, bounded by LoadFlashSceneData.
        /// </summary>
        private Dictionary<string, gtFlashSceneData> cachedSceneDatas = new Dictionary<string, gtFlashSceneData>();

        /// <summary>
        /// Null until LoadComplete runs InitLinkData, so Links returns null before loading
        /// completes.
        /// </summary>
        private Dictionary<string, string> links = null;

        /// <summary>
        /// Row 0 is treated as a header and skipped, and each later row maps column 0 to column 1.
        /// A bundle asset with the linksCSV name overrides the serialized file.
        /// </summary>
        void InitLinkData()
        {
            if (linksCSV == null)
            {
                gtLogger.LogError("debug", "The links.csv is null. Please make sure a CSV is attached to Game Manager.");
                return;
            }

            TextAsset loadedFile = gtAssetBundleManager.LoadFile<TextAsset>(linksCSV.name);
            if (!loadedFile)
            {
                loadedFile = linksCSV;
            }

            links = new Dictionary<string, string>();
            List<List<string>> linksCsvData = gtCSV.GetCSVDataFromTextAsset(loadedFile);
            for(int i=1; i<linksCsvData.Count; i++)
            {
                GetDataFromRow(linksCsvData[i]);
            }
        }

        /// <summary>
        /// Missing cells become empty strings and are logged but still added; Dictionary.Add throws
        /// ArgumentException when an id repeats, which ends InitLinkData at that row.
        /// </summary>
        void GetDataFromRow(List<string> csvRow)
        {
            string urlId = GetCsvCell(csvRow, 0);
            if(string.IsNullOrEmpty(urlId))
            {
                gtLogger.LogError("debug", "urlId in links.csv is empty.");
            }
            string urlString = GetCsvCell(csvRow, 1);
            if(string.IsNullOrEmpty(urlString))
            {
                gtLogger.LogError("debug", "urlString in links.csv is empty.");
            }
            links.Add(urlId, urlString);
        }

        /// <summary>
        /// Returns an empty string for an index past the end of the row instead of throwing.
        /// </summary>
        string GetCsvCell(List<string> csvLine, int index)
        {
            string result = string.Empty;
            if(index < csvLine.Count)
            {
                result = csvLine[index];
            }
            return result;
        }

        /// <summary>
        /// In play mode a second instance loses and returns false. In edit mode the new instance
        /// takes over, and when the existing one is exactly gtGameManager while this one is a
        /// subclass, the base object is destroyed first. The winner is kept across scene loads.
        /// </summary>
        protected bool CreateSingleton() {
            if (managerInstance != null && managerInstance != this) {
                if (Application.isPlaying) {
                    return false;
                }

                if (managerInstance.GetType() == typeof(gtGameManager) && GetType() != typeof(gtGameManager)) {
                    DestroyImmediate(managerInstance.gameObject);
                }
            }

            DontDestroyOnLoad(this);
            managerInstance = this;

            return true;
        }
    }

}
