/*
 * Plain data record for one store item. It holds the category, name, level and Hidden value,
 * required and excluded cust lists, icons and promo id, and separate soft and hard costs for
 * normal, sale, gift and NPC purchase, plus NPC and third-party flags.
 */
using UnityEngine;

public class StoreItem
{
    public StoreItem() {
    
    }

    public string CategoryId = string.Empty;
    public string[] RequiredCusts;
    public string[] ExcludedCusts;
    public string Name = string.Empty;
    public double CurrencyBonus;
    public int Level;
    public int Hidden;
    public string ColourCategory = string.Empty;
    public bool NoNpc;
    public int NpcRelValue;
    public string PromoId = string.Empty;
    public string SpecialIcon = string.Empty;
    public string HeaderIcon = string.Empty;
    public int SoftCost;
    public int HardCost;
    public int SaleSoftCost;
    public int SaleHardCost;
    public int GiftSoftCost;
    public int GiftHardCost;
    public int NpcSoftCost;
    public int NpcHardCost;
    public bool NpcWearable;
    public int Weight;
    public bool ThirdPartyItem;
}
