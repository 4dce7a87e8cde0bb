/*
 * Wraps the Upsight calls made at startup and on resume, skipped while the sdk_upsight kill switch
 * is on. Initialize reports an app open, registers for push notifications and requests app_launch
 * content. OnPause reports a new app open only on resume.
 */
using UnityEngine;
using Zenmetor.ZenmetorAnalytic;
using pellaNo.Analytics;

public class UpsightAnalytics {
    string appToken = string.Empty; //Key in a constant or gtGlobals for each platform
    string secretKey = string.Empty;

    public UpsightAnalytics() {
    }

    public void Initialize() {
        if (KillSwitchManager.IsKilled("sdk_upsight")) {
            return;
        }

        Upsight.requestAppOpen();
        Upsight.registerForPushNotifications();
        
        // initial content push
        Upsight.sendContentRequest("app_launch", true, true, null);
    }
    
    public void OnPause(bool pauseStatus) {
        if (KillSwitchManager.IsKilled("sdk_upsight")) {
            return;
        }

        if(pauseStatus == false)
            Upsight.requestAppOpen();
    }
}
