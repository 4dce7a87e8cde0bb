/// <summary>
/// Called when a reward object on screen is triggered (collected); gtRewardObject.Initialize takes
/// it, the reward manager passes its OnRewardTriggered.
/// </summary>
public delegate void RewardTriggered(pellaNo.Rendering.gtRewardObject reward);
