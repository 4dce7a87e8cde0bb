using System.Collections.Generic;
using pellaNo.Objects;

/// <summary>
/// One component's bucket of the save: its values by key, and the bucket's meta data (id and
/// layout version), which is stored under "META". A bucket is made empty (writing: the component
/// adds its values) or from the loaded bucket (reading). Any add, update or removal makes it
/// dirty; DoFinalize writes the meta data into the values and makes it clean again, before the
/// component hands it to the save manager.
/// </summary>
public class gtSaveFile
{
    const string MetaKey = "META";

    #region Fields

    readonly gtSaveMetaData metaData;
    readonly Dictionary<string, object> data;
    bool dirty;

    #endregion

    /// <summary>
    /// A new, empty bucket.
    /// </summary>
    public gtSaveFile(gtSaveMetaData meta)
    {
        metaData = meta;
        data = new Dictionary<string, object>();
        dirty = true;
    }

    /// <summary>
    /// The bucket as it was loaded. Its meta data becomes the given one when it is finalized.
    /// </summary>
    public gtSaveFile(gtSaveMetaData meta, Dictionary<string, object> loadedData)
    {
        metaData = meta;
        data = loadedData ?? new Dictionary<string, object>();
        dirty = false;
    }

    #region Properties

    /// <summary>
    /// The bucket's values by key, as they are saved.
    /// </summary>
    public Dictionary<string, object> Data
    {
        get { return data; }
    }

    /// <summary>
    /// True when a value was added, updated or removed since the bucket was made (from a loaded
    /// bucket) or last finalized.
    /// </summary>
    public bool Dirty
    {
        get { return dirty; }
    }

    #endregion

    #region Values

    /// <summary>
    /// Adds a value. A key that is already there has its value replaced, with a warning.
    /// </summary>
    public void AddToSave(string key, object value)
    {
        if (data.ContainsKey(key))
        {
            gtLogger.LogWarning("save", "{0}: \"{1}\" is already in the save; replacing it.", BucketName, key);
        }

        data[key] = value;
        dirty = true;
    }

    /// <summary>
    /// Replaces a value. A key not in the save yet is added, with a warning unless warnIfMissing
    /// is false.
    /// </summary>
    public void UpdateInSave(string key, object value, bool warnIfMissing = true)
    {
        if (warnIfMissing && !data.ContainsKey(key))
        {
            gtLogger.LogWarning("save", "{0}: \"{1}\" was not in the save; adding it.", BucketName, key);
        }

        data[key] = value;
        dirty = true;
    }

    /// <summary>
    /// The value saved under key; null when there is none.
    /// </summary>
    public object GetFromSave(string key)
    {
        object value;
        if (key != null && data.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }

    public void RemoveFromSave(string key)
    {
        if (key != null && data.Remove(key))
        {
            dirty = true;
        }
    }

    #endregion

    /// <summary>
    /// Makes the bucket ready to be written: stores the meta data under "META" and clears Dirty.
    /// False (nothing changes) when the bucket has no meta data.
    /// </summary>
    public bool DoFinalize()
    {
        if (metaData == null)
        {
            gtLogger.LogError("save", gtErrorCode.BadOperation, "A save bucket without meta data cannot be finalized.");
            return false;
        }

        data[MetaKey] = metaData.ToDictionary();
        dirty = false;
        return true;
    }

    string BucketName
    {
        get { return metaData != null ? metaData.UniqueId : "save"; }
    }
}
