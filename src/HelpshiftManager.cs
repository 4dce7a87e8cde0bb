/*
 * Bridges the game to the Helpshift SDK, and every public SDK entry point returns early while the
 * sdk_helpshift kill switch is on. OnPostLoadInit fetches the SDK instance and, on iPhone only,
 * installs it, requests the notification count and tries to set the player id. updateMetaData
 * rebuilds the config map from the VariableTable on each call and sends it to the SDK. The map
 * tags the player by spend tier, store platform, jailbreak state and first-day play.
 * didReceiveNotificationCount turns a count string into a 0 or 1 HelpshiftNotification flag, and
 * the FAQ and conversation screens open only on iPhone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pellaNo.Objects;

public class HelpshiftManager : gtComponent {
    [SerializeField]
    private int firstDayThreshold = 10800; // Three hours in seconds

    private bool hasSetPlayerId;
    private Dictionary<string, object> configMap = new Dictionary<string, object>();
    private List<string> tags = new List<string>();

    Helpshift.HelpshiftSdk help;

    public override void OnPostLoadInit () {
        if (KillSwitchManager.IsKilled("sdk_helpshift")) {
            gtLogger.Log("HELPSHIFT killswitch is active");
            return;
        }

        base.name = "HelpshiftManager"; //helpshift uses this as game object we send messages to

        help = Helpshift.HelpshiftSdk.getInstance();

        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            help.install();
            help.getNotificationCount(true);
            setPlayerId();
        }
    }

    public void updateMetaData(string nothing) {
        if (KillSwitchManager.IsKilled("sdk_helpshift")) {
            return;
        }

        VariableTable VarTable = GameManager.Instance.GetGtComponent<VariableTable>();
        configMap.Clear(); //Clear data since we get called a lot
        tags.Clear();
        
        // Spend is stored in cents, so 12345 becomes 123.45, which is reported as "$123.45" and
        // tagged tier3.
        float moneyspent = VarTable.GetValue("moneyspent") * 0.01f; //Convert to dollars
        configMap.Add("lifetimeValue", "$" + moneyspent.ToString("0.00"));
        tags.Add(GetTierString(moneyspent));
        tags.Add(GetPlatformString());
        
        if (Integrity.IsJailbroken()) {
            tags.Add("rooted");
        }

        // Play time below firstDayThreshold (10800 seconds by default) counts as the first day,
        // and exactly 10800 does not.
        if (VarTable.GetValue("ttig") < firstDayThreshold) {
            tags.Add("isFirstDayOfPlaying");
        }
        
        configMap["hs-tags"] = tags;
        help.updateMetaData(configMap);
    }

    public void setPlayerId() {
        if (KillSwitchManager.IsKilled("sdk_helpshift")) {
            return;
        }

        // The id is set at most once. An empty id leaves hasSetPlayerId false, so a later call can
        // retry.
        if (Application.platform == RuntimePlatform.IPhonePlayer && !hasSetPlayerId) {
            string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;
            if (!string.IsNullOrEmpty(playerId)) {
                help.setUserIdentifier(playerId);
                hasSetPlayerId = true;
            }
        }
    }

    public void helpshiftSessionBegan(string message) {
    }
    
    public void helpshiftSessionEnded(string message) {
    }
    
    public void didReceiveNotificationCount(string count) {
        VariableTable VarTable = GameManager.Instance.GetGtComponent<VariableTable>();
        int iCount = 0;
        // A non-numeric string leaves iCount at 0, so the flag is cleared.
        int.TryParse(count, out iCount);
        
        if (iCount > 0) {
            VarTable.SetValue("HelpshiftNotification", 1);
        } else {
            VarTable.SetValue("HelpshiftNotification", 0);
        }
    }
    
    public void didReceiveInAppNotificationCount(string count) {
    }
    
    public void newConversationStarted(string message) {
    }
    
    public void userRepliedToConversation(string newMessage) {
    }

    public void ShowFAQs() {
        if (KillSwitchManager.IsKilled("sdk_helpshift")) {
            return;
        }
        
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            help.showFAQs();
        }
    }

    public void ShowConversation() {
        if (KillSwitchManager.IsKilled("sdk_helpshift")) {
            return;
        }
        
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            help.showConversation();
        }
    }

    /// <summary>
    /// Bounds are exclusive: exactly $50 is tier1 and $50.01 is tier2, while zero or negative spend
    /// stays tier0.
    /// </summary>
    private string GetTierString(float dollars) {
        string tierStr = "tier0";
        if (dollars > 500.0f) { // If over $500
            tierStr = "tier4";
        } else if (dollars > 100.0f) { // If over $100
            tierStr = "tier3";
        } else if (dollars > 50.0f) { // If over $50
            tierStr = "tier2";
        } else if (dollars > 0.0f) { // If over $0
            tierStr = "tier1";
        }
        return tierStr;
    }
    
    /// <summary>
    /// Other platforms keep their enum name, for example "WindowsEditor".
    /// </summary>
    private string GetPlatformString() {
        RuntimePlatform runtimePlatform = Application.platform;
        string platform = runtimePlatform.ToString();
        if (runtimePlatform == RuntimePlatform.IPhonePlayer) {
            platform = "apple";
        } else if (runtimePlatform == RuntimePlatform.Android) {
            platform = "google";
        }
        return platform;
    }
}
