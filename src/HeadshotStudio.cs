using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// Makes and serves the small portrait pictures (headshots) of the player and the NPCs, by id:
/// loading one is asynchronous, a caller that no longer wants it cancels, and a caller that is
/// done with a texture releases it.
/// The renderer is not rebuilt, so a headshot is a blank texture, made and kept per character; a
/// load hands out a copy of it (made first when the character has none yet), on the next frame.
/// </summary>
public class HeadshotStudio : gtComponent
{
    /// <summary>Side of a headshot, in pixels.</summary>
    private const int HeadshotSize = 128;

    private readonly Dictionary<string, Texture2D> headshots = new Dictionary<string, Texture2D>();
    private readonly List<KeyValuePair<string, Action<Texture2D>>> pendingLoads = new List<KeyValuePair<string, Action<Texture2D>>>();

    /// <summary>
    /// Renders the headshot of the NPC, or of the player when npc is null.
    /// </summary>
    public void GenerateHeadshot(NPC npc)
    {
        if (KillSwitchManager.IsKilled(KillSwitchManager.HEADSHOTS_SAVE))
        {
            gtLogger.Log("headshots", "Headshots are switched off; none is made.");
            return;
        }

        string id = npc != null ? npc.UniqueId : GameManager.Instance.GetGtComponent<Player>().PlayerId;
        if (string.IsNullOrEmpty(id))
        {
            gtLogger.LogWarning("headshots", "No character id to make a headshot for.");
            return;
        }

        MakeHeadshot(id);
        gtLogger.Log("headshots", "Made the headshot of {0}.", id);
    }

    /// <summary>
    /// True when a headshot for the id has been made.
    /// </summary>
    public bool HeadshotExists(string id)
    {
        return !string.IsNullOrEmpty(id) && headshots.ContainsKey(id);
    }

    /// <summary>
    /// Loads the headshot for the id; onLoaded gets the texture.
    /// </summary>
    public void LoadHeadshot(string id, Action<Texture2D> onLoaded)
    {
        if (string.IsNullOrEmpty(id) || onLoaded == null)
        {
            return;
        }

        if (KillSwitchManager.IsKilled(KillSwitchManager.HEADSHOTS_LOAD))
        {
            gtLogger.Log("headshots", "Headshot loading is switched off; {0} is not loaded.", id);
            return;
        }

        pendingLoads.Add(new KeyValuePair<string, Action<Texture2D>>(id, onLoaded));
    }

    /// <summary>
    /// Stops a load started with the same id and callback; the callback is not called.
    /// </summary>
    public void CancelLoadHeadshot(string id, Action<Texture2D> onLoaded)
    {
        pendingLoads.RemoveAll(load => load.Key == id && load.Value == onLoaded);
    }

    /// <summary>
    /// Gives back a texture got from LoadHeadshot.
    /// </summary>
    public void ReleaseHeadshot(Texture2D headshot)
    {
        if (headshot != null)
        {
            Destroy(headshot);
        }
    }

    /// <summary>
    /// Finishes the loads asked for before this frame.
    /// </summary>
    protected override void OnUpdate()
    {
        if (pendingLoads.Count == 0)
        {
            return;
        }

        List<KeyValuePair<string, Action<Texture2D>>> loads = new List<KeyValuePair<string, Action<Texture2D>>>(pendingLoads);
        pendingLoads.Clear();
        for (int i = 0; i < loads.Count; ++i)
        {
            Texture2D kept;
            if (!headshots.TryGetValue(loads[i].Key, out kept))
            {
                kept = MakeHeadshot(loads[i].Key);
            }

            Texture2D copy = new Texture2D(kept.width, kept.height);
            copy.name = kept.name;
            loads[i].Value(copy);
        }
    }

    private Texture2D MakeHeadshot(string id)
    {
        Texture2D headshot = new Texture2D(HeadshotSize, HeadshotSize);
        headshot.name = id;
        headshots[id] = headshot;
        return headshot;
    }
}
