/*
 * A static-component wrapper around Crittercism_Wrapper. Awake initialises only the first
 * instance, choosing the dev or prod id by build type, unless the sdk_crittercism kill switch is
 * on. Every other method does nothing until isInit is set. The player id is set once, and metadata
 * is accepted only after it.
 */
using UnityEngine;
using pellaNo.Objects;

public class gtCrittercism : gtStaticComponent<gtCrittercism> {
    bool isInit = false;
    bool isPlayerIdSet = false;
    
    [SerializeField] string devAppID = string.Empty;
    [SerializeField] string prodAppID = string.Empty;

    public override void Awake()
    {
        // Only the first instance initialises, and base.Awake runs for every instance except a
        // kill-switched first one, which returns before reaching it.
        if (gtCrittercism.Instance == null)
        {
            if (KillSwitchManager.IsKilled("sdk_crittercism")) {
                gtLogger.Log("CRITTERCISM killswitch is active");
                isInit = false;
                isPlayerIdSet = false;
                return;
            }

            if (pellaNo.gtApplication.IsDebugBuild())
            {
                InitCrittercism(devAppID);
                isInit = true;
                isPlayerIdSet = false;
            }
            else
            {
                InitCrittercism(prodAppID);
                isInit = true;
                isPlayerIdSet = false;
            }
        }
        
        base.Awake();
    }

    public void LogHandledException(System.Exception e)
    {
        if (!isInit)
            return;

        if(e != null)
            Crittercism_Wrapper.Instance.LogHandledException(e);
    }

    public void LogBreadcrumb(string crumb)
    {
        if (!isInit)
            return;

        if(!string.IsNullOrEmpty(crumb))
            Crittercism_Wrapper.Instance.LeaveBreadcrumb(crumb);
    }

    public void SetCrittercismPlayerId(string playerId)
    {
        if (!isInit)
            return;

        // Later calls with a different id are ignored once one has been set.
        if (!string.IsNullOrEmpty(playerId) && !isPlayerIdSet)
        {
            Crittercism_Wrapper.Instance.SetUsername(playerId);
            gtLogger.LogSuccess("Crittercism", "Crittercism User id seccesfully set to {0}", playerId);
            isPlayerIdSet = true;
        }
    }

    public void AddCrittercismMetaData(string key, string data)
    {
        // Metadata is dropped until SetCrittercismPlayerId has succeeded.
        if (!isInit || !isPlayerIdSet)
            return;

        if(!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(data))
            Crittercism_Wrapper.Instance.SetValue(data, key);
    }

    public void StartTrackingTransaction(string transactionName)
    {
        // Passing 0 with a non-empty name reaches BeginTransaction.
        StartTrackingTransaction(transactionName, 0);
    }

    public void StartTrackingTransaction(string transactionName, int value)
    {
        if (!isInit)
            return;

        if( ( !string.IsNullOrEmpty(transactionName) ) && ( value != 0 ) )
        {
        }
        else if( !string.IsNullOrEmpty(transactionName) )
        {
            Crittercism_Wrapper.Instance.BeginTransaction(transactionName);
        }
    }

    public void FinishTrackingTransaction(string transactionName, bool failed)
    {
        if (!isInit)
            return;

        if (!string.IsNullOrEmpty(transactionName))
        {
            // A failed transaction is reported with FailTransaction, and otherwise it ends
            // normally.
            if (failed)
            {
                Crittercism_Wrapper.Instance.FailTransaction(transactionName);
            }
            else
            {
                Crittercism_Wrapper.Instance.EndTransaction(transactionName);
            }
        }
    }

    #region Crittercism Initialization function
    void InitCrittercism(string appID)
    {
        Crittercism_Wrapper.Init(this.gameObject);
    }
    #endregion
}
