/*
 * Routes ad requests to several ad SDKs through nested serializable managers that are configured
 * in the inspector. Rewarded videos try the AdColony manager first and then Unity Ads; if neither
 * can play, a "No Videos" popup is shown. A successful play updates per-type view counters in the
 * VariableTable. Interstitials are two-step: FetchMoPubAd checks the kill switch, a stored
 * next-show time, the player's level and an ad_start flag before requesting one, and ShowMoPubAd
 * plays it only after the wrapper's loaded event has marked it ready. Offer walls and
 * interstitials go through the AAds_Wrapper singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.Utilities;
using pellaNo.Extensions;

public class AdManager : gtComponent
{
    /// <summary>
    /// Holds the inspector-configured offer wall entries. Launching a wall is delegated to
    /// AAds_Wrapper, and CleanUp clears the static SponsorPay plugin instance.
    /// </summary>
    [System.Serializable]
    private class FyberManager
    {
        [System.Serializable]
        public class OfferWall
        {
            [SerializeField]
            public string type = string.Empty;
            [SerializeField]
            public string appId = string.Empty;
            [SerializeField]
            public string secToken = string.Empty;
            /// <summary>
            /// NonSerialized, so Unity never saves this value and it starts empty on every load.
            /// </summary>
            [NonSerialized]
            public string idToken = string.Empty;
        }
        [SerializeField]
        private OfferWall[] walls;

        public SponsorPay.SponsorPayPlugin sponsorPayPlugin;

        public void Initialize()
        {
            
        }

        public void LaunchOfferWall(string currencyName)
        {
            AAds_Wrapper.Instance.LaunchFreeCredits(currencyName);
        }

        public void OnNativeExceptionReceivedFromSDK(string message)
        {

        }

        public void CleanUp()
        {
            // Clears the static plugin reference; AdManager.DestroyComponent calls this when the
            // component is torn down.
            SponsorPayPluginMonoBehaviour.PluginInstance = null;
        }
    }

    /// <summary>
    /// Plays rewarded videos through AAds_Wrapper and mutes game audio while a video runs, using
    /// the wrapper's start and finish events.
    /// </summary>
    [System.Serializable]
    public class AdColonyManager
    {
        [System.Serializable]
        public class AdZone
        {
            [SerializeField]
            public string type = string.Empty;
            [SerializeField]
            public string zoneId = string.Empty;
        }

        [SerializeField]
        private string appId = string.Empty;
        [SerializeField]
        private AdZone[] zones;

        public void Initialize()
        {
            // Handlers are attached only if the wrapper singleton already exists; otherwise the
            // mute and unmute callbacks are never registered.
            if (AAds_Wrapper.Instance != null)
            {
                AAds_Wrapper.Instance.OnVideoStarted += OnVideoStarted;
                AAds_Wrapper.Instance.OnVideoFinished += OnVideoFinished;
            }
        }

        /// <summary>
        /// Returns true once a matching, preloaded ad has been handed to the wrapper. A false
        /// result (kill switch active, no matching type, or nothing preloaded) makes
        /// AdManager.ShowRewardedAd fall back to Unity Ads. When several zones share a type, the
        /// first preloaded one in array order wins.
        /// </summary>
        public bool ShowRewardedAd(string type)
        {
            if (KillSwitchManager.IsKilled("sdk_adcolony"))
            {
                return false;
            }

            gtLogger.Log("ads", string.Format("Adcolony - Attempting to play {0} ad.", type));

            for (int i = 0; i < zones.Length; i++)
            {
                if (zones[i].type == type)
                {
                    // The preload check and the show call both pass the zone's type string to the
                    // wrapper, not its zoneId.
                    if (AAds_Wrapper.Instance != null && AAds_Wrapper.Instance.IsVideoAdPreloaded(zones[i].type))
                    {
                        AAds_Wrapper.Instance.ShowVideoAd(zones[i].type);
                        return true;
                    }
                }
            }

            gtLogger.LogError("ads", string.Format("Adcolony - Unable to play ad of type: {0}", type));
            return false;
        }

        private void OnVideoStarted()
        {
            GameManager gameManager = GameManager.Instance;
            gameManager.GetGtComponent<AudioManager>().Mute(true);
        }

        private void OnVideoFinished(bool adWasShown)
        {
            // Audio is restored only when the sound_is_off preference is 0, so a player who turned
            // sound off stays muted after the ad. The adWasShown flag is not consulted.
            if (PlayerPrefs.GetInt("sound_is_off") == 0)
            {
                GameManager gameManager = GameManager.Instance;
                gameManager.GetGtComponent<AudioManager>().Mute(false);
            }
        }
    }

    [System.Serializable]
    public class UnityAdsManager
    {
        [System.Serializable]
        public class AdZone
        {
            [SerializeField]
            public string type = string.Empty;
            [SerializeField]
            public string zoneId = string.Empty;
        }

        [SerializeField]
        private AdZone[] zones;

        /// <summary>
        /// Follows the same pattern as the AdColony manager but asks Unity Ads by zoneId. Any
        /// exception is reported to gtCrittercism and turns into a false result, so the caller
        /// still falls through to the popup.
        /// </summary>
        public bool ShowRewardedAd(string type)
        {
            try
            {
                if (KillSwitchManager.IsKilled("sdk_unity_ads"))
                {
                    return false;
                }

                gtLogger.Log("ads", string.Format("Unity Ads - Attempting to play {0} ad.", type));

                for (int i = 0; i < zones.Length; i++)
                {
                    if (zones[i].type == type)
                    {
                        if (UnityEngine.Advertisements.Advertisement.IsReady(zones[i].zoneId))
                        {
                            UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions();
                            options.resultCallback = HandleResult;

                            GameManager gameManager = GameManager.Instance;
                            // Tags the view with the player id and ad type; for example, player
                            // "abc" and type "coins" give "abc_coins".
                            options.gamerSid = gameManager.GetGtComponent<Player>().PlayerId + "_" + zones[i].type;

                            UnityEngine.Advertisements.Advertisement.Show(zones[i].zoneId, options);
                            return true;
                        }
                    }
                }

                gtLogger.LogError("ads", string.Format("Unity Ads - Unable to play ad of type: {0}", type));
            }
            catch (System.Exception e)
            {
                GameManager gameManager = GameManager.Instance;
                gameManager.GetGtComponent<gtCrittercism>().LogHandledException(e);
            }
            return false;
        }

        /// <summary>
        /// Only logs the outcome; no reward or state change happens here for Finished, Skipped or
        /// Failed.
        /// </summary>
        void HandleResult(UnityEngine.Advertisements.ShowResult result)
        {
            switch (result)
            {
                case UnityEngine.Advertisements.ShowResult.Finished:
                    gtLogger.Log("ads", "The ad was successfully shown.");
                    break;
                case UnityEngine.Advertisements.ShowResult.Skipped:
                    gtLogger.Log("ads", "The ad was skipped before reaching the end.");
                    break;
                case UnityEngine.Advertisements.ShowResult.Failed:
                    gtLogger.LogError("ads", "The ad failed to be shown.");
                    break;
            }
        }
    }

    /// <summary>
    /// Runs the interstitial flow. Initialize reads the level gate and timing from a CSV.
    /// PrefetchInterstitialAd requests an ad, the wrapper's loaded event sets adIsReady, and
    /// ShowInterstitialAd consumes that flag.
    /// </summary>
    [System.Serializable]
    public class ZenmetorMoPubManager
    {
        public const string AdStartVar = "ad_start";

        [SerializeField]
        private string ItunesAppId = string.Empty;

        // MoPub
        [SerializeField]
        private TextAsset settings;

        [SerializeField]
        private string adUnitIphoneId = string.Empty;

        [SerializeField]
        private string adUnitIpadId = string.Empty;

        private uint launchTime;
        private uint cooldown;

        private string moPubAdUnitId = string.Empty;
        private uint cooldownStartTime;
        /// <summary>
        /// Set only by the ShowLaunchAd coroutine and cleared by the next prefetch.
        /// </summary>
        private bool launchAdReady;
        /// <summary>
        /// True between the wrapper's interstitial-loaded event and the next ShowInterstitialAd
        /// call.
        /// </summary>
        private bool adIsReady;

        public int RequiredLevel { get; private set; }

        private AdManager adManager;

        public void Initialize(AdManager adManager)
        {
            // A copy of the CSV from an asset bundle, when one is found under the same name,
            // replaces the inspector asset.
            TextAsset cachedSettings = gtAssetBundleManager.LoadFile<TextAsset>(settings.name);
            if (cachedSettings != null)
            {
                settings = cachedSettings;
            }

            if (settings == null)
            {
                gtLogger.LogError("MoPub", "MoPub is missing a level csv in the inspector.");
            }

            List<List<string>> dataList = gtCSV.GetCSVDataFromTextAsset(settings);

            if (dataList != null)
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    List<string> line = dataList[i];

                    // Rows whose first cell is empty or starts with '#' are treated as comments
                    // and skipped.
                    if ((line[0].Length > 0 && line[0][0] == '#') || string.IsNullOrEmpty(line[0]))
                    {
                        continue;
                    }

                    int level = 0;
                    if (!int.TryParse(line[0], out level))
                    {
                        gtLogger.LogWarning("MoPub", "Failed to parse level in: {0}, line {1}", settings.name, i);
                    }

                    // Every data row overwrites RequiredLevel, launchTime and cooldown, so the
                    // last parsed row wins. A failed TryParse stores 0, for example level 0, which
                    // lets every player pass the level gate.
                    RequiredLevel = level;
                    
                    if (!uint.TryParse(line[1], out launchTime))
                    {
                        gtLogger.LogWarning("MoPub", "Failed to parse launch time in: {0}, line {1}", settings.name, i);
                    }

                    if (!uint.TryParse(line[2], out cooldown))
                    {
                        gtLogger.LogWarning("MoPub", "Failed to parse cooldown in: {0}, line {1}", settings.name, i);

                    }
                }
            }

            // The loaded event is static, so this subscription is not tied to the wrapper instance
            // existing.
            AAds_Wrapper.HandleOnInterstitialLoadedEvent += HandleonInterstitialLoadedEvent;
        }

        /// <summary>
        /// Returns true when a request was issued, not when an ad is available. It returns false
        /// while an ad is already loaded, which keeps one loaded ad from being replaced. The
        /// keywords string is passed to the wrapper as the interstitial placement id.
        /// </summary>
        public bool PrefetchInterstitialAd(string keywords, bool ignoreCooldown = false)
        {
            if (!adIsReady)
            {
                if (launchAdReady)
                {
                    launchAdReady = false;
                }

                if (!ignoreCooldown)
                {
                    // The cooldown start is stamped unless the caller asks to ignore it;
                    // FetchMoPubAd always uses the default and so always stamps it.
                    cooldownStartTime = gtTime.SecondsSince1970();
                }
                if (AAds_Wrapper.Instance != null)
                {
                    AAds_Wrapper.Instance.SetInterstitialPlacementId(keywords);
                }
                return true;
            }
            return false;
        }

        public void ShowInterstitialAd()
        {
            if (adIsReady)
            {
                // The flag is cleared before showing, so a second call with no new loaded event
                // does nothing.
                adIsReady = false;
                if (AAds_Wrapper.Instance != null)
                {
                    AAds_Wrapper.Instance.ShowInterstitialAd();
                }
            }
        }

        private void HandleonInterstitialLoadedEvent()
        {
            adIsReady = true;
        }

        private void HandleonInterstitialShownEvent()
        {
            GameManager gameManager = GameManager.Instance;
            gameManager.GetGtComponent<AudioManager>().Mute(true);
        }

        private void HandleonInterstitialDismissedEvent()
        {
            if (PlayerPrefs.GetInt("sound_is_off") == 0)
            {
                GameManager gameManager = GameManager.Instance;
                gameManager.GetGtComponent<AudioManager>().Mute(false);
            }
        }

        /// <summary>
        /// Reports an application open to MoPub using the inspector-set iTunes app id.
        /// </summary>
        private void HandleonInterstitialClickedEvent()
        {
            MoPub.reportApplicationOpen(ItunesAppId);
        }

        private IEnumerator ShowLaunchAd()
        {
            // Waits launchTime seconds, the value parsed from the settings CSV, before marking the
            // launch ad as ready.
            yield return new WaitForSeconds(launchTime);
            launchAdReady = true;
            yield break;
        }

        void OnDisable()
        {
            AAds_Wrapper.HandleOnInterstitialLoadedEvent -= HandleonInterstitialLoadedEvent;
        }
    }

    [SerializeField]
    private FyberManager fyberManager;
    [SerializeField]
    private AdColonyManager adColonyManager;
    [SerializeField]
    private UnityAdsManager unityAdsManager;
    [SerializeField]
    private ZenmetorMoPubManager moPubManager;

    public ZenmetorMoPubManager MoPubManagerRef
    {
        get { return moPubManager; }
    }

    /// <summary>
    /// SDKs start here only when the player already has an id; otherwise InitializeSDKs must be
    /// called later, once the id is assigned.
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        GameManager gameManager = GameManager.Instance;
        string playerId = gameManager.GetGtComponent<Player>().PlayerId;
        if (!string.IsNullOrEmpty(playerId))
        {
            InitializeSDKs();
        }
    }

    /// <summary>
    /// MoPub receives this AdManager as an argument. Its Initialize also loads the level gate that
    /// FetchMoPubAd relies on.
    /// </summary>
    public void InitializeSDKs()
    {
        fyberManager.Initialize();
        adColonyManager.Initialize();
        moPubManager.Initialize(this);
    }
    
    /// <summary>
    /// Passes the currency name straight to the wrapper and does nothing if the wrapper singleton
    /// is missing.
    /// </summary>
    public void LaunchOfferWall(string currencyName)
    {

        if (AAds_Wrapper.Instance != null)
        {
            AAds_Wrapper.Instance.LaunchFreeCredits(currencyName);
        }
       
    }

    /// <summary>
    /// Counts each successful view per type and starts a 24-hour window on the first one. For
    /// example, with type "coins" at time 1,000,000, coins_viewTimes goes from 0 to 1 and
    /// coins_resetTime becomes 1,086,400. Later views only raise the counter. Nothing is recorded
    /// when no network could play and the popup is shown.
    /// </summary>
    public void ShowRewardedAd(string type)
    {
        bool adShown = adColonyManager.ShowRewardedAd(type);
        if (!adShown)
        {
            adShown = unityAdsManager.ShowRewardedAd(type);
        }

        if (!adShown)
        {
            ShowNoVideosPopup();
        }
        else
        {
            GameManager gameManager = GameManager.Instance;
            VariableTable prefs = gameManager.GetGtComponent<VariableTable>();

            int viewTimes = prefs.GetValue(type + "_viewTimes");
            prefs.SetValue(type + "_viewTimes", viewTimes + 1); 

            if (viewTimes == 0)
            {
                prefs.SetValue(type + "_resetTime", (int)gtTime.SecondsSince1970() + 86400);
            }
        }
    }

    /// <summary>
    /// Requests an interstitial only if the sdk_mopub kill switch is off, the stored
    /// next_show_ad_time is not in the future, the player's level is at least RequiredLevel, and
    /// the ad_start variable equals 1. The result is PrefetchInterstitialAd's: whether a request
    /// was issued.
    /// </summary>
    public bool FetchMoPubAd(string keywords)
    {
        if (!KillSwitchManager.IsKilled("sdk_mopub"))
        {
            GameManager gameManager = GameManager.Instance;
            VariableTable prefs = gameManager.GetGtComponent<VariableTable>();
            if (prefs.GetValue("next_show_ad_time") > gtTime.SecondsSince1970())
            {
                return false;
            }
            if (gameManager.GetGtComponent<Player>().Data.CurrentLevel >= moPubManager.RequiredLevel && prefs.GetValue(ZenmetorMoPubManager.AdStartVar) == 1)
            {
                return moPubManager.PrefetchInterstitialAd(keywords);
            }
        }
        return false;
    }

    /// <summary>
    /// Plays only an ad that has already loaded; see ShowInterstitialAd.
    /// </summary>
    public void ShowMoPubAd()
    {
        moPubManager.ShowInterstitialAd();
    }

    public void ShowNoVideosPopup()
    {
        GameManager gameManager = GameManager.Instance;
        // Shows a simple popup with a single "ok" button and a null callback, so dismissing it
        // triggers nothing further.
        gameManager.GetGtComponent<PopupManager>().PopupSimple("No Videos", "There are no videos to show right now. Please try again later.", "ok", null
            , "popup_generic", true, false);
    }

    public override void DestroyComponent()
    {
        fyberManager.CleanUp();
    }
}
