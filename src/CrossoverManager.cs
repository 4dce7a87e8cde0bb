using System;

/// <summary>
/// Cross-promotion with the companion game ("KKH"): variables shared between the two games,
/// launching the other game and the rewards for playing both.
/// </summary>
public class CrossoverManager : gtCrossoverManager
{
	/// <summary>True when cross-promotion is switched off.</summary>
	public bool IsDisabled()
	{
		throw new NotImplementedException();
	}

	/// <summary>Asks for every shared variable of the other games.</summary>
	public void GetAllVars()
	{
		throw new NotImplementedException();
	}

	/// <summary>True once the other games' variables have arrived.</summary>
	public bool HasReceivedVars()
	{
		throw new NotImplementedException();
	}

	/// <summary>A shared variable of the game at gameIndex.</summary>
	public string GetCrossoverVar(int gameIndex, string varName)
	{
		throw new NotImplementedException();
	}

	/// <summary>Sets one of this game's shared variables.</summary>
	public void SetVar(string varName, string value)
	{
		throw new NotImplementedException();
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

	public void LaunchKKH()
	{
		throw new NotImplementedException();
	}

	public void AwardKKHCrossoverRewards()
	{
		throw new NotImplementedException();
	}
}
