using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Web;

/// <summary>
/// The community event: every player's contributions (the "droplets" player value) add up to a
/// shared total that unlocks a series of goals.
/// The game server keeps the total: POST /community/{pid} {"droplets": n} sets this player's
/// contribution and answers {"progress": total, "goals": [total needed by each goal]}. The
/// contribution is sent once after loading and again whenever the player's droplets change.
/// </summary>
public class CommunityEventManager : gtComponent
{
	const string ContributeEndpoint = "/community/{0}";
	const string ContributeSalt = "SALT_COMMUNITY_PLACEHOLDER";

	/// <summary>The contribution the server last took; -1 before the first.</summary>
	int sentDroplets = -1;
	bool sending;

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
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		if (varTable != null)
		{
			varTable.SetValue("droplets_pending", Math.Max(0, varTable.GetValue("droplets_pending") - amount));
		}

		Player player = GameManager.Instance.GetGtComponent<Player>();
		if (player != null)
		{
			player.Data.IncrementValue("droplets", amount);
			gtLogger.Log("community", "Redeemed {0} droplets, contribution {1}", amount, player.Data.GetValue("droplets"));
		}
	}

	protected override void OnUpdate()
	{
		if (!postLoadInitDone || sending)
		{
			return;
		}

		Player player = GameManager.Instance.GetGtComponent<Player>();
		if (player == null || player.Data == null || string.IsNullOrEmpty(player.PlayerId))
		{
			return;
		}

		int droplets = player.Data.GetValue("droplets");
		if (droplets != sentDroplets)
		{
			SendContribution(player.PlayerId, droplets);
		}
	}

	void SendContribution(string playerId, int droplets)
	{
		gtRequest request = gtRequest.GetRequestGameObject("CommunityContributionRequest");
		request.Init();
		request.Method = gtRequest.RequestMethod.Post;
		request.BodyData = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "droplets", droplets } });
		gtErrorCode err = request.SetEndpoint(string.Format(ContributeEndpoint, gtNetworkManager.EscapeURL(playerId)));
		if (err == gtErrorCode.Success)
		{
			request.CallOnComplete = delegate(gtResponse response)
			{
				sending = false;
				OnProgressReceived(response, droplets);
			};
			err = request.Send(ContributeSalt);
		}

		if (err != gtErrorCode.Success)
		{
			gtLogger.LogError("community", err, "The community contribution could not be sent");
			Destroy(request.gameObject);
			// Not sent again until the droplets change.
			sentDroplets = droplets;
			return;
		}
		sending = true;
	}

	/// <summary>
	/// Takes the shared total and the goals; the current goal is the first one the total has not
	/// reached (the last one once all are reached).
	/// </summary>
	void OnProgressReceived(gtResponse response, int droplets)
	{
		sentDroplets = droplets;
		Dictionary<string, object> body = response.StatusCode == 200 ? MiniJSON.Json.Deserialize(response.ResponseString) as Dictionary<string, object> : null;
		if (body == null)
		{
			gtLogger.LogWarning("community", "Community progress: {0}", response.GetStatusString());
			return;
		}

		CommunityProgress = Convert.ToSingle(body["progress"]);
		List<object> goals = body["goals"] as List<object>;
		GoalIndex = 0;
		CommunityGoal = 0f;
		if (goals != null && goals.Count > 0)
		{
			while (GoalIndex < goals.Count - 1 && CommunityProgress >= Convert.ToSingle(goals[GoalIndex]))
			{
				GoalIndex++;
			}
			CommunityGoal = Convert.ToSingle(goals[GoalIndex]);
		}
		gtLogger.Log("community", "Community progress {0}, goal {1} ({2})", CommunityProgress, CommunityGoal, GoalIndex);
	}
}
