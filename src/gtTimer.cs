using UnityEngine;

/// <summary>
/// The framework's frame clock. The game manager creates it at start (Awake) and updates it once a
/// frame, and also from load steps that hold the frame for a while, so it always knows the real
/// time of the last update. No code in the game registers timed callbacks with it, so an update
/// only advances the clock.
/// </summary>
public static class gtTimer
{
    static bool created = false;
    static float lastUpdateTime = 0f;

    /// <summary>
    /// Starts the clock (again, after a restart).
    /// </summary>
    public static void Create()
    {
        created = true;
        lastUpdateTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Advances the clock to now; does nothing before Create.
    /// </summary>
    public static void Update()
    {
        if (!created)
        {
            return;
        }

        lastUpdateTime = Time.realtimeSinceStartup;
    }
}
