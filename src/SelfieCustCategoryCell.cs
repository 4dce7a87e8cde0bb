/*
 * Shows a category tab's callout marker and turns it off for good the first time the tab is
 * toggled on, keyed by the category enum's name.
 */
using UnityEngine;
using pellaNo.UI;

public class SelfieCustCategoryCell : MonoBehaviour
{
    [SerializeField] private GameObject callout;

    private SelfieCustDataSource.CustType categoryId;

    public void Init(int categoryId) {
        this.categoryId = (SelfieCustDataSource.CustType)categoryId;
        callout.SetActive(GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible("selfie_category_" + this.categoryId));
    }

	public void HandleOnToggle(gtToggle button) {
        UIManager uiMan = GameManager.Instance.GetGtComponent<UIManager>();
        // The callout is cleared only when the toggle turns on; turning it off leaves the flag as
        // it is.
        if (uiMan.IsCalloutVisible("selfie_category_"+categoryId) && button.isOn)
        {
            uiMan.EnableCalloutVisibility("selfie_category_" + categoryId, false);
            callout.SetActive(false);
        }
    }
}
