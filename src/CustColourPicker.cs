/*
 * Fills a container with colour swatches for one colour category and passes swatch clicks on to
 * the customization screen. Initialize must run once before Setup, because Setup draws swatches
 * from the pool that Initialize creates. Setup hides every current child of the container. It then
 * takes a pooled swatch for each colour that passes the filter, wires it to OnColourPicked and
 * marks it selected if it is the equipped colour. When the screen's callback accepts a pick, every
 * swatch's selection is cleared before the clicked swatch re-selects itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustColourPicker : MonoBehaviour 
{
    public delegate bool ColourPicked(StoreColourItem colourInfo);

    public CustColour ColourPrefab;
    public GameObject ColourContainer;

    CustScreen.ColourSelectedCallback callback;
    gtObjectPooler colourObjPool;
    bool isOpen;
    string displayedCustItem;

    public bool IsOpen { get { return isOpen; } set { isOpen = value; } }

    public void Initialize()
    {
        colourObjPool = new gtObjectPooler(20, ColourPrefab.gameObject, keep: true);
    }

    public void Setup(string colourCategory, List<StoreColourItem> colourInfos, CustomizationHandler customizationHandler, CustScreen.ColourSelectedCallback callback, CustItem selectedCustItem)
    {
        this.callback = callback;

        displayedCustItem = selectedCustItem.CustInfo.Name;

        for (int i = 0; i < ColourContainer.transform.childCount; i++)
        {
            ColourContainer.transform.GetChild(i).gameObject.SetActive(false);
        }

        // A "player_selected" value of 0 marks the player select screen, where colours above level
        // 1 are hidden. Colours flagged Exclude are hidden on every screen.
        bool isPlayerSelectScreen = GameManager.Instance.GetGtComponent<VariableTable>().GetValue("player_selected") == 0;

        for (int i = 0; i < colourInfos.Count; i++)
        {
            //--do some crazy filtering--
            if ((isPlayerSelectScreen && colourInfos[i].Level > 1) || (colourInfos[i].Exclude))
            {
                //exclude certain colours from player select screen
                continue;
            }

            GameObject colourObj = colourObjPool.GetPooledObject();
            var custColour = colourObj.GetComponent<CustColour>();

            custColour.Setup(colourInfos[i], customizationHandler, OnColourPicked);

            Player player = GameManager.Instance.GetGtComponent<Player>();

            // If the category has no equipped entry, no SetSelected call is made for this swatch
            // and only a warning is logged.
            if (player.CustomizationHandler.EquippedColours.ContainsKey(colourCategory))
            {
                custColour.SetSelected(player.CustomizationHandler.EquippedColours[colourCategory] == colourInfos[i].ColourId);
            }
            else
            {
                gtLogger.LogWarning("customization", "Player does not have a entry for colour category \"{0}\"", colourCategory);
            }

            colourObj.transform.SetParent(ColourContainer.transform);
            colourObj.transform.localScale = Vector3.one;
            colourObj.SetActive(true);
        }
    }

    public bool IsDisplayingCustomization(CustItem selectedCustItem)
    {
        // Compares by item name against the name stored by the last Setup call.
        return selectedCustItem.CustInfo.Name == displayedCustItem;
    }

    bool OnColourPicked(StoreColourItem colourInfo)
    {
        bool colourPicked = false;

        // With no callback set, the pick counts as refused and no swatch is deselected.
        if (callback != null)
        {
            colourPicked = callback.Invoke(colourInfo);
        }

        if (colourPicked)
        {
            DeselectAllColours();
        }

        return colourPicked;
    }

    void DeselectAllColours()
    {
        for (int i = 0; i < ColourContainer.transform.childCount; i++)
        {
            ColourContainer.transform.GetChild(i).gameObject.GetComponent<CustColour>().SetSelected(false);
        }
    }
}
