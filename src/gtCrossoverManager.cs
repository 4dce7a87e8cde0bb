using System;
using pellaNo.Objects;

/// <summary>
/// The framework side of cross-promotion with the maker's other games: the ids shared with them.
/// </summary>
public class gtCrossoverManager : gtComponent
{
    /// <summary>
    /// Leaves the player id where the other games can read it (on losing focus).
    /// </summary>
    public virtual void SavePlayerIdToSharedData()
    {
        throw new NotImplementedException();
    }
}
