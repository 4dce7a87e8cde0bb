// Stand-in for the ASocial plugin wrapper (Facebook login/graph/invites and the store's social
// service - Play Games sign-in and leaderboards - reached through one native wrapper). It lives in
// src/ because its invite call takes the game's Zenmetor.Plugins.ASocial.Facebook.AppRequestType.
// There are no real accounts here: signing in to the store service signs in a local player,
// Facebook login fails (no account), graph requests answer with an error, and invites and
// leaderboard scores only write their line.
using System;
using System.Collections.Generic;
using Prime31;

public class ASocial_Wrapper
{
	private const string LocalPlayerName = "Local Player";
	private const string NotLoggedInError = "Not logged in to Facebook.";

	private static readonly ASocial_Wrapper instance = new ASocial_Wrapper();

	private bool signedIn;

	public static ASocial_Wrapper Instance
	{
		get { return instance; }
	}

	/// <summary>Raised when a Facebook login succeeds.</summary>
	public event Action OnFacebookLogin;

	/// <summary>Raised when a Facebook login fails.</summary>
	public event Action<P31Error> OnFacebookLoginFail;

	/// <summary>Raised when signing in to the store's social service succeeds.</summary>
	public event Action OnMarketLoginSuccess;

	#region Store social service

	public bool IsSignedIn()
	{
		return signedIn;
	}

	public void SignIn()
	{
		signedIn = true;
		gtLogger.Log("social", "ASocial stand-in: signed in as {0}.", LocalPlayerName);
		if (OnMarketLoginSuccess != null)
		{
			OnMarketLoginSuccess();
		}
	}

	/// <summary>The signed-in player's name; empty while not signed in.</summary>
	public string GetDisplayName()
	{
		return signedIn ? LocalPlayerName : string.Empty;
	}

	public void UpdateLeaderboard(string leaderboardId, int score)
	{
		gtLogger.Log("social", "ASocial stand-in: leaderboard {0} score {1}.", leaderboardId, score);
	}

	#endregion

	#region Facebook

	public void InitFB()
	{
	}

	public bool IsFacebookLoggedIn()
	{
		return false;
	}

	public void LoginFB()
	{
		gtLogger.Log("social", "ASocial stand-in: Facebook login failed, there is no Facebook account.");
		if (OnFacebookLoginFail != null)
		{
			OnFacebookLoginFail(new P31Error());
		}
	}

	public void LogoutFB()
	{
	}

	public void GetMe(Action<string, FacebookMeResult> callback)
	{
		if (callback != null)
		{
			callback(NotLoggedInError, null);
		}
	}

	public void GetFriends(Action<string, FacebookFriendsResult> callback)
	{
		if (callback != null)
		{
			callback(NotLoggedInError, null);
		}
	}

	public void RequestFacebookInvite(Dictionary<Zenmetor.Plugins.ASocial.Facebook.AppRequestType, string> inviteValues)
	{
		gtLogger.Log("social", "ASocial stand-in: Facebook invite not sent, there is no Facebook account.");
	}

	#endregion
}
