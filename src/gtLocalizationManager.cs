using System.Collections.Generic;
using UnityEngine;
using pellaNo.Localization;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// The game's language: the supported languages (from the meta data file
/// Resources/Supported_Languages/supported_languages; English alone without it), the current one (the player's last choice, kept in PlayerPrefs, else the device's
/// language if supported, else the primary), the font of each font type, and the listeners told
/// when the language changes. A change while playing restarts the game, so every text is loaded
/// again in the new language.
/// </summary>
public class gtLocalizationManager : gtScriptableObject<gtLocalizationManager>
{
    const string languagePrefsKey = "language";

    #region Fields

    /// <summary>The languages the game can be played in.</summary>
    public SupportedLanguages supportedLanguages = new SupportedLanguages();

    /// <summary>The fonts of each font type, per language.</summary>
    public List<LocalizedFontType> fontTypes = new List<LocalizedFontType>();

    LanguageInfo currentLanguage;

    static readonly gtEventHandler languageChangeListeners = new gtEventHandler();

    #endregion

    /// <summary>The languages' meta data file under Resources (see ReadSupportedLanguages).</summary>
    const string supportedLanguagesAsset = "Supported_Languages/supported_languages";

    gtLocalizationManager()
    {
        TextAsset asset = Resources.Load<TextAsset>(supportedLanguagesAsset);
        if (asset != null)
        {
            ReadSupportedLanguages(asset.text);
            return;
        }

        supportedLanguages.PrimaryLanguage = "en";
        LanguageInfo english = new LanguageInfo();
        english.LanguageCode = "en";
        english.Name = "English";
        english.NativeName = "English";
        english.IsPrimaryLanguage = true;
        supportedLanguages.languages.Add(english);
    }

    /// <summary>
    /// The languages' meta data, as SupportedLanguages is serialized: {"PrimaryLanguage": "en",
    /// "languages": [{"LanguageCode", "AltLanguageCode", "Name", "NativeName", "IsPrimaryLanguage",
    /// "IsRightLeft"}]}.
    /// </summary>
    void ReadSupportedLanguages(string json)
    {
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        supportedLanguages.PrimaryLanguage = data["PrimaryLanguage"] as string;
        foreach (object entry in (List<object>)data["languages"])
        {
            Dictionary<string, object> fields = (Dictionary<string, object>)entry;
            LanguageInfo language = new LanguageInfo();
            language.LanguageCode = fields["LanguageCode"] as string;
            language.AltLanguageCode = fields.ContainsKey("AltLanguageCode") ? fields["AltLanguageCode"] as string : string.Empty;
            language.Name = fields["Name"] as string;
            language.NativeName = fields["NativeName"] as string;
            language.IsPrimaryLanguage = fields.ContainsKey("IsPrimaryLanguage") && (bool)fields["IsPrimaryLanguage"];
            language.IsRightLeft = fields.ContainsKey("IsRightLeft") && (bool)fields["IsRightLeft"];
            supportedLanguages.languages.Add(language);
        }
    }

    #region Current language

    /// <summary>
    /// The language the game shows; null while there is no localization manager.
    /// </summary>
    public static LanguageInfo CurrentLanguage
    {
        get
        {
            gtLocalizationManager manager = Instance;
            if (manager == null)
            {
                return null;
            }

            if (manager.currentLanguage == null)
            {
                manager.currentLanguage = manager.FindStartLanguage();
            }

            return manager.currentLanguage;
        }
    }

    /// <summary>
    /// Code of the current language ("en"); the primary language's when there is none.
    /// </summary>
    public static string GetCurrentLanguageCode()
    {
        LanguageInfo language = CurrentLanguage;
        if (language != null)
        {
            return language.LanguageCode;
        }

        return Instance != null ? Instance.GetBaseLanguageCode() : "en";
    }

    /// <summary>
    /// Code of the primary language, the one every text exists in.
    /// </summary>
    public string GetBaseLanguageCode()
    {
        return string.IsNullOrEmpty(supportedLanguages.PrimaryLanguage) ? "en" : supportedLanguages.PrimaryLanguage;
    }

