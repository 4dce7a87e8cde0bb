/*
 * A gtComponent with player and NPC customization-list queries. Each query logs an error through
 * gtLogger and returns null to its caller.
 */
using System.Collections.Generic;
using pellaNo.Objects;

public class Customizations : gtComponent
{
    public List<string> GetAvailablePlayerCustomizations() {
        gtLogger.LogError("Customizations.GetAvailablePlayerCustomizations() is not implemented, yet!");
        return null;
    }
    public List<string> GetAvailableNPCCustomizations() {
        gtLogger.LogError("Customizations.GetAvailableNPCCustomizations() is not implemented, yet!");
        return null;
    }
}
