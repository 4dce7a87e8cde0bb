using UnityEngine;

/// <summary>
/// Feeds a gtScrollRect: how many items the list has, how tall each is, and the object that
/// shows an item when it scrolls into view.
/// </summary>
public interface gtScrollRectItemCreator
{
    int GetCount();

    float GetItemHeight(int index);

    GameObject GetItem(gtScrollRect scrollRect, int index);
}
