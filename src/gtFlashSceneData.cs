using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The data of a flash scene file ("bl2d"): the customization slots of the character or place it
/// draws, each with the pieces it can show. The game manager keeps recently loaded ones in a cache,
/// evicting the one loaded longest ago.
/// </summary>
public class gtFlashSceneData
{
    /// <summary>
    /// The slots by name (CustomizationSlot values).
    /// </summary>
    public Hashtable slots = new Hashtable();

    /// <summary>
    /// Reads the scene file.
    /// </summary>
    public gtFlashSceneData(TextAsset sceneFile)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Real time (seconds since start) the data was last asked for.
    /// </summary>
    public float LastLoadedTime { get; private set; }

    public void UpdateLastLoadedTime()
    {
        LastLoadedTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The slot called slotName; null when the scene has none.
    /// </summary>
    public pellaNo.Rendering.CustomizationSlot GetSlot(string slotName)
    {
        if (slotName == null)
        {
            return null;
        }

        return slots[slotName] as pellaNo.Rendering.CustomizationSlot;
    }

    /// <summary>
    /// The piece called customizationName, from whichever slot has it; null when none does.
    /// </summary>
    public pellaNo.Rendering.Customization GetCustomization(string customizationName)
    {
        foreach (DictionaryEntry entry in slots)
        {
            pellaNo.Rendering.CustomizationSlot slot = entry.Value as pellaNo.Rendering.CustomizationSlot;
            if (slot == null)
            {
                continue;
            }

            for (int i = 0; i < slot.customizations.Count; ++i)
            {
                if (slot.customizations[i] != null && slot.customizations[i].name == customizationName)
                {
                    return slot.customizations[i];
                }
            }
        }

        return null;
    }
}
