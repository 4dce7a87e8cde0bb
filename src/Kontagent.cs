/*
 * An analytics client that forwards events to KontagentBinding and, when it exists, to
 * CustomAndroidUtils. SDK calls are skipped while the sdk_kontagent kill switch is on. The
 * constructor opens a session in the test mode chosen by gtAnalyticsSettings and reports the app
 * version under "v_maj". OnPause stops the session on pause and reopens it on resume. LogEvent
 * drops any event whose name or string fields reach 32 characters, turns the extra parameters into
 * strings and sends the event to both outlets. Revenue goes only to CustomAndroidUtils, in cents.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Zenmetor.ZenmetorAnalytic;
using pellaNo;
using pellaNo.Analytics;

public class Kontagent : AnalyticsClientBase {
    string apiKey = string.Empty; //Key in a constant or gtGlobals
    bool isTestMode;

    public Kontagent() {
        if (KillSwitchManager.IsKilled("sdk_kontagent")) {
            return;
        }

        gtLogger.Log("analytics", "Kontagent starting up!");

        isTestMode = gtAnalyticsSettings.UseUpsightTesting;

        KontagentBinding.startSession(apiKey, isTestMode);

        // Report device information - game/app versions, OS, etc
        Dictionary<string, string> properties = new Dictionary<string, string>();
        properties.Add("v_maj", gtApplication.GetAppVersion());
        KontagentBinding.sendDeviceInformation(properties);
    }

    public void OnPause(bool pauseStatus)
    {
        if (KillSwitchManager.IsKilled("sdk_kontagent")) {
            return;
        }

        // True means the app is pausing, so the session closes; false means it is resuming, so a
        // new session starts with the same key and mode.
        if (pauseStatus)
            KontagentBinding.stopSession();
        else
            KontagentBinding.startSession(apiKey, isTestMode);
    }
    
    /// <summary>
    /// Null and empty strings pass. A 31-character string passes, while a 32-character one is
    /// logged as an error and rejected.
    /// </summary>
    public bool StringTooLongForKontagent(string str) {
        if(!string.IsNullOrEmpty(str) && str.Length >= 32) {
            gtLogger.LogError("analytics", "Kontagent logging event string " + str + " is too long! Strings should be below 32 characters");
            return true;
        }
        return false;
    }

    public override void LogEvent(string eventName, string st1, string st2, string st3, int level, int v, Dictionary<string, object> additionalParams) {
        if (KillSwitchManager.IsKilled("sdk_kontagent")) {
            return;
        }

        // The checks stop at the first string that is too long; it logs its error and the whole
        // event is dropped, so nothing partial is sent.
        if(StringTooLongForKontagent(eventName) || 
        StringTooLongForKontagent(st1) ||
        StringTooLongForKontagent(st2) ||
        StringTooLongForKontagent(st3))
            return;

        Dictionary<string, string> eventAdditionalParams = new Dictionary<string, string>();
        if(additionalParams != null) {
            foreach(KeyValuePair<string, object> param in additionalParams) {
                // Values are flattened with ToString because the outlets take string-to-string
                // maps.
                eventAdditionalParams[param.Key] = param.Value.ToString();
            }
        }

        // actual event logging
        if(CustomAndroidUtils.Instance != null) {
            // Only this outlet receives level and v; customEvent gets just the name and the
            // flattened parameters.
            CustomAndroidUtils.Instance.LogEvent(eventName,st1,st2,st3,level,v,eventAdditionalParams);
        }
        KontagentBinding.customEvent(eventName, eventAdditionalParams);
        gtLogger.Log("analytics", string.Format("Kontagent event sent: {0}, {1}, {2}, {3}, {4}, {5}", eventName, st1, st2, st3, v, (eventAdditionalParams != null ? "{" + string.Join(",", eventAdditionalParams.Select(kv => kv.Key + "=" + kv.Value).ToArray())  + "}" : "null")));
    }
    
    public void LogSessionStart() {
        if (KillSwitchManager.IsKilled("sdk_kontagent")) {
            return;
        }

        Dictionary<string, object> additionalParams = new Dictionary<string, object>();
        Player player = GameManager.Instance.GetGtComponent<Player>();
        LogEvent("SESSION_START", "APP", "SESSION_START", null, player.Data.CurrentLevel, 0, additionalParams);
    }

    public void LogSessionStop() {
        if (KillSwitchManager.IsKilled("sdk_kontagent")) {
            return;
        }

        Dictionary<string, object> additionalParams = new Dictionary<string, object>();
        Player player = GameManager.Instance.GetGtComponent<Player>();
        // Session start reports v as 0, while stop reports the session time from GameManager.
        LogEvent("SESSION_STOP", "APP", "SESSION_STOP", null, player.Data.CurrentLevel, GameManager.Instance.GetSessionTime(), additionalParams);
    }

    protected override void TrackRevenue(int val) {
        if (KillSwitchManager.IsKilled("sdk_kontagent")) {
            return;
        }

        if(CustomAndroidUtils.Instance != null) {
            CustomAndroidUtils.Instance.TrackRevenueInCents(val);
        }
    }
}
