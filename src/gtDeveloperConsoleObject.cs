using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The on-screen developer console window: the text that shows the typed commands and their
/// answers.
/// </summary>
public class gtDeveloperConsoleObject : MonoBehaviour
{
    /// <summary>The text the console's lines are shown in.</summary>
    public Text outputText;

    /// <summary>
    /// Empties the window (console command "clear").
    /// </summary>
    public void ClearCommands()
    {
        if (outputText != null)
        {
            outputText.text = string.Empty;
        }
    }
}
