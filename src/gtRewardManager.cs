using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.GameSystems;
using pellaNo.Manager;

/// <summary>
/// The framework's reward component: rewards are handed out as pickups placed in the scene
/// (gtRewardObject), which the player collects; a reward that cannot be shown yet (the scene is
/// changing) waits as a delayed reward. At most maximumRewardsOnScreen pickups are shown at once.
/// </summary>
public class gtRewardManager : gtStaticComponent<gtRewardManager>
{
    #region Inspector

    /// <summary>How many pickups may be on screen at once.</summary>
    public float maximumRewardsOnScreen = 20f;

    /// <summary>The pickup prefab of each reward type.</summary>
    public List<RewardPrefab> rewardPrefabs = new List<RewardPrefab>();

    /// <summary>A reward type ("cash", "gems"...) and the pickup that shows it.</summary>
    [Serializable]
    public class RewardPrefab
    {
        public string rewardName;
        public gtRewardObject prefab;
    }

    #endregion

    #region Fields

    /// <summary>The pickups on screen, oldest first.</summary>
    protected List<gtRewardObject> displayedRewards = new List<gtRewardObject>();

    /// <summary>Rewards waiting to be placed.</summary>
    protected List<DelayedRewardData> delayedRewards = new List<DelayedRewardData>();

    int pickupsPlaced;

    #endregion

    #region Rewards

    /// <summary>
    /// Places the pickups for a reward (rewardType is the hash of its name) at position.
    /// extraData goes with the reward (a giftbox id); cleanup removes the pickups when the scene
    /// changes.
    /// </summary>
    public virtual void GenerateReward(Vector2 position, int rewardType, int amount, string extraData = "", bool cleanup = true)
    {
        RewardPrefab reward = rewardPrefabs.Find(candidate => gtHelpers.Hash(candidate.rewardName) == rewardType);
        if (reward == null || reward.prefab == null)
        {
            gtLogger.LogError("rewards", gtErrorCode.BadData, "No reward pickup for reward type {0}.", rewardType);
            return;
        }

        // While the scene changes the pickup waits, to be placed in the next scene.
        gtSceneManager sceneManager = gtGameManager.Instance.GetGtComponent<gtSceneManager>();
        if (sceneManager != null && sceneManager.IsChangingScenes)
        {
            AddDelayedReward(position, reward.rewardName, amount, extraData);
            return;
        }

        // The oldest pickup is collected to make room.
        if (displayedRewards.Count >= maximumRewardsOnScreen && displayedRewards[0] != null)
        {
            displayedRewards[0].Trigger();
        }

        gtRewardObject rewardObject = Instantiate(reward.prefab);
        rewardObject.name = reward.rewardName + "_" + (++pickupsPlaced);
        gtLocation location = gtLocation.CurrentLocation;
        if (cleanup && location != null)
        {
            // It goes with the scene.
            rewardObject.transform.SetParent(location.transform, false);
        }
        else
        {
            DontDestroyOnLoad(rewardObject.gameObject);
        }
        rewardObject.gameObject.SetActive(true);

        SetUpRewardObject(rewardObject, position, amount, reward.rewardName, extraData);
        gtLogger.Log("rewards", "{0} {1} dropped.", amount, reward.rewardName);
    }

    /// <summary>
    /// Places the pickups for the reward called rewardName ("cash", "gems", "energy"...).
    /// </summary>
    public void GenerateReward(Vector2 position, string rewardName, int amount, string extraData = "", bool cleanup = true)
    {
        GenerateReward(position, gtHelpers.Hash(rewardName), amount, extraData, cleanup);
    }

    /// <summary>
    /// Keeps a reward to be placed later.
    /// </summary>
    public void AddDelayedReward(Vector2 position, string rewardName, int amount, string extraData = "")
    {
        DelayedRewardData reward = new DelayedRewardData();
        reward.toSpawnPosition = position;
        reward.toSpawnName = rewardName;
        reward.toSpawnAmount = amount;
        reward.extraData = extraData ?? string.Empty;
        delayedRewards.Add(reward);
    }

    /// <summary>
    /// Collects every pickup on screen now.
    /// </summary>
    public void TriggerAllRewards()
    {
        gtRewardObject[] shown = displayedRewards.ToArray();
        for (int i = 0; i < shown.Length; ++i)
        {
            if (shown[i] != null)
            {
                shown[i].Trigger();
            }
        }

        displayedRewards.RemoveAll(reward => reward == null);
    }

    #endregion

    #region Component

    /// <summary>
    /// Before the scene changes, the pickups that go with it are collected, so that nothing
    /// dropped is lost.
    /// </summary>
    public override void OnPreSceneChange(gtLocationData sceneData)
    {
        base.OnPreSceneChange(sceneData);

        gtRewardObject[] shown = displayedRewards.ToArray();
        for (int i = 0; i < shown.Length; ++i)
        {
            if (shown[i] != null && shown[i].transform.parent != null)
            {
                shown[i].Trigger();
            }
        }

        displayedRewards.RemoveAll(reward => reward == null);
    }

    /// <summary>
    /// The rewards that waited for the scene are placed once it has faded in.
    /// </summary>
    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);

        DelayedRewardData[] waiting = delayedRewards.ToArray();
        delayedRewards.Clear();
        for (int i = 0; i < waiting.Length; ++i)
        {
            GenerateReward(waiting[i].toSpawnPosition, waiting[i].toSpawnName, waiting[i].toSpawnAmount, waiting[i].extraData, true);
        }
    }

    #endregion

    #region Pickups

    /// <summary>
    /// Places a new pickup at position, gives it its reward and shows it.
    /// </summary>
    protected void SetUpRewardObject(gtRewardObject rewardObject, Vector2 position, int amount, string rewardType, string extraData)
    {
        if (rewardObject == null)
        {
            gtLogger.LogError("rewards", gtErrorCode.BadData, "No reward object to set up for {0}.", rewardType);
            return;
        }

        rewardObject.transform.position = new Vector3(position.x, position.y, rewardObject.transform.position.z);
        rewardObject.Initialize(amount, rewardType, OnRewardTriggered, extraData);
        displayedRewards.Add(rewardObject);
    }

    /// <summary>
    /// A pickup was collected: it is no longer on screen.
    /// </summary>
    protected virtual void OnRewardTriggered(gtRewardObject reward)
    {
        displayedRewards.Remove(reward);
    }

    #endregion
}
