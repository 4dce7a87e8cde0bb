using UnityEngine;
using pellaNo.UI;

/// <summary>
/// Two-button confirmation popup (title, body text, positive and negative button, top-left icon).
/// Each button closes the popup and then hands it to that button's callback.
/// </summary>
public class Alert : Popup
{
    public delegate void AlertDelegate(Alert popup);

    [SerializeField] private gtUIText titleText = null;
    [SerializeField] private gtUIText contentText = null;
    [SerializeField] private gtUIText positiveButtonText = null;
    [SerializeField] private gtUIText negativeButtonText = null;
    [SerializeField] private GameObject positiveButton = null;
    [SerializeField] private GameObject negativeButton = null;
    [SerializeField] private gtImage topLeftIcon = null;

    private AlertDelegate positiveCallback;
    private AlertDelegate negativeCallback;

    /// <summary>
    /// Free text the opener attaches to the alert (for example an NPC id) and reads back in its
    /// callback.
    /// </summary>
    public string AdditionalData { get; set; }

    public void SetTitle(string title)
    {
        if (titleText != null)
        {
            titleText.SetText(title);
        }
    }

    public void SetContentString(string content)
    {
        if (contentText != null)
        {
            contentText.SetText(content);
        }
    }

    /// <summary>
    /// An empty button text hides that button.
    /// </summary>
    public void SetPositiveButton(string text, AlertDelegate callback)
    {
        positiveCallback = callback;
        SetButton(positiveButton, positiveButtonText, text);
    }

    public void SetNegativeButton(string text, AlertDelegate callback)
    {
        negativeCallback = callback;
        SetButton(negativeButton, negativeButtonText, text);
    }

    /// <summary>
    /// A null sprite hides the icon.
    /// </summary>
    public void SetTopLeftIcon(Sprite icon)
    {
        if (topLeftIcon != null)
        {
            topLeftIcon.sprite = icon;
            topLeftIcon.gameObject.SetActive(icon != null);
        }
    }

    public void HandlePositiveButtonPressed()
    {
        HandleButtonPressed(positiveCallback);
    }

    public void HandleNegativeButtonPressed()
    {
        HandleButtonPressed(negativeCallback);
    }

    /// <summary>
    /// The back key counts as the negative button.
    /// </summary>
    public override void AndroidClose()
    {
        HandleNegativeButtonPressed();
    }

    private void SetButton(GameObject button, gtUIText label, string text)
    {
        if (label != null)
        {
            label.SetText(text);
        }
        if (button != null)
        {
            button.SetActive(!string.IsNullOrEmpty(text));
        }
    }

    private void HandleButtonPressed(AlertDelegate callback)
    {
        // Presses count only once the popup is fully open, so a double press cannot run a
        // callback twice.
        if (!IsOpened())
        {
            return;
        }

        OnCloseButton();

        if (callback != null)
        {
            callback(this);
        }
    }
}
