using System;
using UnityEngine;

/// <summary>
/// The game's hunt-and-peck: a gtHuntPeck that keeps its availability in the hunt save data and
/// reports changes to it. Once played it pays its reward and is not available again until its
/// cooldown has passed.
/// </summary>
public class HuntPeck : gtHuntPeck
{
    private gtHuntPeckDef def;
    private HuntSaveData saveData;
    private HuntPeckManager.HuntSaveDataUpdated onSaveDataUpdated;

    public void Initialize(gtHuntPeckDef def, HuntSaveData saveData, HuntPeckManager.HuntSaveDataUpdated onSaveDataUpdated)
    {
        this.def = def;
        this.saveData = saveData;
        this.onSaveDataUpdated = onSaveDataUpdated;
    }

    /// <summary>
    /// Starts the hunt when it is available; before its next available time nothing happens.
    /// </summary>
    public override void ActivateHunt(Action onFinished)
    {
        long wait = (long)saveData.NextAvailable - pellaNo.gtTime.SecondsSince1970();
        if (wait > 0)
        {
            gtLogger.Log("hunt", "Hunt {0} is available again in {1} s.", def.TargetName, wait);
            return;
        }

        base.ActivateHunt(onFinished);
    }

    /// <summary>
    /// Pays the reward to the player and saves when the hunt is available again.
    /// </summary>
    protected override void OnHuntComplete()
    {
        GameManager.Instance.GetGtComponent<RewardManager>().OnTriggered(def.RewardName, def.RewardAmount, string.Empty);
        gtLogger.Log("hunt", "Hunt {0} complete: {1} {2}.", def.TargetName, def.RewardAmount, def.RewardName);

        saveData.NextAvailable = (int)pellaNo.gtTime.SecondsSince1970() + def.Cooldown;
        onSaveDataUpdated(def, saveData);
    }
}
