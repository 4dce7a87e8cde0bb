/// <summary>
/// Runs callbacks queued from other threads on the main thread (MainThreadCallbackPump).
/// </summary>
public interface IMainThreadCallbackPump
{
}
