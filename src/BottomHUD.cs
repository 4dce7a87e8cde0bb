using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the callout bubble(s).
/// </summary>
public class BottomHUD : MonoBehaviour
{
    public delegate void BottomHubButtonPressed();

    /// <summary>
    /// Screens whose OK button is restored in Start when this HUD is created while one of them is
    /// already current.
    /// </summary>
    private static readonly HashSet<string> OkButtonUIScreens = new HashSet<string> { "Customization", "Feed" };
    /// <summary>
    /// Static so that a callback set through UpdateOkButton survives whichever HUD instance is
    /// alive; each UpdateOkButton call replaces it, with null when no callback is passed.
    /// </summary>
    private static BottomHUD.BottomHubButtonPressed OnOkButtonPressed = null;
    [SerializeField]
    private BottomHUDButton contactsButton;
    [SerializeField]
    private BottomHUDButton feedButton;
    [SerializeField]
    private BottomHUDButton customizationButton;
    [SerializeField]
    private BottomHUDButton selfieButton;
    [SerializeField]
    private BottomHUDButton giftboxButton;
    [SerializeField]
    private BottomHUDButton goalsButton;
    [SerializeField]
    private BottomHudOkButton okButton;
    [SerializeField]
    private GameObject doneButton;
    [SerializeField]
    private pellaNo.UI.gtUIText doneButtonText;
    [SerializeField]
    private GameObject hudButtonContainer;
    private UIManager uiManagerReference;
    private Dictionary<string, BottomHUDButton> buttonMap = new Dictionary<string, BottomHUDButton>();
    private bool startOkButton = true;

    /// <summary>
    ///     Call to show callout object
    /// </summary>
    /// <param name="buttonID"></param>
    public static void ShowButtonCallout(string buttonID)
    {
        // A VariableTable value of 1 for "contacts_callout" blocks showing the Contacts callout
        // from here, so callers such as purchases cannot show it early.
        if (buttonID == "Contacts" && GameManager.Instance.GetGtComponent<VariableTable>().GetValue("contacts_callout") == 1)
        {
            return; //You haven't see the Contacts callout yet... don't let purchases show it
        }
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        // No callout is shown for the button of the screen already open, because
        // HandleUIScreenChanged would hide it on arrival anyway.
        if (uiManager && uiManager.CurrentUIScreenName != buttonID)
        {
            BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();

            if (bottomHud)
            {
                bottomHud.DoShowButtonCallout(buttonID);
            }
            else
            {
                // With no HUD loaded the request is saved in the VariableTable, and Awake of a
                // later HUD reads it back through IsCalloutVisible.
                GameManager.Instance.GetGtComponent<VariableTable>().SetValue(buttonID + "_calloutVisible", 1);
            }
        }
    }

    /// <summary>
    /// Call to hide callout object
    /// </summary>
    /// <param name="buttonID"></param>
    public static void HideButtonCallout(string buttonID)
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

