/*
 * Feeds a pooled scroll list with option cells: SetItems stores the option list and rebuilds the
 * container, and the scroll rect then calls GetCount, GetItemHeight and GetItem for the rows it
 * shows. SetUp must be called first so cells get the data source, engine and selection callbacks.
 * Every row comes from a single prefab registered in Start under one pool key.
 */
using System.Collections.Generic;
using pellaNo.UI;
using UnityEngine;

public class SelfieCustListItemCreator : MonoBehaviour, gtScrollRectItemCreator {
    private const string CellKey = "cell";

    [SerializeField] private gtScrollRect scrollRect;
    [SerializeField] protected GameObject cellPrefab;

    private List<ISelfieCustData> data;
    private SelfieCustOptionCell.CellDelegate onCellSelected;
    private SelfieCustOptionCell.CellDelegate onBuySelected;
    private SelfieCustDataSource selfieDataSource;
    private SelfieEngine selfieEngine;

    void Start() {
        scrollRect.SetItemPools(new Dictionary<string, GameObject> { {CellKey, cellPrefab} });
    }

    public void SetUp(SelfieCustDataSource selfieDataSource, SelfieEngine selfieEngine, SelfieCustOptionCell.CellDelegate onCellSelected, SelfieCustOptionCell.CellDelegate onBuySelected) {
        this.selfieDataSource = selfieDataSource;
        this.selfieEngine = selfieEngine;
        
        this.onCellSelected = onCellSelected;
        this.onBuySelected = onBuySelected;
    }

    public void SetItems(List<ISelfieCustData> data) {
        this.data = data;
        scrollRect.RefreshContainer(null, false);
    }

    public void UpdateItems() {
        scrollRect.RefreshObjects();
    }

    public virtual int GetCount() {
        return data == null ? 0 : data.Count;
    }

    /// <summary>
    /// All rows share the prefab's height, so index is ignored.
    /// </summary>
    public float GetItemHeight(int index) {
        return cellPrefab.GetComponent<RectTransform>().rect.height;
    }

    public GameObject GetItem(gtScrollRect scrollRect, int index) {
        // Only the upper bound is checked, and data must be set before the scroll rect asks for
        // items.
        if (index >= data.Count) {
            gtLogger.LogError("Trying to show an item that is out of bounds!");
            return null;
        }
        
        GameObject item = scrollRect.GetPooledItem(CellKey);
        SetUpCell(item, index);
        return item;
    }

    protected virtual void SetUpCell(GameObject item, int index) {
        SetUpOptionCell(item.GetComponent<SelfieCustOptionCell>(), index);
    }

    protected void SetUpOptionCell(SelfieCustOptionCell cell, int index) {
        // Indexes past the end occur when a row of several cells is only partly filled; those
        // cells are hidden.
        cell.gameObject.SetActive(index < data.Count);
        if (index >= data.Count) { return; }

        // Reference comparison: a recycled cell already showing this option skips the full SetUp,
        // but its selected and purchased state below is refreshed every time.
        if (cell.CustOption != data[index]) {
            cell.SetUp(data[index], onCellSelected, onBuySelected);
        }
        // Owned means bought, or both costs zero or less: HardCost 0 and SoftCost 0 is free,
        // HardCost 5 and SoftCost 0 is not.
        bool isPurchased = selfieDataSource.IsOptionPurchased(cell.CustOption) || 
                          (cell.CustOption.HardCost <= 0 && cell.CustOption.SoftCost <= 0);
        cell.SetSelected(selfieEngine.HasOption(cell.CustOption), isPurchased);
    }
}
