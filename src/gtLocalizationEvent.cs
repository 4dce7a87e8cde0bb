using pellaNo;
using pellaNo.Localization;

/// <summary>
/// Raised to the language-change listeners when the language changes: LanguageInfo is the new
/// language, UserData (a bool) whether everything is to be reloaded (a restart while playing).
/// </summary>
public class gtLocalizationEvent : gtEvent
{
    public enum LocalizationEventType
    {
        LanguageChanged
    }

    public gtLocalizationEvent(LanguageInfo languageInfo, bool reloadAll) : base(LocalizationEventType.LanguageChanged, reloadAll)
    {
        LanguageInfo = languageInfo;
    }

    public LanguageInfo LanguageInfo { get; private set; }
}
