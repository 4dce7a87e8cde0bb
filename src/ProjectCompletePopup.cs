/*
 * Drives the popup shown when a project or date finishes. SetProjectInstance must be called first,
 * because the other methods read the stored instance. It fills the header, body, stars and
 * rewards. When the selfie scene is overridden, EnableSelfieEngine dresses the scene from the
 * project's selfie options picked by progress, and for dates it also picks a VIP pose from that
 * progress. Posting or sharing a photoshoot at full progress sets a variable flag, and MakePost
 * turns duration and performance into a social network post.
 */
using System;
using pellaNo.Manager;
using UnityEngine;
using System.Collections.Generic;
using pellaNo.UI;

[RequireComponent(typeof(gtCanvas))]
public class ProjectCompletePopup : SelfieSharePopup
{
    private gtProjectManager.ProjectInstance projectInstance;
    [SerializeField]
    private gtUIText headerText;
    [SerializeField]
    private gtUIText bodyText;
    [SerializeField]
    private ProjectFinalStarsUI starsUI;
    [SerializeField]
    private Transform rewardLayout;

    /// <summary>
    /// When false, EnableSelfieEngine keeps the scene set up by the base class and changes only the
    /// selection.
    /// </summary>
    public bool ShouldOverrideSelfieScene { get; set; }

    protected override void Awake()
    {
        base.Awake();
        if (starsUI == null)
        {
            gtLogger.LogError("Project", "Missing project complete screen stars UI");
        }
    }

    protected override void EnableSelfieEngine()
    {
        base.EnableSelfieEngine();
        SelfieCustDataSource selfieCustDataSource = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
        // All three conditions must hold, otherwise only the final engine.Select(null) runs.
        if (ShouldOverrideSelfieScene && engine != null && selfieCustDataSource != null)
        {
            if (projectInstance.ProjectDefinition.SelfieCusts != null)
            {
                // Progress is scaled onto the key indices and then truncated. For example, with 3
                // keys and progress 0.6 we get 2 × 0.6 = 1.2, which selects key "1". Progress 1.0
                // selects key "2", and progress 1.5 gives 3, which fails the bound check and is
                // skipped.
                float progressPercent = (projectInstance.ProjectDefinition.SelfieCusts.Keys.Count - 1) * GetProgressPercent();
                int progressKeyIndex = (int)progressPercent;
                if (progressKeyIndex < projectInstance.ProjectDefinition.SelfieCusts.Keys.Count && projectInstance.ProjectDefinition.SelfieCusts.ContainsKey(progressKeyIndex.ToString()))
                {
                    List<string> projSelfieCusts = projectInstance.ProjectDefinition.SelfieCusts[progressKeyIndex.ToString()];
                    // Only unlocked options whose id appears in the chosen list become part of the
                    // scene.
                    List<ISelfieCustData> projectSelfieScene = selfieCustDataSource.AllCustOptions.FindAll(cust => !selfieCustDataSource.IsOptionLocked(cust) && projSelfieCusts.Contains(cust.Id));

                    string npcEmotion = string.Empty;
                    string playerEmotion = string.Empty;

                    // An entry containing "n." sets the NPC emotion and one containing "p." sets
                    // the player emotion, each from its text after the first two characters, so
                    // "n.x" gives "x". A later entry overwrites an earlier one.
                    for (int i = 0; i < projSelfieCusts.Count; i++)
                    {
                        if (projSelfieCusts[i].Contains("n."))
                        {
                            npcEmotion = projSelfieCusts[i].Substring(2);
                        }
                        else if (projSelfieCusts[i].Contains("p."))
                        {
                            playerEmotion = projSelfieCusts[i].Substring(2);
                        }
                    }

                    List<ISelfieCustData> VIPData = projectSelfieScene.FindAll(cust => cust.OptionType == SelfieCustDataSource.CustType.KrewVIP);

                    KrewVipData vip = null;
                    if (VIPData.Count > 0)
                    {
                        // If several VIP options are listed, the last one found is used.
                        vip = VIPData[VIPData.Count - 1] as KrewVipData;
                    }
                    
                    KrewVipOption vipEmotion = null;

                    if (vip != null)
                    {
                        vipEmotion = Array.Find(vip.Emotions, emotion => emotion.Emotion == npcEmotion);
                        // When the named emotion is missing or locked, the VIP's first emotion is
                        // used instead.
                        if (vipEmotion == null || selfieCustDataSource.IsOptionLocked(vipEmotion))
                        {
                            vipEmotion = vip.Emotions[0];
                        }

                        // VIP entries are removed from the scene list because the VIP is shown
                        // through ShowVIP below, not through the generic Set loop.
                        VIPData.ForEach((v) => projectSelfieScene.Remove(v));
                    }

                    for (int i = 0; i < projectSelfieScene.Count; i++)
                    {
                        engine.Set(projectSelfieScene[i], true);
                    }

                    if (vip != null && vipEmotion != null)
                    {
                        engine.ShowVIP(vip, false);
                        engine.Set(vipEmotion);
                    }

                    // The player emotion is looked up among every unlocked option, not only the
                    // project's list.
                    ISelfieCustData playerEmotionData = selfieCustDataSource.AllCustOptions.Find(cust => !selfieCustDataSource.IsOptionLocked(cust) && cust.Id == playerEmotion);
                    if (playerEmotionData != null)
                    {
                        engine.Set(playerEmotionData);
                    }

                }

                // Dates also apply an NPC pose. This runs after the selfie-option block, so its
                // VIP and pose are applied after any set there.
                if (projectInstance.IsDate)
                {
                    KrewVipData vip = selfieCustDataSource.AllCustOptions.Find(cust => !selfieCustDataSource.IsOptionLocked(cust) && cust.Id == projectInstance.DateNpcId) as KrewVipData;
                    KrewVipOption vipEmotion = null;
                    if (vip != null)
                    {
                        string vipEmo = string.Empty;
                        // The pose follows progress scaled onto the six poses and kept within
                        // them, so full progress or more shows "pose_love" and below 1 gives "pose_wtf".
                        switch (Mathf.Clamp((int)(GetProgressPercent() * 5), 0, 5))
                        {
                            case 5: vipEmo = "pose_love"; break;
                            case 4: vipEmo = "pose_happy"; break;
                            case 3: vipEmo = "pose_normal"; break;
                            case 2: vipEmo = "pose_upset"; break;
                            case 1: vipEmo = "pose_sad"; break;
                            default: vipEmo = "pose_wtf"; break;
                        }
                        // If the VIP has no emotion with this pose name, vipEmotion stays null and
                        // the VIP is not shown.
                        vipEmotion = Array.Find(vip.Emotions, emo => emo.Emotion == vipEmo);
                    }
                    if (vip != null && vipEmotion != null)
                    {
                        engine.ShowVIP(vip, false);
                        engine.Set(vipEmotion);
                    }
                }
                
            }

            // Clears any selection, whether or not the scene was changed above.
            engine.Select(null);
        }
    }

