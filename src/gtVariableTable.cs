/*
 * Keeps the game's named whole-number and string variables in two dictionaries and takes part in
 * the save game. Once loading has finished, OnPostLoadInit merges the entries saved under
 * "VariableTable" into the dictionaries and subscribes OnSaveTriggered to the save manager's
 * highest save event; OnDestroy drops that subscription. SetValue and SetString mark the table
 * changed. On each save trigger, the dictionaries are copied into the gtSaveFile only when
 * something changed, and the file is then finalized and registered under the requested bucket.
 */
using System;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// The game's table of named variables: whole numbers (player_level, player_selected, quest and
/// chat flags) and strings (player_name, install_version). A variable never set reads 0, or the
/// empty string. The table is kept in the save (bucket "VariableTable": "values" and "strings").
/// </summary>
public class gtVariableTable : gtComponent
{
    #region Fields

    const string SaveDataId = "VariableTable";
    const int CurrentSaveVersion = 1;
    const string ValuesKey = "values";
    const string StringsKey = "strings";

    protected Dictionary<string, int> values = new Dictionary<string, int>();
    protected Dictionary<string, string> strings = new Dictionary<string, string>();

    gtSaveFile saveData;
    /// <summary>A variable was set since the table was last handed to the save.</summary>
    bool changed;

    #endregion

    #region Save

    /// <summary>
    /// Reads the saved variables (they replace the ones of the same name set while the game
    /// components woke), then takes part in every save.
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        gtSaveGameManager saveManager = gtGameManager.Instance.GetGtComponent<gtSaveGameManager>();
        Dictionary<string, object> loaded = saveManager.GetSaveData(SaveDataId);
        // Saved entries are read only when the data has a "META" entry whose version equals
        // CurrentSaveVersion; otherwise the saved variables are ignored and the dictionaries keep
        // what they already hold.
        if (loaded != null && loaded.ContainsKey("META") && new gtSaveMetaData((Dictionary<string, object>)loaded["META"]).Version == CurrentSaveVersion)
        {
            Dictionary<string, object> savedValues = loaded.ContainsKey(ValuesKey) ? loaded[ValuesKey] as Dictionary<string, object> : null;
            if (savedValues != null)
            {
                foreach (KeyValuePair<string, object> pair in savedValues)
                {
                    // Convert.ToInt32 accepts any boxed number, so a deserialized long 5 is stored
                    // as the int 5.
                    values[pair.Key] = Convert.ToInt32(pair.Value);
                }
            }

            Dictionary<string, object> savedStrings = loaded.ContainsKey(StringsKey) ? loaded[StringsKey] as Dictionary<string, object> : null;
            if (savedStrings != null)
            {
                foreach (KeyValuePair<string, object> pair in savedStrings)
                {
                    strings[pair.Key] = Convert.ToString(pair.Value);
                }
            }
        }

        saveData = new gtSaveFile(new gtSaveMetaData(SaveDataId, CurrentSaveVersion));
        // Starting out changed makes the first save write the merged table even if no variable is
        // set before it.
        changed = true;
        saveManager.OnGameSaveHighestTriggered += OnSaveTriggered;
    }

    protected override void OnDestroy()
    {
        gtGameManager manager = gtGameManager.Instance;
        gtSaveGameManager saveManager = manager != null ? manager.GetGtComponent<gtSaveGameManager>() : null;
        if (saveManager != null)
        {
            saveManager.OnGameSaveHighestTriggered -= OnSaveTriggered;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Returns false, registering nothing, when OnPostLoadInit has not yet made saveData or when
    /// DoFinalize fails; returns true once the save data is registered with the bucket.
    /// </summary>
    bool OnSaveTriggered(string bucket)
    {
        if (saveData == null)
        {
            return false;
        }

        if (changed)
        {
            // The save receives new dictionaries of boxed values, not the live tables, so later
            // SetValue or SetString calls do not alter what was handed over.
            Dictionary<string, object> savedValues = new Dictionary<string, object>();
            foreach (KeyValuePair<string, int> pair in values)
            {
                savedValues[pair.Key] = pair.Value;
            }

            Dictionary<string, object> savedStrings = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> pair in strings)
            {
                savedStrings[pair.Key] = pair.Value;
            }

            saveData.UpdateInSave(ValuesKey, savedValues, false);
            saveData.UpdateInSave(StringsKey, savedStrings, false);
            changed = false;
        }

        // Dirty is read before DoFinalize runs and is passed to RegisterSaveData as it stood at
        // that point.
        bool wasDirty = saveData.Dirty;
        if (!saveData.DoFinalize())
        {
            return false;
        }

        gtGameManager.Instance.GetGtComponent<gtSaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
        return true;
    }

    #endregion

    #region Numbers

    public virtual int GetValue(string key)
    {
        int value;
        // The null check is needed because Dictionary.TryGetValue throws on a null key; a null
        // name therefore reads 0 instead.
        if (key != null && values.TryGetValue(key, out value))
        {
            return value;
        }

        return 0;
    }

    public virtual void SetValue(string key, int value)
    {
        // A null or empty name is logged and ignored, leaving both the dictionary and changed as
        // they were.
        if (string.IsNullOrEmpty(key))
        {
            gtLogger.LogError("variables", gtErrorCode.BadData, "SetValue needs a variable name.");
            return;
        }

        values[key] = value;
        changed = true;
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

        // A null value is stored as the empty string, so GetString never returns null.
        strings[key] = value ?? string.Empty;
        changed = true;
    }

    #endregion
}
