using System.Collections.Generic;

/// <summary>
/// All data unrelated to a users progress towards completionism. Things like timers, throttling data and anything else that
/// is used by the application itself and would not logically fit within SaveData.cs belong here.
/// </summary>
public class SaveMetaData : pellaNo.Objects.gtSaveMetaData
{
    public SaveMetaData(Dictionary<string, object> newDic): base(newDic){}

    public SaveMetaData(string uniqueId, int version) : base(uniqueId, version)
    {
        // Any version other than 1 only logs a warning; the metadata is still created with the
        // given version.
        if (version != 1) // 1 is the current save version number 
        {
            gtLogger.LogWarning("Save", "A Save Data Meta File's version is different then the golbal save version ({0} is version {1})", uniqueId, version); 
        }
    }
}
