/// <summary>
/// Fixed values of the framework.
/// </summary>
public static class gtConst
{
    /// <summary>
    /// The player values the framework itself reads (gtPlayerData): the default of the game
    /// manager's player value list, to which a game adds its own.
    /// </summary>
    public static readonly string[] HardcodedValues = new string[] { "energy", "xp", "cash", "gems" };
}
