/*
 * Shows one selectable colour swatch in the colour picker, along with its lock or price state.
 * Setup must run first: it stores the colour data and the picker's callback, tints the swatch and
 * draws the state. Clicks then ask the callback whether the colour was taken, and the answer sets
 * the selection ring.
 */
using UnityEngine;
using pellaNo.Rendering;
using pellaNo.Objects;
using pellaNo.UI;

public class CustColour : MonoBehaviour
{
    public gtImage ColourImage;
    public GameObject CostPlate;
    public GameObject CostIcon;
    public gtUIText CostText;
    public GameObject LockedIcon;
    public GameObject SelectCircle;

    StoreColourItem colourInfo;
    CustColourPicker.ColourPicked callback;
    bool selected;

    public void Setup(StoreColourItem colourInfo, CustomizationHandler customizationHandler, CustColourPicker.ColourPicked callback)
    {
        this.colourInfo = colourInfo;
        this.callback = callback;

        ColourImage.color = colourInfo.Colour;
        RefreshUI();
    }

    public void OnClicked()
    {
        // The picker's callback decides. When it returns true it has already deselected every
        // tile, so this tile ends up as the only one selected.
        bool colourPicked = callback.Invoke(colourInfo);
        SetSelected(colourPicked);
    }

    public void OnBuyButtonClicked()
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        // If the purchase fails, the popup names cash when the colour has any soft cost and gems
        // otherwise.
        if (player.PurchaseItem(colourInfo, null))
        {
            OnClicked();
        }
        else if (colourInfo.SoftCost > 0)
        {
            PopupManager.Instance.PopupNotEnoughCurrency("cash", colourInfo.SoftCost);
        }
        else
        {
            PopupManager.Instance.PopupNotEnoughCurrency("gems", colourInfo.HardCost);
        }
    }

    public void SetSelected(bool selected)
    {
        this.selected = selected;
        RefreshUI();
    }

    void RefreshUI()
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        SelectCircle.SetActive(selected);

        // The level lock is checked first, so a colour above the player's level shows text such as
        // "lv5" with no price icon, even if it has not been bought.
        if (colourInfo.Level > player.Data.CurrentLevel)
        {
            LockedIcon.SetActive(true);
            CostPlate.SetActive(true);
            CostIcon.SetActive(false);
            CostText.SetText("lv" + colourInfo.Level);
        }
        else if (!player.CustomizationHandler.IsItemUnlocked(colourInfo.ColourCategory, colourInfo.ColourId))
        {
            LockedIcon.SetActive(false);
            CostPlate.SetActive(true);
            CostIcon.SetActive(true);
            CostText.SetText(colourInfo.SoftCost.ToString());
        }
        else
        {
            LockedIcon.SetActive(false);
            CostPlate.SetActive(false);
        }
    }
}
