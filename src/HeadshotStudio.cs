using System;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// Makes and serves the small portrait pictures (headshots) of the player and the NPCs, by id:
/// loading one is asynchronous, a caller that no longer wants it cancels, and a caller that is
/// done with a texture releases it.
/// </summary>
public class HeadshotStudio : gtComponent
{
    /// <summary>
    /// Renders the headshot of the NPC, or of the player when npc is null.
    /// </summary>
    public void GenerateHeadshot(NPC npc)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// True when a headshot for the id has been made.
    /// </summary>
    public bool HeadshotExists(string id)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Loads the headshot for the id; onLoaded gets the texture.
    /// </summary>
    public void LoadHeadshot(string id, Action<Texture2D> onLoaded)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Stops a load started with the same id and callback; the callback is not called.
    /// </summary>
    public void CancelLoadHeadshot(string id, Action<Texture2D> onLoaded)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Gives back a texture got from LoadHeadshot.
    /// </summary>
    public void ReleaseHeadshot(Texture2D headshot)
    {
        throw new NotImplementedException();
    }
}
