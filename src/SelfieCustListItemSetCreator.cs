/*
 * Packs several option cells into each list row, using the CellsSet items on the prefab as slots.
 */
using UnityEngine;

public class SelfieCustListItemSetCreator : SelfieCustListItemCreator {
    public override int GetCount() {
        // Rows are rounded up: 7 options with 3 cells per row give 3 rows, the last with two cells
        // hidden.
        return Mathf.CeilToInt((float) base.GetCount() / GetNumCellsPerItem());
    }

    protected override void SetUpCell(GameObject item, int index) {
        // Row index becomes the first option index: row 2 with 3 slots starts at option 6.
        index *= GetNumCellsPerItem();
        CellsSet cellsSet = item.GetComponent<CellsSet>();
        for (int i = 0; i < cellsSet.Items.Length; i++) {
            SetUpOptionCell(cellsSet.Items[i].GetComponent<SelfieCustOptionCell>(), index);
            index++;
        }
    }

    private int GetNumCellsPerItem() {
        int defaultCount = 1;
        CellsSet cellsSet = cellPrefab.GetComponent<CellsSet>();
        if (cellsSet != null && cellsSet.Items != null && cellsSet.Items.Length > 0) {
            defaultCount = cellsSet.Items.Length;
        }

        return defaultCount;
    }
}
