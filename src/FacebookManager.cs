using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Social;

/// <summary>
/// The game's Facebook component: tells listeners when a Facebook session opens and handles the
/// outcome of a login started from the Facebook login popup (which offers FacebookLoginRewards).
/// </summary>
public class FacebookManager : gtFacebook
{
	/// <summary>Raised when a Facebook session opens.</summary>
	public event Action OnFacebookLogin = delegate { };

	/// <summary>
	/// The rewards the login popup offers; the popup manager shares its list here.
	/// </summary>
	public List<TaskCurrency> FacebookLoginRewards { get; set; }

	/// <summary>
	/// Login started from the popup succeeded: the popup's rewards are given.
	/// </summary>
	public void OnFacebookLoginFromPopup()
	{
		OnFacebookLogin -= OnFacebookLoginFromPopup;
		if (ASocial_Wrapper.Instance != null)
		{
			ASocial_Wrapper.Instance.OnFacebookLoginFail -= OnFacebookFailLoginFromPopup;
		}

		// The reward is given once, for the first login (the quest event checks the same variable).
		VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();
		if (variables.GetValue("FacebookLoggedIn") != 0)
		{
			gtLogger.Log("social", "Facebook login from the popup: the reward was already given.");
			return;
		}
		variables.SetValue("FacebookLoggedIn", 1);

		RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
		UnityEngine.Vector3 position = UnityEngine.Camera.main != null ? UnityEngine.Camera.main.transform.position : UnityEngine.Vector3.zero;
		foreach (TaskCurrency reward in FacebookLoginRewards ?? new List<TaskCurrency>())
		{
			rewardManager.GenerateReward(position, reward.Name, reward.Amount, string.Empty, true);
		}
		gtLogger.Log("social", "Facebook login from the popup rewarded.");
	}

	/// <summary>
	/// Login started from the popup failed: the popup's handlers are dropped again, so a later
	/// login does not act on them.
	/// </summary>
	public void OnFacebookFailLoginFromPopup(Prime31.P31Error error)
	{
		OnFacebookLogin -= OnFacebookLoginFromPopup;
		if (ASocial_Wrapper.Instance != null)
		{
			ASocial_Wrapper.Instance.OnFacebookLoginFail -= OnFacebookFailLoginFromPopup;
		}
		gtLogger.Log("social", "Facebook login from the popup failed.");
	}

	protected override void HandleSessionOpenedEvent()
	{
		base.HandleSessionOpenedEvent();
		OnFacebookLogin();
	}
}
