/*
 * Edits a named text variable through an on-screen keyboard, for the player's name and username.
 * Init sets the character limit, initial text and header and hooks keyboard events. Submitting
 * validates the text, stores it in the variable table and saves the player's friend record.
 * Invalid text closes this popup and shows an error whose OK reopens a fresh keyboard popup with
 * the original text and header.
 */
using System;
using UnityEngine;
using pellaNo.UI;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Manager;

public class KeyboardPopup : Popup
{
  [SerializeField] GameObject socialSymbol;
  [SerializeField] GameObject instructionalText;
  [SerializeField] gtUIText headerText;
  [SerializeField] KeyboardText keyboardText;
  private string variableName;

  /// <summary>
  /// Kept so that a rejected entry reopens with the text the popup started with, not the rejected
  /// one.
  /// </summary>
  private string originalText = string.Empty;
  private string headerString = string.Empty;

  public void Init(string variableName, string inputString, string headerString = "")
  {
    this.variableName = variableName;
    instructionalText.SetActive(false);

    // Other variable names keep the limit set on the prefab.
    if (variableName == "player_name")
    {
      keyboardText.CharacterLimit = 17;
    }
    else if (variableName == "player_username")
    {
      keyboardText.CharacterLimit = 16;
      socialSymbol.SetActive(true);
    }

    if (!String.IsNullOrEmpty(inputString))
    {
      keyboardText.Text = inputString;
      this.originalText = inputString;
    }
    
    if (!string.IsNullOrEmpty(headerString))
    {
      headerText.text = headerString;
      this.headerString = headerString;
    }
    keyboardText.OnKeyboardSelected += HandleOnKeyboardSelected;
    keyboardText.OnKeyboardSubmitted += HandleOnKeyboardSubmitted;
  }

  public void OnSubmitButton()
  {
    if (!IsOpened()) return;

    // Handlers are removed before the keyboard is closed, so events it raises while closing no
    // longer reach this popup; they stay removed on the error paths too.
    keyboardText.OnKeyboardSubmitted -= HandleOnKeyboardSubmitted;
    keyboardText.OnKeyboardSelected -= HandleOnKeyboardSelected;

    if (keyboardText.IsKeyboardActive()) {
      keyboardText.CloseKeyboard();
    }

    // Whitespace-only text such as "   " trims to length 0 and is rejected like an empty string.
    if (string.IsNullOrEmpty(this.keyboardText.Text) || this.keyboardText.Text.Trim().Length <= 0)
    {
      this.OnCloseButton();
      PopupManager popupMgr = GameManager.Instance.GetGtComponent<PopupManager>();
      popupMgr.PopupSimple("Whoops!",
      "Uh oh! Your name must be at least 1 character long.",
      "ok", new SimplePopup.PopupDelegate(ReopenKeyboardPopup));
      return;
    }

    bool containsProfanity = gtScriptableObject<pellaNo.Manager.gtStringManager>.Instance.DoesStringContainProfanity(keyboardText.Text);
    if (containsProfanity)
    {
      this.OnCloseButton();
      PopupManager popupMgr = GameManager.Instance.GetGtComponent<PopupManager>();
      popupMgr.PopupSimple("Whoops!",
        "Looks like your text contains profanity. Please change your text and try again.",
        "ok", new SimplePopup.PopupDelegate (ReopenKeyboardPopup));
      return;
    }
    
    if (!string.IsNullOrEmpty(variableName))
    {
      gtVariableTable vars = GameManager.Instance.GetGtComponent<gtVariableTable>();
      Player player = GameManager.Instance.GetGtComponent<Player>();

      // Setting the name also copies it, without the @ prefix, into the username variable and
      // marks the name as set.
      if (variableName == "player_name") {
        vars.SetString(variableName, keyboardText.Text);
        vars.SetString("player_username", keyboardText.Text);
        vars.SetValue("player_name_set", 1);
        
        player.SaveFriendRecord();
      }
      else if (variableName == "player_username") {
        // The username is stored with a leading @, so a 16-character entry is stored as 17
        // characters.
        vars.SetString(variableName, "@" + keyboardText.Text);
        vars.SetValue("player_username_set", 1);

        player.SaveFriendRecord();
      }
    }

    // Chat windows refresh on every accepted submit, including for variable names that store
    // nothing.
    GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();
    OnCloseButton();
  }

  private void HandleOnKeyboardSelected(bool isSelected)
  {
    // The hint appears only when the field loses focus while empty and hides whenever it gains
    // focus; losing focus with text leaves it unchanged.
    if (!isSelected && String.IsNullOrEmpty(keyboardText.Text))
    {
      instructionalText.SetActive(true);
    }
    else if (isSelected)
    {
      instructionalText.SetActive(false);
    }
  }

  private void HandleOnKeyboardSubmitted(string text)
  {
    OnSubmitButton();
  }

  private void ReopenKeyboardPopup(SimplePopup popup)
  {
    PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
    popupManager.PopupKeyboard(variableName, this.originalText, this.headerString);
  }
}
