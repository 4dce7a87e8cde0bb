using System;

/// <summary>
/// The game's hunt-and-peck: a gtHuntPeck that keeps its availability in the hunt save data and
/// reports changes to it.
/// </summary>
public class HuntPeck : gtHuntPeck
{
    public void Initialize(gtHuntPeckDef def, HuntSaveData saveData, HuntPeckManager.HuntSaveDataUpdated onSaveDataUpdated)
    {
        throw new NotImplementedException();
    }
}
