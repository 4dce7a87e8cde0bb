using System;
using UnityEngine;
using pellaNo.Objects;

/// <summary>
/// The community event: every player's contributions (the "droplets" player value) add up to a
/// shared total that unlocks a series of goals.
/// </summary>
public class CommunityEventManager : gtComponent
{
	/// <summary>The shared total so far.</summary>
	public float CommunityProgress { get; private set; }

	/// <summary>The total the current goal needs.</summary>
	public float CommunityGoal { get; private set; }

	/// <summary>Index of the current goal in the goal list.</summary>
	public int GoalIndex { get; private set; }

	/// <summary>
	/// Progress towards the current goal as a 0..1 fill (0 while no goal is set).
	/// </summary>
	public float GetCommunityProgressPercentDisplay()
	{
		if (CommunityGoal <= 0f)
		{
			return 0f;
		}
		return Mathf.Clamp01(CommunityProgress / CommunityGoal);
	}

	/// <summary>
	/// Adds a verified droplet purchase to the player's contribution.
	/// </summary>
	public void RedeemOnReceiptVerified(int amount)
	{
		throw new NotImplementedException();
	}
}
