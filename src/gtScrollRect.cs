using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using pellaNo;

/// <summary>
/// Scroll view that keeps position data for every row but only keeps objects for rows inside the
/// viewport, and reuses hidden ones through pools.
/// </summary>
public class gtScrollRect : ScrollRect {

    // In order to keep from instantiating and destroying a lot of objects in a scroll rect, a lot of data is kept in memory
    private struct ItemData
    {
        /// <summary>
        /// Distance from the top of the content down to the row's top edge.
        /// </summary>
        public float minY;      // Beginning slot is 0
        public float height;    // Only ideal if elements are constant
    }

    private struct ItemInstance
    {
        public int index;
        public GameObject instance;    // Reference to object that is instantiated in the viewport
    }

    // Holds data of the elements
    private List<ItemData> itemsInformation = new List<ItemData>();

    // Holds instances of the elements that are visible in the viewport
    private List<ItemInstance> itemInstances = new List<ItemInstance>();

    // Used to retrieve width and height properties of the viewport
    private RectTransform scrollRectT;

    private float objHeight;

    private gtScrollRectItemCreator scrollRectItemCreator;
    public GameObject ItemCreator;

    // =========================
    // Item Pool Stuff
    // =========================
    private Dictionary<string, gtObjectPooler> itemPoolers = new Dictionary<string, gtObjectPooler>();

    protected override void Awake()
    {
        base.Awake();
		// Only set up in play mode, so the editor preview does not need an item creator.
		if(Application.isPlaying == true)
		{
			scrollRectItemCreator = ItemCreator.GetComponent (typeof(gtScrollRectItemCreator)) as gtScrollRectItemCreator;

			if (scrollRectItemCreator == null)
			{
				gtLogger.LogError("gui", "gtScrollRect Container does not implement the gtScrollRectContainer interface.");
				// Without a creator the value-changed listener is never added, so scrolling will
				// not update rows.
				return;
			}

			onValueChanged.AddListener(Scrolled);

			scrollRectT = gameObject.GetComponent<RectTransform> ();
			if (scrollRectT == null)
				gtLogger.LogError("gui", "No RectTransform attached to the gtScrollRect GameObject");

			// Starts the content scrolled to the top.
			content.anchoredPosition = new Vector2 (0f, 0f);
		}
    }

    // =========================
    // Item Pool Stuff
    // =========================
    public void SetItemPools(Dictionary<string, GameObject> prefabMap)
    {
        // A key that appears again replaces the earlier pool for that key.
        foreach(var pair in prefabMap)
        {
            // Create a pool for each prefab in our map
            itemPoolers[pair.Key] = new gtObjectPooler(5, pair.Value, true, true);
        }
    }

    public GameObject GetPooledItem(string identifier)
    {
        if(!itemPoolers.ContainsKey(identifier))
        {
            gtLogger.LogError("gtScrollRect", "gtScrollRect is not managing item prefab with identifier: " + identifier);
            return null;
        }

        // The object is parented to the content and reset to unit scale, because reparenting can
        // leave it with the old parent's scale.
        GameObject instance = itemPoolers[identifier].GetPooledObject();
        instance.transform.SetParent(content);
        instance.transform.localScale = Vector3.one;
        instance.SetActive(true);
        return instance;
    }
    
    // MUST BE CALLED ON START FOR DYNAMIC ELEMENTS
    // THIS WILL NOT WORK WITH ELEMENTS THAT HAVE DIFFERENT HEIGHT IN CONTAINER
    public void RefreshContainer(RectTransform[] rectsToAdd = null, bool top = false) {
        
        // Disable all children in container
        DisableAllItems();

        // Get the number of elements in the ScrollRect
        int noElems = scrollRectItemCreator.GetCount();

        // Information about the elements
        itemsInformation.Clear ();

        // With no rows the content height is left as it was and no rows are shown.
        if (noElems <= 0)
            return;

        // This holds the minY position of an element, because miY is without children rects
        float curMinY = 0f;

        // Extra rects placed on top move every row down by their total height; when not on top
        // they only add to the content height below.
        if (rectsToAdd != null && top)
        {
            foreach (RectTransform child in rectsToAdd)
            {
                curMinY += child.rect.height;
            }
        }
        
        for (int i = 0; i < noElems; i++)
        {
            // Holds data about the element's position
            ItemData id = new ItemData () ;
            id.minY = curMinY;
            id.height = scrollRectItemCreator.GetItemHeight(i);
            
            // Add element
            itemsInformation.Add (id);
            curMinY += id.height;	// Holds the minimum height the content rect should hold
        }

        if (rectsToAdd != null && !top)
        {
            foreach (RectTransform child in rectsToAdd)
            {
                curMinY += child.rect.height;
            }
        }

        // The content height is the sum of all rows and extra rects, which sets how far the view
        // can scroll.
        content.sizeDelta = new Vector2(content.sizeDelta.x, curMinY);

        UpdateItems ();
    }

