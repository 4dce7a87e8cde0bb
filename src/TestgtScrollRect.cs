/*
 * Test data source for gtScrollRect: a shuffled list of thirty cell type names picks the prefab
 * and height for each row. Items are taken from the scroll rect's per-type pools.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestgtScrollRect : MonoBehaviour, gtScrollRectItemCreator
{
    public GameObject cellPrefab1;
    public GameObject cellPrefab2;
    public gtScrollRect rektScroller;

    private List<string> cellTypes = new List<string>();
    private Dictionary<string, GameObject> prefabMap = new Dictionary<string, GameObject>();

    void Awake()
    {
        prefabMap["cellPrefab1"] = cellPrefab1;
        prefabMap["cellPrefab2"] = cellPrefab2;

        for (int i = 0; i < 20; ++i)
        {
            cellTypes.Add("cellPrefab1");
        }
        for (int i = 0; i < 10; ++i)
        {
            cellTypes.Add("cellPrefab2");
        }
        // Fisher-Yates shuffle: the int form of Random.Range excludes the upper bound, so each
        // slot swaps with itself or a later slot.
        for (int i = 0; i < cellTypes.Count - 1; ++i)
        {
            int randomItem = Random.Range(i, cellTypes.Count);
            string temp = cellTypes[i];
            cellTypes[i] = cellTypes[randomItem];
            cellTypes[randomItem] = temp;
        }
    }

    void Start()
    {
        // Pools must be registered before RefreshContainer asks for items by type name.
        rektScroller.SetItemPools(prefabMap);
        rektScroller.RefreshContainer(null, false);
    }

    public int GetCount() { return cellTypes.Count; }

    public float GetItemHeight(int position)
    {
        GameObject prefab = prefabMap[cellTypes[position]];
        return prefab.GetComponent<RectTransform>().rect.height;
    }

    public GameObject GetItem(gtScrollRect scrollRect, int position)
    {
        GameObject instance = scrollRect.GetPooledItem(cellTypes[position]);
        return instance;
    }
}