    /// <summary>
    /// Switches to the language with the code and tells the listeners; answers what happened (for
    /// the console).
    /// </summary>
    public static string ChangeLanguage(string languageCode)
    {
        gtLocalizationManager manager = Instance;
        if (manager == null)
        {
            return "No localization manager.";
        }

        if (string.IsNullOrEmpty(languageCode))
        {
            return "Usage: lang <language code>";
        }

        LanguageInfo language = manager.supportedLanguages.FindLanguageByCode(languageCode);
        if (language == null)
        {
            return string.Format("Language \"{0}\" is not supported.", languageCode);
        }

        manager.currentLanguage = language;
        PlayerPrefs.SetString(languagePrefsKey, language.LanguageCode);
        PlayerPrefs.Save();
        gtLogger.Log("localization", "Language changed to {0}", language.LanguageCode);

        gtLocalizationEvent languageEvent = new gtLocalizationEvent(language, Application.isPlaying);
        languageChangeListeners.Raise(languageEvent);
        if (gtGameManager.Instance != null)
        {
            gtGameManager.Instance.OnLanguageChange(languageEvent);
        }

        return string.Format("Language set to {0} ({1}).", language.Name, language.LanguageCode);
    }

    /// <summary>
    /// Switches to the device's language, or the primary one when the device's is not supported.
    /// </summary>
    public static string UseDeviceDefaultLanguage()
    {
        gtLocalizationManager manager = Instance;
        if (manager == null)
        {
            return "No localization manager.";
        }

        string deviceCode = gtDevice.GetDeviceLanguageCode();
        if (manager.supportedLanguages.FindLanguageByCode(deviceCode) == null)
        {
            deviceCode = manager.GetBaseLanguageCode();
        }

        return ChangeLanguage(deviceCode);
    }

    #endregion

    #region Texts and fonts

    /// <summary>
    /// The text for the key in the current language (the key itself when there is none).
    /// </summary>
    public string GetLocalizedString(string key)
    {
        gtStringManager strings = gtScriptableObject<gtStringManager>.Instance;
        return strings != null ? strings[key] : key;
    }

    /// <summary>
    /// The font type called fontTypeName; null when there is none.
    /// </summary>
    public static LocalizedFontType GetFontType(string fontTypeName)
    {
        gtLocalizationManager manager = Instance;
        if (manager == null)
        {
            return null;
        }

        LocalizedFontType fontType = manager.fontTypes.Find(type => type != null && type.FontTypeName == fontTypeName);
        if (fontType != null)
        {
            fontType.CheckForLanguage(GetCurrentLanguageCode());
        }

        return fontType;
    }

    #endregion

    #region Listeners

    /// <summary>
    /// Calls listener with a gtLocalizationEvent whenever the language changes.
    /// </summary>
    public static void AddLanguageChangeListener(gtEventHandler.CallbackFunction listener)
    {
        languageChangeListeners.AddCallback(gtLocalizationEvent.LocalizationEventType.LanguageChanged, listener, null);
    }

    public static void RemoveLanguageChangeListener(gtEventHandler.CallbackFunction listener)
    {
        languageChangeListeners.RemoveCallbacks(gtLocalizationEvent.LocalizationEventType.LanguageChanged, listener);
    }

    public static void ClearLanguageChangeListeners()
    {
        languageChangeListeners.RemoveCallbacks(gtLocalizationEvent.LocalizationEventType.LanguageChanged);
    }

    #endregion

    LanguageInfo FindStartLanguage()
    {
        LanguageInfo language = null;
        string saved = PlayerPrefs.GetString(languagePrefsKey);
        if (!string.IsNullOrEmpty(saved))
        {
            language = supportedLanguages.FindLanguageByCode(saved);
        }

        if (language == null)
        {
            language = supportedLanguages.FindLanguageByCode(gtDevice.GetDeviceLanguageCode());
        }

        if (language == null)
        {
            language = supportedLanguages.FindLanguageByCode(GetBaseLanguageCode());
        }

        return language;
    }
}