        if (uiManager)
        {
            BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();
            if (bottomHud)
            {
                bottomHud.DoHideButtonCallout(buttonID);
            }
        }
    }

    /// <summary>
    /// Get lock state of the bottom bar button from a different scene.
    /// </summary>
    /// <param name="screenName"></param>
    /// <returns></returns>
    public static bool IsButtonLocked(string screenName)
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

        if (uiManager)
        {
            BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();
            if (bottomHud)
            {
                // The indexer throws KeyNotFoundException for a screen name not registered in
                // Awake, such as "IAP"; only the six bar keys are valid here.
                BottomHUDButton button = bottomHud.buttonMap[screenName];
                return button.IsLocked;
            }
        }

        // Reports unlocked when no HUD exists, so callers in other scenes treat the button as
        // usable.
        return false;
    }

    /// <summary>
    /// Show or hide the OK button in place of the bottom bar buttons.
    /// </summary>
    /// <param name="buttonText"></param>
    public static void UpdateOkButton(bool isOkButtonVisible, string buttonText = "OK", int cartAmount = 0, 
        int oldCostAmount = 0, int costAmount = 0, Sprite currencyIcon = null, BottomHubButtonPressed buttonCallback = null)
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

        if (uiManager)
        {
            string currentScreen = uiManager.CurrentUIScreenName;
            bool isShopPurchaseOkButton = false;

            // Holiday Shop Fix
            if (currentScreen == "IAP" || currentScreen == "Options")
            {
                // These screens, and Contacts outside its MAIN view, use the plain Done button
                // with custom text in place of the cart-style OK button.
                isShopPurchaseOkButton = true;
            }
            // Friend Chat Selection Done Fix
            else if (currentScreen == "Contacts")
            {
                ContactsScreen contactsScreen = uiManager.CurrentUIScreen as ContactsScreen;
                if (contactsScreen != null && contactsScreen.CurrentType != ContactsScreen.ScreenType.Normal)
                {
                    isShopPurchaseOkButton = true;
                }
            }
            
            BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();
            if (bottomHud && bottomHud.okButton && bottomHud.doneButton)
            {
                // Both buttons are hidden first, so at most one of them is visible after the
                // branch below.
                bottomHud.okButton.gameObject.SetActive(false);
                bottomHud.doneButton.SetActive(false);

                if (isShopPurchaseOkButton)
                {
                    bottomHud.doneButton.SetActive(isOkButtonVisible);
                    bottomHud.doneButtonText.SetText(buttonText);
                    bottomHud.hudButtonContainer.SetActive(!isOkButtonVisible);
                    OnOkButtonPressed = buttonCallback;
                    // Cleared so that Start does not replace this state with the default OK button
                    // when this call comes before the HUD's Start.
                    bottomHud.startOkButton = false;
                }
                else
                {
                    bottomHud.okButton.gameObject.SetActive(isOkButtonVisible);
                    bottomHud.hudButtonContainer.SetActive(!isOkButtonVisible);
                    // Init runs even when the button is being hidden, so the cart fields are
                    // always refreshed from the arguments, which default to zero.
                    bottomHud.okButton.Init(buttonText, cartAmount, oldCostAmount, costAmount, currencyIcon);
                    OnOkButtonPressed = buttonCallback;
                    bottomHud.startOkButton = false;
                }
            }
        }
    }

    /// <summary>
    /// Init code.
    /// </summary>
    private void Awake()
    {
        // Cached so OnDestroy unsubscribes from the same UIManager that Start subscribed to.
        this.uiManagerReference = GameManager.Instance.GetGtComponent<UIManager>();

        this.buttonMap["Contacts"] = this.contactsButton;
        this.buttonMap["Feed"] = this.feedButton;
        this.buttonMap["Customization"] = this.customizationButton;
        this.buttonMap["Selfie"] = this.selfieButton;
        this.buttonMap["Quest"] = this.goalsButton;
        this.buttonMap["Gacha"] = this.giftboxButton;

        // Keys double as screen names for OpenScreen and as VariableTable prefixes
        // ("<key>_calloutVisible").
        foreach (KeyValuePair<string, BottomHUDButton> entry in buttonMap)
        {
            string screenName = entry.Key;

            // Gacha's button will handle screen button pressing itself since it's replaced with the promo button
            // if one is available.
            if (screenName != "Gacha")
            {
                entry.Value.OnButtonPressed = () =>
                {
                    // Captures the per-iteration screenName local, so each lambda opens its own
                    // screen.
                    HandleScreenButtonPressed(screenName);
                };
            }

            // Must be set before IsCalloutVisible, since the base class builds its VariableTable
            // key from ScreenName.
            entry.Value.ScreenName = screenName;
            if (entry.Value.IsCalloutVisible())
            {
                entry.Value.ShowCallout();
            }
        }
    }

    /// <summary>
    /// Use start because ground screen initializes in its awake.
    /// </summary>
    private void Start()
    {
        if (this.uiManagerReference)
        {
            this.HandleUIScreenChanged(this.uiManagerReference.CurrentUIScreenName);
            // Applies the current screen once before subscribing, so the highlight is right
            // without waiting for the first change event.
            this.uiManagerReference.OnUIScreenChanged += this.HandleUIScreenChanged;

            // Stays true only if no UpdateOkButton call ran since Awake; then OK is shown for
            // Customization and Feed and hidden everywhere else.
            if (this.startOkButton)
            {
                // Fix for restoring OK button visibility when scene is transitioned from another scene
                UpdateOkButton(OkButtonUIScreens.Contains(this.uiManagerReference.CurrentUIScreenName));
            }
        }
    }

    /// <summary>
    /// Shut down code.
    /// </summary>
    private void OnDestroy()
    {
        if (this.uiManagerReference)
        {
            this.uiManagerReference.OnUIScreenChanged -= this.HandleUIScreenChanged;
        }
    }

    /// <summary>
    /// Occurs when HandleOkButtonPressed
    /// </summary>
    public void HandleOkButtonPressed()
    {
        if (OnOkButtonPressed != null)
        {
            OnOkButtonPressed();
        }
    }

    /// <summary>
    /// Update button selection and callouts when the screen changes.
    /// </summary>
    /// <param name="uiScreenName"></param>
    private void HandleUIScreenChanged(string uiScreenName)
    {
        foreach (KeyValuePair<string, BottomHUDButton> entry in this.buttonMap)
        {
            // Exactly one button is highlighted, or none when the screen is not on the bar.
            entry.Value.SetSelected(entry.Key == uiScreenName);
        }

        // A bit hacky but having the callout being owned by the button makes things more simpler.
        this.DoHideButtonCallout(uiScreenName);
    }

    private void HandleScreenButtonPressed(string screenName)
    {
        // Pressing the button of the screen already open does nothing.
        if (this.uiManagerReference.CurrentUIScreenName != screenName)
        {
            // Highlights at once instead of waiting for OnUIScreenChanged after OpenScreen.
            this.buttonMap[screenName].SetSelected(true);
            this.uiManagerReference.OpenScreen(screenName, null, string.Empty);
        }
    }

    /// <summary>
    /// Helper method to show callout on a button.
    /// </summary>
    /// <param name="buttonID"></param>
    private void DoShowButtonCallout(string buttonID)
    {
        // Unknown or empty IDs are ignored, unlike IsButtonLocked which throws on them.
        if (!string.IsNullOrEmpty(buttonID) && this.buttonMap.ContainsKey(buttonID))
        {
            this.buttonMap[buttonID].ShowCallout();
        }
    }

    /// <summary>
    /// Hide a callout.
    /// </summary>
    /// <param name="buttonID"></param>
    private void DoHideButtonCallout(string buttonID)
    {
        if (!string.IsNullOrEmpty(buttonID) && this.buttonMap.ContainsKey(buttonID))
        {
            this.buttonMap[buttonID].HideCallout();
        }
    }
}
