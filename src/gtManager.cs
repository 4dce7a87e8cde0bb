using pellaNo.Manager;

/// <summary>
/// The running game manager as its concrete type: gtManager&lt;GameManager&gt;.Instance.
/// </summary>
public static class gtManager<T> where T : gtGameManager
{
    public static T Instance
    {
        get { return gtGameManager.Instance as T; }
    }
}
