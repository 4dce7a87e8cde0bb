using System.Collections.Generic;
using pellaNo.Objects;

/// <summary>
/// The game's table of named variables: whole numbers (player_level, player_selected, quest and
/// chat flags) and strings (player_name, install_version). A variable never set reads 0, or the
/// empty string.
/// </summary>
public class gtVariableTable : gtComponent
{
    #region Fields

    protected Dictionary<string, int> values = new Dictionary<string, int>();
    protected Dictionary<string, string> strings = new Dictionary<string, string>();

    #endregion

    #region Numbers

    public virtual int GetValue(string key)
    {
        int value;
        if (key != null && values.TryGetValue(key, out value))
        {
            return value;
        }

        return 0;
    }

    public virtual void SetValue(string key, int value)
    {
        if (string.IsNullOrEmpty(key))
        {
            gtLogger.LogError("variables", gtErrorCode.BadData, "SetValue needs a variable name.");
            return;
        }

        values[key] = value;
    }

    #endregion

    #region Strings

    public virtual string GetString(string key)
    {
        string value;
        if (key != null && strings.TryGetValue(key, out value))
        {
            return value;
        }

        return string.Empty;
    }

    public virtual void SetString(string key, string value)
    {
        if (string.IsNullOrEmpty(key))
        {
            gtLogger.LogError("variables", gtErrorCode.BadData, "SetString needs a variable name.");
            return;
        }

        strings[key] = value ?? string.Empty;
    }

    #endregion
}
