using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellaNo.UI;

/// <summary>
/// Base class for buttons on the bottom screen.
/// </summary>
public class BottomHUDButton : MonoBehaviour, IPointerClickHandler
{
    protected bool isLocked;
    private string screenName = string.Empty;
    [SerializeField]
    private GameObject selectedIndicator;
    [SerializeField]
    private Color selectedTintColour = new Color(238f / 255f, 34f / 255f, 102f / 255f); // Hardcoded color for now.
    [SerializeField]
    private Graphic[] selectionTintGraphics;
    public System.Action OnButtonPressed;
    [SerializeField]
    protected GameObject callout;
    [SerializeField]
    protected gtImage icon;
    [SerializeField]
    private string lockVariableName = string.Empty;

    /// <see cref="IPointerClickHandler"/>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        AudioManager audioMgr = GameManager.Instance.GetGtComponent<AudioManager>();
        // Locked buttons neither play the click sound nor run OnButtonPressed.
        if (!this.isLocked && audioMgr != null)
        {
            audioMgr.PlaySoundById("click_02", true);
        }
        if (!this.isLocked && this.OnButtonPressed != null)
        {
            this.OnButtonPressed();
        }
    }

    public string ScreenName
    {
        get { return this.screenName; }
        set { this.screenName = value; }
    }

    public bool IsLocked
    {
        get { return this.isLocked; }
    }

    /// <summary>
    /// Indicator that the user is in this screen or hovering over the button.
    /// </summary>
    /// <param name="isSelected"></param>
    public void SetSelected(bool isSelected)
    {
        // Throws if selectedIndicator is unassigned; every button on the bar needs one.
        this.selectedIndicator.SetActive(isSelected);

        Color tintColor = isSelected ? this.selectedTintColour : Color.white;
        for (int i = 0; i < this.selectionTintGraphics.Length; i++)
        {
            this.selectionTintGraphics[i].color = tintColor;
        }
    }

    /// <summary>
    /// Show the callout icon
    /// </summary>
    public virtual void ShowCallout()
    {
        if (!this.callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        // While locked the flag is still stored as 1 without showing the bubble, so
        // SetLockedState(false) can show it later.
        if (!this.callout.activeSelf)
        {
            if (!isLocked)
            {
                this.callout.SetActive(true);
            }

            // Set callout state here directly, no need for a separate helper.
            GameManager.Instance.GetGtComponent<VariableTable>().SetValue(this.ScreenName + "_calloutVisible", 1);
        }
    }

    /// <summary>
    /// Hide the callout icon.
    /// </summary>
    public virtual void HideCallout()
    {
        if (!this.callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        // The flag is stored as 0 only when the bubble was visible; hiding an inactive bubble
        // leaves the stored value unchanged.
        if (this.callout.activeSelf)
        {
            this.callout.SetActive(false);
            GameManager.Instance.GetGtComponent<VariableTable>().SetValue(this.ScreenName + "_calloutVisible", 0);
        }
    }

    /// <summary>
    /// Check if callout notification is visible across screens.
    /// </summary>
    /// <returns></returns>
    public virtual bool IsCalloutVisible()
    {
        return GameManager.Instance.GetGtComponent<VariableTable>().GetValue(this.ScreenName + "_calloutVisible") == 1;
    }

    /// <summary>
    /// Init starting state of the button based on if it's meant to be visible based on progression.
    /// </summary>
    protected virtual void Awake()
    {
        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        // Locked only when the VariableTable value is exactly 0; any other value leaves the button
        // unlocked from the start.
        if (varTable.GetValue(this.lockVariableName) == 0)
        {
            this.SetLockedState(true);
        }
    }

    /// <summary>
    /// If we're waiting for unlock and variable changes to unlocked, unlock the button.
    /// </summary>
    protected virtual void Update()
    {
        // Unlocks only on a value of exactly 1, so a value such as 2 keeps a locked button locked.
        if (isLocked && GameManager.Instance.GetGtComponent<VariableTable>().GetValue(this.lockVariableName) == 1)
        {
            this.SetLockedState(false);

            this.ShowCallout(); // Or the callout won't show up the first time unlocked.
        }
    }

    /// <summary>
    /// Set state of locked or not.
    /// </summary>
    /// <param name="isLocked"></param>
    protected virtual void SetLockedState(bool isLocked)
    {
        this.isLocked = isLocked;

        if (this.icon && this.icon.gameObject)
        {
            this.icon.gameObject.SetActive(!isLocked);
        }

        if (this.callout == null)
        {
            return;
        }

        if (isLocked)
        {
            this.callout.SetActive(false);
        }
        else
        {
            // On unlock the bubble returns to the stored visible state instead of staying hidden.
            this.callout.SetActive(this.IsCalloutVisible());
        }
    }
}
