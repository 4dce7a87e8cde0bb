using pellaNo.GameSystems;

/// <summary>
/// The game's navigation button: a gtNavigationButton that knows whether it is the way toward the
/// player's next goal.
/// </summary>
public class NavigationButton : gtNavigationButton
{
    /// <summary>Whether this button leads toward the location of the player's next goal.</summary>
    public bool ClosestNode { get; private set; }
}