    // Called everytime scrollrect is scrolled
    public void Scrolled(Vector2 scrollPos)
    {
        UpdateItems ();
    }

    // Called when we want to update the objects in the scroll rect.
    public void RefreshObjects()
    {
        DisableAllItems();

        UpdateItems ();
    }

    public List<GameObject> GetVisibleObjects()
    {
        List<GameObject> itemsOut = new List<GameObject>();
        foreach(ItemInstance instance in itemInstances)
        {
            itemsOut.Add(instance.instance);
        }
        return itemsOut;
    }

    // Updates what's instantiated in the viewport
    void UpdateItems()
    {
        // Get indices of what's visible
        int start, end;
        GetVisibleStartEndIndices (out start, out end);

        // List of indices that should be visible
        List<int> showIndices = new List<int>();
        for (int i = start; i <= end; i++) {
            showIndices.Add (i);
        }

        // List of objects to remove
        List<ItemInstance> instancesToRemove = new List<ItemInstance>();

        // Handle current visible indices
        for (int i = 0; i < itemInstances.Count; i++) {
            ItemInstance ii = itemInstances [i];
            // Rows outside the visible range are turned off rather than destroyed so they can be
            // reused.
            if (ii.index < start || ii.index > end) {
                ii.instance.SetActive(false);
                instancesToRemove.Add(ii);
            }

            // We don't have to instantiate visible indices
            showIndices.Remove (ii.index);
        }

        // Do the remove thing
        itemInstances.RemoveAll(delegate(ItemInstance instance) { return instancesToRemove.Contains(instance); });

        // Instantiate the rest of the elements that just became visible
        for (int i = 0; i < showIndices.Count; i++) {
            // Instantiate the ui element
            GameObject go = scrollRectItemCreator.GetItem (this, showIndices [i]);
            
            // Reposition the element
            go.transform.localPosition = new Vector3 (0f, -itemsInformation [showIndices [i]].minY);

            ItemInstance ii = new ItemInstance ();
            ii.index = showIndices [i];
            ii.instance = go;
            itemInstances.Add (ii);
        }
    }

    // Calculates what's visible in the viewport
    void GetVisibleStartEndIndices(out int startIndex, out int endIndex) {
        // The content moves up by this amount as you scroll, which equals how far down the list
        // the top of the view is.
        float rectMinY = content.anchoredPosition.y;
        float rectHeight = scrollRectT.rect.height;

        // Estimate the start index
        startIndex = FindIndexAtPosition (rectMinY);
        if (startIndex < 0)
            startIndex = 0;

        // Estimate the end index
        endIndex = FindIndexAtPosition (rectMinY + rectHeight);
        // When the bottom of the view lies past the last row, all rows down to the end are shown.
        if (endIndex < 0)
            endIndex = itemsInformation.Count - 1;
    }

    /// <summary>
    /// Turns off every child of the content, including extra rects that the row list does not
    /// track.
    /// </summary>
    void DisableAllItems()
    {
        // Disable all children in the container
        foreach (Transform child in content.transform) {
            child.gameObject.SetActive(false);	// Instead of destroying, destroying was a bottleneck
        }

        itemInstances.Clear ();
    }

    // Finds which visible element holds the yPos
    int FindIndexAtPosition(float yPos) {

        // Binary search over rows ordered by minY; a position on the shared edge of two rows can
        // match either row.
        int min = 0;
        int max = itemsInformation.Count - 1;

        while (min <= max) {
            int middle = min + (max - min) / 2;

            float minY = itemsInformation [middle].minY;
            float maxY = minY + itemsInformation [middle].height;

            if (minY > yPos)
                max = middle - 1;
            else if (maxY < yPos)
                min = middle + 1;
            else
                return middle;
        }

        // -1 means the position lies outside every row, such as above the first one or below the
        // last one.
        return -1;
    }
}
