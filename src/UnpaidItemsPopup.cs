/*
 * Popup offering three choices for unpaid items: buy now, remove, and keep looking. Each choice is
 * reported through an event that receives the popup. A press counts only once the open animation
 * has reached its idle state. Then the popup starts closing before the event is raised. Android
 * back counts as Keep Looking.
 */
using UnityEngine;
using pellaNo.UI;

public class UnpaidItemsPopup : Popup
{
    public delegate void UnpaidItemsDelegate(UnpaidItemsPopup popup);

    [SerializeField] gtUIText title = null;
    [SerializeField] gtUIText message = null;
    [SerializeField] gtButton sendBackButton = null;
    [SerializeField] gtButton viewButton = null;

    public event UnpaidItemsDelegate OnBuyNowEvent = null;
    public event UnpaidItemsDelegate OnRemoveDoneEvent = null;
    public event UnpaidItemsDelegate OnKeepLookingEvent = null;

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void SetMessage(string message)
    {
        this.message.text = message;
    }

    /// <summary>
    /// Either button may be unassigned in the prefab, so each one is checked for null.
    /// </summary>
    public void SetButtonsVisibility(bool visible)
    {
        if (sendBackButton != null)
        {
            sendBackButton.gameObject.SetActive(visible);
        }
        if (viewButton != null)
        {
            viewButton.gameObject.SetActive(visible);
        }
    }

    public void HandleBuyNowButtonPressed()
    {
        HandleButtonPressed(OnBuyNowEvent);
    }

    public void HandleRemoveDoneButtonPressed()
    {
        HandleButtonPressed(OnRemoveDoneEvent);
    }

    public void HandleKeepLookingButtonPressed()
    {
        HandleButtonPressed(OnKeepLookingEvent);
    }

    public override void AndroidClose()
    {
        HandleKeepLookingButtonPressed();
    }

    private void HandleButtonPressed(UnpaidItemsDelegate callback)
    {
        // Presses before the animator reaches "open_idle", or after it leaves that state, are
        // dropped without closing and without raising an event.
        if (!IsOpened())
        {
            return;
        }

        // Closing starts before the event is raised, so listeners run while the close is already
        // under way.
        OnCloseButton();

        if (callback != null)
        {
            callback(this);
        }
    }
}
