using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using pellaNo.Utilities;

/// <summary>
/// The data of a flash scene file ("bl2d"): the customization slots of the character or place it
/// draws, each with the pieces it can show, and the scene's markers. The renderer is not rebuilt,
/// so only what the game reads is kept; nothing is drawn. The game manager keeps recently loaded
/// ones in a cache, evicting the one loaded longest ago.
/// </summary>
public class gtFlashSceneData
{
    /// <summary>
    /// A named point of the scene (see gtMarker): its place, scale and sorting.
    /// </summary>
    public class MarkerData
    {
        public string name;
        public Vector3 position;
        public Vector3 scale = Vector3.one;
        public string sortingLayer = "Default";
        public int sortOrder;
    }

    /// <summary>
    /// The slots by name (CustomizationSlot values).
    /// </summary>
    public Hashtable slots = new Hashtable();

    /// <summary>
    /// The scene's markers, in file order.
    /// </summary>
    public List<MarkerData> markers = new List<MarkerData>();

    /// <summary>
    /// Reads the scene file, one row a slot or a marker; rows starting with # are comments:
    /// slot,name,colour_category,piece;piece;... where a piece is name[:icon[:tint[:slot|slot...]]]
    /// (its icon's name, the icon's hex tint, the slots it takes off when worn)
    /// marker,name,x,y,scale_x,scale_y,sorting_layer,sort_order
    /// </summary>
    public gtFlashSceneData(TextAsset sceneFile)
    {
        List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(sceneFile);
        for (int i = 0; i < rows.Count; ++i)
        {
            List<string> row = rows[i];
            if (row[0].StartsWith("#"))
            {
                continue;
            }

            if (row[0] == "slot" && row.Count >= 4)
            {
                pellaNo.Rendering.CustomizationSlot slot = new pellaNo.Rendering.CustomizationSlot();
                slot.name = row[1];
                slot.ColourCategory = row[2];
                foreach (string piece in row[3].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = piece.Split(':');
                    pellaNo.Rendering.Customization customization = new pellaNo.Rendering.Customization();
                    customization.name = parts[0];
                    customization.slot = slot.name;
                    customization.icon = parts.Length > 1 ? parts[1] : string.Empty;
                    customization.iconColor = parts.Length > 2 && parts[2] != string.Empty ? gtConvert.ConvertStringToColor(parts[2]) : Color.white;
                    customization.excludeSlots.AddRange(parts.Length > 3 ? parts[3].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries) : new string[0]);
                    slot.customizations.Add(customization);
                }
                slots[slot.name] = slot;
            }
            else if (row[0] == "marker" && row.Count >= 8)
            {
                MarkerData marker = new MarkerData();
                marker.name = row[1];
                marker.position = new Vector3(ParseFloat(row[2]), ParseFloat(row[3]), 0f);
                marker.scale = new Vector3(ParseFloat(row[4]), ParseFloat(row[5]), 1f);
                marker.sortingLayer = row[6];
                marker.sortOrder = (int)ParseFloat(row[7]);
                markers.Add(marker);
            }
            else
            {
                gtLogger.LogWarning("flash", "Scene file {0}: row {1} is neither a slot nor a marker.", sceneFile.name, i + 1);
            }
        }

        UpdateLastLoadedTime();
    }

    static float ParseFloat(string text)
    {
        float value;
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        return value;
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
