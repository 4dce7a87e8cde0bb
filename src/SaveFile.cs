using System.Collections.Generic;

/// <summary>
/// Class for a single save. 
/// </summary>
public class SaveFile : gtSaveFile
{
    /// <summary>
    /// Initializes a new save (writing mode.)
    /// </summary>
    public SaveFile(SaveMetaData meta) : base(meta){}

    /// <summary>
    /// Initializes a new save (reading mode.)
    /// </summary>
    public SaveFile(SaveMetaData meta, Dictionary<string, object> data): base (meta, data){}

}
