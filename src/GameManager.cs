using UnityEngine;
using pellaNo.Manager;
using pellaNo.GameSystems;

/// <summary>
/// The game's manager: the gtGameManager on the boot scene's object. On top of the base it counts
/// sessions and play time (kept in PlayerPrefs; the total is mirrored into the variable "ttig"),
/// answers the tutorial state, pays costs in any player value (cash, gems, ...), registers the
/// game's debug console commands once its components exist, and has the player's messages checked.
/// </summary>
public class GameManager : gtGameManager
{
    private const string SessionsPrefsKey = "sessions";
    private const string TotalTimePrefsKey = "total_time_in_game";
    private const string TotalTimeVariable = "ttig";
    private const string TutorialDoneVariable = "kk_tutorial_done";

    private float sessionStartTime;
    /// <summary>Game time of the last look for messages (-1: none yet).</summary>
    private float lastMessageCheckTime = -1f;
    /// <summary>Seconds of this session already added to the stored total.</summary>
    private int sessionSecondsStored;

    public static new GameManager Instance
    {
        get { return gtGameManager.Instance as GameManager; }
    }

    /// <summary>
    /// Number of times the game has been started on this device, this start included.
    /// </summary>
    public int Sessions
    {
        get { return PlayerPrefs.GetInt(SessionsPrefsKey, 0); }
    }

    /// <summary>
    /// True once the tutorial quest line has set the variable "kk_tutorial_done" to 1.
    /// </summary>
    public bool IsTutorialDone
    {
        get
        {
            gtVariableTable variables = GetGtComponent<gtVariableTable>();
            return variables != null && variables.GetValue(TutorialDoneVariable) == 1;
        }
    }

    /// <summary>Seconds since this session started.</summary>
    public int GetSessionTime()
    {
        return System.Math.Max(0, (int)(Time.realtimeSinceStartup - sessionStartTime));
    }

    /// <summary>Seconds played on this device over all sessions, this one included.</summary>
    public uint GetTotalTimeInGame()
    {
        int total = PlayerPrefs.GetInt(TotalTimePrefsKey, 0) + GetSessionTime() - sessionSecondsStored;
        return (uint)System.Math.Max(0, total);
    }

    /// <summary>
    /// "energy" is the base's; any other player value (cash, gems, ...) is checked against the
    /// player's amount; unknown names fall to the base.
    /// </summary>
    public override bool CheckCost(string costName, int amount)
    {
        gtPlayerData data = GetPlayerDataFor(costName);
        if (data != null)
        {
            return data.GetValue(costName) >= amount;
        }
        return base.CheckCost(costName, amount);
    }

    /// <summary>
    /// Takes the amount from the player value when the player has enough; false (and nothing
    /// spent) otherwise.
    /// </summary>
    public override bool SpendCost(string costName, int amount)
    {
        gtPlayerData data = GetPlayerDataFor(costName);
        if (data != null)
        {
            if (data.GetValue(costName) < amount)
            {
                return false;
            }
            data.DecrementValue(costName, amount);
            return true;
        }
        return base.SpendCost(costName, amount);
    }

    protected override void OnStart()
    {
        base.OnStart();

        PlayerPrefs.SetInt(SessionsPrefsKey, Sessions + 1);
        sessionStartTime = Time.realtimeSinceStartup;
        sessionSecondsStored = 0;
        gtLogger.Log("managers", "Session {0} started.", Sessions);
    }

    /// <summary>
    /// The console commands are added when loading completes: DebugCommandManager's need the game
    /// components (SocialManager), and the framework's (torveLioCommands, which Awake adds only in a
    /// debug build) come with them. Both only register once.
    /// </summary>
    protected override void LoadComplete()
    {
        base.LoadComplete();
        StoreTimeInGame();
        SetupDebugCommands();
        DebugCommandManager.AddCommands();
    }

    /// <summary>
    /// Once loaded and in its scene (the popups the handlers make go with a scene change), looks for
    /// this player's messages every message_check_delay seconds (once the player has an id, that is a
    /// message box).
    /// </summary>
    protected override void OnUpdate(bool isLoading)
    {
        base.OnUpdate(isLoading);
        if (isLoading || gtSceneManager.Instance.TransitionStage != gtSceneManager.TransitionType.InScene || (lastMessageCheckTime >= 0f && Time.time - lastMessageCheckTime < GetMessageCheckDelay()))
        {
            return;
        }

        lastMessageCheckTime = Time.time;
        MessagingManager messaging = GetGtComponent<MessagingManager>();
        gtPlayer player = GetGtComponent<gtPlayer>();
        if (messaging != null && player != null && !string.IsNullOrEmpty(player.PlayerId))
        {
            messaging.Check();
        }
    }

    protected override void OnLoseFocus()
    {
        StoreTimeInGame();
        base.OnLoseFocus();
    }

    protected override void OnAppExit()
    {
        StoreTimeInGame();
        base.OnAppExit();
    }

    /// <summary>
    /// The player data when costName is one of its values other than energy, else null.
    /// </summary>
    private gtPlayerData GetPlayerDataFor(string costName)
    {
        if (string.IsNullOrEmpty(costName) || costName == "energy")
        {
            return null;
        }

        gtPlayer player = GetGtComponent<gtPlayer>();
        if (player == null || player.Data == null || !player.Data.PlayerHasValue(costName))
        {
            return null;
        }
        return player.Data;
    }

    /// <summary>
    /// Adds the session time not yet stored to the total in PlayerPrefs, and copies the total into
    /// the variable "ttig" (read by the support component).
    /// </summary>
    private void StoreTimeInGame()
    {
        int sessionSeconds = GetSessionTime();
        int total = PlayerPrefs.GetInt(TotalTimePrefsKey, 0) + sessionSeconds - sessionSecondsStored;
        PlayerPrefs.SetInt(TotalTimePrefsKey, total);
        sessionSecondsStored = sessionSeconds;

        gtVariableTable variables = GetGtComponent<gtVariableTable>();
        if (variables != null)
        {
            variables.SetValue(TotalTimeVariable, total);
        }
    }
}
