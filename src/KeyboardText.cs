using UnityEngine;
using pellaNo.UI;

// This component handles touch and selectable text that opens up the keyboard.
public class KeyboardText : MonoBehaviour {
	#region Delegates
	///<summary>
	/// The delegate call for the keyboard
	///</summary>
	public delegate void KeyboardSubmitted(string text);

	///<summary>
	/// The delegate call for the keyboard
	///</summary>
	public delegate void KeyboardSelected(bool isSelected); 
	#endregion

	#region Events
	///<summary>
	/// The keyboard submitted event
	///</summary>
	public event KeyboardSubmitted OnKeyboardSubmitted;

	///<summary>
	/// The keyboard selected event
	///</summary>
	public event KeyboardSelected OnKeyboardSelected;
	#endregion

	#region Inspector Variables
	[SerializeField]
	protected gtUIText text;

	[SerializeField]
	protected int characterLimit = 100;
	#endregion

	#region Protected Variables
	protected TouchScreenKeyboard keyboard;
	protected string previousText = string.Empty;
	#endregion

	///<summary>
	/// Gets or sets the character limit.
	///</summary>
	public int CharacterLimit
	{
		get
		{
			return characterLimit;
		}
		set
		{
			characterLimit = value;
		}
	}	
	
	///<summary>
	/// Gets or sets the text.
	///</summary>
	public string Text
	{
		get { return text.text; }
		set { text.text = value; }
	}
	
	///<summary>
	/// Closes the keyboard.
	///</summary>
	public void CloseKeyboard()
	{
		// Throws if no keyboard has been opened yet.
		keyboard.active = false;
	}
	
	///<summary>
	/// Determines if the keyboard is active.
	///</summary>
	public bool IsKeyboardActive()
	{
		return keyboard != null && keyboard.active;
	}

	#region Protected Functions
	///<summary>
	/// Updates the text.
	///</summary>
	protected void UpdateText()
	{
        try
        {
            if (keyboard != null)
            {
                // Null text is replaced before the length check below reads it.
                if (keyboard.text == null)
                {
                    keyboard.text = string.Empty;
                }

                if (IsKeyboardActive())
                {
                    if (keyboard.text.Length > characterLimit)
                    {
                        keyboard.text = TruncateToCharLimit(keyboard.text);
                    }

                    if (text != null)
                    {
                        text.text = keyboard.text;
                    }
                }
                else if (keyboard.wasCanceled)
                {
                    if (text != null)
                    {
                        text.text = previousText;
                    }
                    if (OnKeyboardSelected != null)
                    {
                        OnKeyboardSelected(false);
                    }
                }
                else
                {
                    if (OnKeyboardSubmitted != null)
                    {
                        OnKeyboardSubmitted(keyboard.text);
                    }
                    else
                    {
                        GameManager.Instance.GetGtComponent<gtCrittercism>().LogBreadcrumb("onKeyBoardSubmitted is null");
                    }
                }
            }
        }
        catch(System.Exception e)
        {
            GameManager.Instance.GetGtComponent<gtCrittercism>().LogBreadcrumb("Keyboardtext Stacktrace : " + e.StackTrace);
            GameManager.Instance.GetGtComponent<gtCrittercism>().LogHandledException(e);
        }
        
	}

	///<summary>
	/// Sets the keyboard active.
	///</summary>
	protected void SetKeyboardActive(bool isActive, string previousText)
	{
		if (isActive)
		{
			this.previousText = previousText;

			// attempt to reopen the keyboard at the same place
			if (keyboard == null || keyboard.wasCanceled)
			{
				keyboard = TouchScreenKeyboard.Open(text.text, TouchScreenKeyboardType.ASCIICapable);
			}
			else
			{
				keyboard.active = true;
			}
			
			// Resets keyboard text to the field's text even when reusing a keyboard.
			keyboard.text = text.text;
			if (OnKeyboardSelected != null)
			{
				OnKeyboardSelected(true);
			}
		}
		else if (keyboard != null)
		{
			if (keyboard.wasCanceled && text != null)
			{
				text.text = previousText;
			}

			keyboard.active = false;
		}
	}

	///<summary>
	/// Truncates to character limited.
	///</summary>
	protected string TruncateToCharLimit(string str)
	{
        try
        {
		    if (string.IsNullOrEmpty(str))
			{
		        return string.Empty;
		    }
		
		    // Keeps at most characterLimit characters, e.g. limit 100 turns 130 characters into
		    // the first 100. A negative limit throws and yields an empty string.
		    return str.Substring(0, Mathf.Min(str.Length, characterLimit));
        }
        catch(System.Exception e)
        {
            GameManager.Instance.GetGtComponent<gtCrittercism>().LogBreadcrumb("In TruncateToCharLimit ");
            GameManager.Instance.GetGtComponent<gtCrittercism>().LogHandledException(e);
            return string.Empty;
        }
	}
	#endregion
}
