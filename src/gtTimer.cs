/// <summary>
/// The framework's frame clock. The game manager creates it at start (Awake) and updates it once a
/// frame, and also from load steps that hold the frame for a while. No code in the game registers
/// timed callbacks with it or reads its time, so both calls do nothing.
/// </summary>
public static class gtTimer
{
    /// <summary>
    /// Called at start (and again after a restart).
    /// </summary>
    public static void Create()
    {
    }

    /// <summary>
    /// Called once a frame.
    /// </summary>
    public static void Update()
    {
    }
}
