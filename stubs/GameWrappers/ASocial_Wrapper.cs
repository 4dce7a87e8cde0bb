// Stand-in for the ASocial plugin wrapper (Facebook login/graph/invites and the store's social
// service - Play Games sign-in and leaderboards - reached through one native wrapper). It is
// compiled into the game (stubs/GameWrappers) because its invite call takes the game's Zenmetor.Plugins.ASocial.Facebook.AppRequestType.
// There are no real accounts here: signing in to the store service or to Facebook signs in a
// local player (a Facebook "me" with the id FacebookAccountId and no friends), and invites and
// leaderboard scores only write their line.
using System;
using System.Collections.Generic;
using Prime31;

public class ASocial_Wrapper
{
	private const string LocalPlayerName = "Local Player";
	private const string LocalFacebookId = "local_player";
	private const string NotLoggedInError = "Not logged in to Facebook.";

	private static readonly ASocial_Wrapper instance = new ASocial_Wrapper();

	/// <summary>
	/// The Facebook account the local player signs in to (the player's --facebook setting): two
	/// devices signed in to one account find each other's saves.
	/// </summary>
	public static string FacebookAccountId = LocalFacebookId;

	private bool signedIn;
	private bool facebookLoggedIn;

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
		return facebookLoggedIn;
	}

	public void LoginFB()
	{
		facebookLoggedIn = true;
		gtLogger.Log("social", "ASocial stand-in: Facebook login as the local player {0}.", FacebookAccountId);
		if (OnFacebookLogin != null)
		{
			OnFacebookLogin();
		}
	}

	public void LogoutFB()
	{
		facebookLoggedIn = false;
	}

	public void GetMe(Action<string, FacebookMeResult> callback)
	{
		if (callback == null)
		{
			return;
		}
		if (!facebookLoggedIn)
		{
			callback(NotLoggedInError, null);
			return;
		}
		FacebookMeResult me = new FacebookMeResult();
		me.id = FacebookAccountId;
		me.first_name = LocalPlayerName;
		callback(null, me);
	}

	public void GetFriends(Action<string, FacebookFriendsResult> callback)
	{
		if (callback == null)
		{
			return;
		}
		if (!facebookLoggedIn)
		{
			callback(NotLoggedInError, null);
			return;
		}
		callback(null, new FacebookFriendsResult());
	}

	public void RequestFacebookInvite(Dictionary<Zenmetor.Plugins.ASocial.Facebook.AppRequestType, string> inviteValues)
	{
		gtLogger.Log("social", "ASocial stand-in: Facebook invite not sent, there is no Facebook account.");
	}

	#endregion
}
