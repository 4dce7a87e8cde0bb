/// <summary>
/// Result of a framework manager's setup call (gtListManager.Init).
/// </summary>
public enum gtDefaultResults
{
    gtSuccess = 0,
    gtFailed
}
