using UnityEngine;
using pellaNo.UI;

/// <summary>
/// A popup with a title, a message, an icon in the top-left corner and one button. Pressing the
/// button (or the Android back key) closes the popup and then calls the button callback.
/// </summary>
public class SimplePopup : Popup
{
    public delegate void PopupDelegate(SimplePopup popup);

    [SerializeField] gtUIText title = null;
    [SerializeField] gtUIText message = null;
    [SerializeField] gtUIText buttonText = null;
    [SerializeField] gtImage topLeftIcon = null;

    protected PopupDelegate buttonCallback = null;

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void SetMessage(string message)
    {
        this.message.text = message;
    }

    public void SetButtonText(string buttonText)
    {
        this.buttonText.text = buttonText;
    }

    public void SetTopLeftIcon(Sprite icon)
    {
        // A prefab without the corner icon simply shows none.
        if (topLeftIcon != null)
        {
            topLeftIcon.sprite = icon;
        }
    }

    public void SetButtonCallback(PopupDelegate buttonCallback)
    {
        this.buttonCallback = buttonCallback;
    }

    /// <summary>
    /// The button's handler. Presses count only once the popup is idle open, which also stops a
    /// second press once closing has started.
    /// </summary>
    public virtual void HandleButtonPressed()
    {
        if (!IsOpened())
        {
            return;
        }

        // Close starts before the callback runs, so the callback gets a popup that is already
        // closing.
        OnCloseButton();

        if (buttonCallback != null)
        {
            buttonCallback(this);
        }
    }

    public override void AndroidClose()
    {
        HandleButtonPressed();
    }
}
