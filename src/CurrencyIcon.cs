/*
 * Serializable pair of one currency's sprites at normal and 2x scale.
 */
using UnityEngine;

[System.Serializable]
public class CurrencyIcon
{
    public Sprite currencyIcon;
    public Sprite currencyIcon2x;
}
