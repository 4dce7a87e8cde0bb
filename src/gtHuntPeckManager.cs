using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Utilities;

/// <summary>
/// The framework's hunt-and-peck component: reads the hunt definitions and, when a scene has
/// faded in, places each hunt of that scene in it, sets it up with its definition and hangs it
/// on its target task, whose option then starts it. The game's hunt state is saved in the bucket
/// MetaKey, under HuntJsonKey.
/// </summary>
public class gtHuntPeckManager : gtComponent
{
    /// <summary>
    /// The hunt definitions: scene id, target (task id), items separated by ';', reward name,
    /// reward amount, cooldown in seconds; the first row is the header.
    /// </summary>
    [SerializeField]
    private TextAsset huntPeckCsv = null;

    /// <summary>The hunt placed in a scene for each definition.</summary>
    [SerializeField]
    private gtHuntPeck huntPeckPrefab = null;

    private readonly List<gtHuntPeckDef> huntDefs = new List<gtHuntPeckDef>();

    /// <summary>Save bucket of the hunts.</summary>
    public string MetaKey
    {
        get { return "HuntPeck"; }
    }

    /// <summary>Key of the hunts in the bucket.</summary>
    public string HuntJsonKey
    {
        get { return "hunts"; }
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        huntDefs.Clear();
        List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(huntPeckCsv);
        for (int i = 1; i < rows.Count; ++i)
        {
            List<string> row = rows[i];
            if (row.Count < 6 || string.IsNullOrEmpty(row[0]))
            {
                continue;
            }

            gtHuntPeckDef def = new gtHuntPeckDef();
            def.SceneId = row[0];
            def.TargetName = row[1];
            def.Items = new List<string>(row[2].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            def.RewardName = row[3];
            def.RewardAmount = Convert.ToInt32(row[4]);
            def.Cooldown = Convert.ToInt32(row[5]);
            huntDefs.Add(def);
        }
    }

    /// <summary>
    /// Places the scene's hunts under its location and hangs each on the scene's task named by
    /// its target.
    /// </summary>
    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);

        gtLocation location = gtLocation.CurrentLocation;
        if (location == null || sceneData == null)
        {
            return;
        }

        gtTask[] tasks = FindObjectsOfType<gtTask>();
        for (int i = 0; i < huntDefs.Count; ++i)
        {
            gtHuntPeckDef def = huntDefs[i];
            if (def.SceneId != sceneData.UniqueId)
            {
                continue;
            }

            gtHuntPeck huntPeck = Instantiate(huntPeckPrefab);
            huntPeck.name = def.TargetName + "_hunt";
            huntPeck.transform.SetParent(location.transform, false);
            huntPeck.gameObject.SetActive(true);
            huntPeck.Definition = def;
            SetupHuntPeck(huntPeck, def);

            for (int t = 0; t < tasks.Length; ++t)
            {
                if (tasks[t].Definition != null && tasks[t].Definition.TaskId == def.TargetName)
                {
                    tasks[t].HuntPeckObj = huntPeck;
                }
            }
        }
    }

    /// <summary>
    /// Prepares a hunt placed in the scene with its definition. A plain gtHuntPeck needs nothing
    /// beyond the definition it already holds; the game's manager gives its hunts their save data.
    /// </summary>
    protected virtual void SetupHuntPeck(gtHuntPeck huntPeck, gtHuntPeckDef def)
    {
    }
}
