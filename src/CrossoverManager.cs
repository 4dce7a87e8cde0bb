using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Web;

/// <summary>
/// Cross-promotion with the companion game ("KKH"): variables shared between the two games,
/// launching the other game and the rewards for playing both.
/// The variables the two games share are kept on the game server per player (GET /xvars/{pid}:
/// {"vars": {"&lt;var&gt;": "&lt;value&gt;"}}; POST /xvars/{pid} {"&lt;var&gt;": "&lt;value&gt;"} sets them).
/// </summary>
public class CrossoverManager : gtCrossoverManager
{
	const string VarsEndpoint = "/xvars/{0}";
	const string VarsSalt = "SALT_CROSSOVER_VARS_PLACEHOLDER";
	const string SetVarSalt = "SALT_CROSSOVER_SET_PLACEHOLDER";

	/// <summary>The store page that installs or opens KKH.</summary>
	const string KKHStoreUrl = "market://details?id=com.example.kkh";

	/// <summary>The rewards for playing both games are those of this crossover offer.</summary>
	const string KKHRewardsPromoId = SpecialOffer.SpecialOffer_CrossoverKKHFirst;

	/// <summary>The variables shared with KKH.</summary>
	readonly Dictionary<string, string> vars = new Dictionary<string, string>();
	bool receivedVars;

	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		GetAllVars();
	}

	/// <summary>True when cross-promotion is switched off.</summary>
	public bool IsDisabled()
	{
		return KillSwitchManager.IsKilled("crossover");
	}

	/// <summary>Asks for every shared variable of the other games.</summary>
	public void GetAllVars()
	{
		string playerId = PlayerId;
		if (IsDisabled() || string.IsNullOrEmpty(playerId))
		{
			gtLogger.Log("crossover", "Crossover vars not fetched (disabled or no player id yet)");
			return;
		}

		gtRequest request = gtRequest.GetRequestGameObject("GetCrossoverVarsRequest");
		request.Init();
		request.Method = gtRequest.RequestMethod.Get;
		gtErrorCode err = request.SetEndpoint(string.Format(VarsEndpoint, gtNetworkManager.EscapeURL(playerId)));
		if (err == gtErrorCode.Success)
		{
			request.CallOnComplete = OnVarsReceived;
			err = request.Send(VarsSalt);
		}

		if (err != gtErrorCode.Success)
		{
			gtLogger.LogError("crossover", err, "Crossover vars could not be fetched");
			Destroy(request.gameObject);
		}
	}

	/// <summary>True once the other games' variables have arrived.</summary>
	public bool HasReceivedVars()
	{
		return receivedVars;
	}

	/// <summary>A shared variable of the game at gameIndex.</summary>
	public string GetCrossoverVar(int gameIndex, string varName)
	{
		string value;
		if (gameIndex == KKHGameIndex && vars.TryGetValue(varName, out value))
		{
			return value;
		}
		return string.Empty;
	}

	/// <summary>Sets one of this game's shared variables.</summary>
	public void SetVar(string varName, string value)
	{
		vars[varName] = value;

		string playerId = PlayerId;
		if (string.IsNullOrEmpty(playerId))
		{
			gtLogger.LogWarning("crossover", "No player id yet: crossover var {0} is not sent", varName);
			return;
		}

		gtRequest request = gtRequest.GetRequestGameObject("SetCrossoverVarRequest");
		request.Init();
		request.Method = gtRequest.RequestMethod.Post;
		request.BodyData = MiniJSON.Json.Serialize(new Dictionary<string, object> { { varName, value } });
		gtErrorCode err = request.SetEndpoint(string.Format(VarsEndpoint, gtNetworkManager.EscapeURL(playerId)));
		if (err == gtErrorCode.Success)
		{
			request.CallOnComplete = delegate(gtResponse response)
			{
				gtLogger.Log("crossover", "Set crossover var {0} = {1}: {2}", varName, value, response.GetStatusString());
			};
			err = request.Send(SetVarSalt);
		}

		if (err != gtErrorCode.Success)
		{
			gtLogger.LogError("crossover", err, "Crossover var {0} could not be sent", varName);
			Destroy(request.gameObject);
		}
	}

	/// <summary>
	/// The companion game's index among the games whose variables are shared (GetCrossoverVar's
	/// gameIndex); it is the only one.
	/// </summary>
	const int KKHGameIndex = 0;

	/// <summary>The companion game's id, reported with analytics.</summary>
	public int GetKKHGameId()
	{
		return KKHGameIndex;
	}

	/// <summary>Opens KKH (its store page, which launches it when installed).</summary>
	public void LaunchKKH()
	{
		gtLogger.Log("crossover", "Launching KKH");
		Application.OpenURL(KKHStoreUrl);
	}

	/// <summary>
	/// Gives the rewards for playing both games once: the KKH-first crossover offer's rewards.
	/// </summary>
	public void AwardKKHCrossoverRewards()
	{
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		if (varTable == null || promoManager == null || varTable.GetValue("awarded_kkh_crossover_rewards") == 1)
		{
			return;
		}

		SpecialOffer offer = promoManager.GetSpecialOffer(KKHRewardsPromoId);
		if (offer == null)
		{
			gtLogger.LogWarning("crossover", "No crossover offer {0} to reward", KKHRewardsPromoId);
			return;
		}

		foreach (PromoReward reward in offer.Data.Rewards)
		{
			promoManager.GivePromoReward(reward, false, offer.Data.PromoType, offer.Data.CurrentEventProgress, offer.UniqueId);
		}
		varTable.SetValue("awarded_kkh_crossover_rewards", 1);
		varTable.SetValue("pending_kkh_crossover_rewards", 0);
		gtLogger.Log("crossover", "Awarded the KKH crossover rewards");
	}

	void OnVarsReceived(gtResponse response)
	{
		if (response.StatusCode != 200)
		{
			gtLogger.LogWarning("crossover", "Crossover vars: {0}", response.GetStatusString());
			return;
		}

		Dictionary<string, object> body = MiniJSON.Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
		Dictionary<string, object> received = body != null ? body["vars"] as Dictionary<string, object> : null;
		vars.Clear();
		if (received != null)
		{
			foreach (KeyValuePair<string, object> receivedVar in received)
			{
				vars[receivedVar.Key] = Convert.ToString(receivedVar.Value);
			}
		}
		receivedVars = true;
		gtLogger.Log("crossover", "Received crossover vars");
	}

	/// <summary>This player's id, under which the server keeps the variables.</summary>
	static string PlayerId
	{
		get
		{
			gtPlayer player = GameManager.Instance.GetGtComponent<gtPlayer>();
			return player != null ? player.PlayerId : string.Empty;
		}
	}
}