    public void SetProjectInstance(gtProjectManager.ProjectInstance instance)
    {
        projectInstance = instance;
        headerText.SetText(projectInstance.PopupTitle);
        bodyText.SetText(projectInstance.PopupMessage);
        starsUI.SetProjectProgress(projectInstance);

        // Rewards come as name-to-amount pairs from the project manager and are laid out under
        // rewardLayout.
        Dictionary<string, int> rewards = GameManager.Instance.GetGtComponent<ProjectManager>().GetRewardsForProject(projectInstance);
        RewardDisplayer rd = new RewardDisplayer();
        rd.DisplayRewards(rewards, rewardLayout, true);
    }

    public override void HandlePostToFeedButtonPressed()
    {
        base.HandlePostToFeedButtonPressed();

        // The flag is set only when the project's platform contains "photoshoot" and progress has
        // reached the target; HandleShareItButtonPressed repeats the same check.
        if (projectInstance.ProjectDefinition.Platform.Contains("photoshoot") && GetProgressPercent() >= 1)
        {
            VariableTable VT = GameManager.Instance.GetGtComponent<VariableTable>();
            if (VT)
            {
                VT.SetValue("first_five_star_photoshoot", 1);

            }
        }
    }

    public override void HandleShareItButtonPressed()
    {
        base.HandleShareItButtonPressed();

        if (projectInstance.ProjectDefinition.Platform.Contains("photoshoot") && GetProgressPercent() >= 1)
        {
            VariableTable VT = GameManager.Instance.GetGtComponent<VariableTable>();
            if (VT)
            {
                VT.SetValue("first_five_star_photoshoot", 1);

            }
        }
    }

    protected override void MakePost(string selfiePath)
    {
        uint durationSecs = 0;
        float perfPercentage = 0;
        if (projectInstance.IsDate)
        {
            durationSecs = (uint)(projectInstance.DateData.Duration);
            // Performance is progress divided by target. For example, 45 / 60 gives 0.75, and
            // perfLevel below becomes (int)(0.75 × 5) = 3.
            perfPercentage = (float)projectInstance.Progress / (float)projectInstance.DateData.TargetPerformance;
        }
        else
        {
            durationSecs = (uint)(projectInstance.ProjectRole.TimeSeconds);
            perfPercentage = (float)projectInstance.Progress / (float)projectInstance.ProjectRole.TargetPerformance;
        }

        int perfLevel = 0;
        // Unlike the date pose above, this level is not clamped, so progress above the target
        // gives a level past 5.
        perfLevel = (int)(perfPercentage * 5);

        SocialNetwork SN = GameManager.Instance.GetGtComponent<SocialNetwork>();
        if (SN != null)
        {
            SN.MakePlayerPost(selfieMessage.text, projectInstance.FameReward, durationSecs, selfiePath, false, projectInstance.ProjectDefinition.Name, perfLevel);
        }
    }

    /// <summary>
    /// Gives progress as a fraction of the date or role target performance; 1 means the target was
    /// reached.
    /// </summary>
    private float GetProgressPercent()
    {
        float progress;
        if (projectInstance.IsDate)
        {
            progress = (float)projectInstance.Progress / (float)projectInstance.DateData.TargetPerformance;
        }
        else
        {
            progress = (float)projectInstance.Progress / (float)projectInstance.ProjectRole.TargetPerformance;
        }
        return progress;
    }
}
