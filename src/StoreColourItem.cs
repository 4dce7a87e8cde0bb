/*
 * Plain data record for a store colour entry: its ids and category, a Color that defaults to
 * white, level, soft and hard costs, weight, and exclusion data.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreColourItem
{
    public StoreColourItem() {
    
    }

    public List<string> Excludes;
    public int Level;
    public int SoftCost;
    public int HardCost;
    public string UniqueId = string.Empty;
    public string ColourCategory = string.Empty;
    public string ColourId = string.Empty;
    public Color Colour = Color.white;
    public bool Exclude;
    public int Weight;
}
