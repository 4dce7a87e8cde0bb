/*
 * Maps named feature and SDK switches to integer remote constants in the NetworkManager's
 * RemoteConstantManager: the string constants are the keys, IsKilled and IsEnabled read them, and
 * SetKillSwitch writes them. Each call fetches the NetworkManager from GameManager.Instance again.
 */
using UnityEngine;
using pellaNo.Manager;

public static class KillSwitchManager 
{
	public const string	HEADSHOTS_SAVE         = "headshots_save";
	public const string	HEADSHOTS_LOAD         = "headshots_load";
	public const string SOCIAL_POST_UPLOAD     = "social_post_upload";
	public const string	FEED                   = "feed";
	public const string	SAVING                 = "saving";
	public const string GETFRIENDS_RESUME      = "get_friends_on_resume";
	public const string HELPSHIFT              = "sdk_helpshift";
	
	public  const string ZENMETOR_ANALYTICS      = "sdk_zenmetor_analytics";
	public  const string UPSIGHT            = "sdk_upsight";
	public  const string CRITTERCISM        = "sdk_crittercism";
	public  const string FACEBOOK           = "sdk_facebook";
	public  const string ADCOLONY           = "sdk_adcolony";
	public  const string FYBER              = "sdk_fyber";
	public  const string ADJUST             = "sdk_adjust";
	public  const string UNITY_ADS          = "sdk_unity_ads";
	public  const string MOPUB              = "sdk_mopub";
	public  const string KONTAGENT          = "sdk_kontagent";
	public  const string GACHA              = "gacha";
	public  const string CLOCK_CHEATING     = "clock_cheating";
	public  const string REMOVE_DUPE_GOALS  = "remove_dupe_goals";
	public  const string RANDOMIZE_PROFS    = "randomize_profs";
	
	public const string NATIVE_SDK_APPLOVIN			= "sdk_applovin";
	public const string NATIVE_SDK_APPLOVIN_LOAD	= "sdk_applovin_load";
	public const string NATIVE_SDK_INMOBI		    = "sdk_inmobi";
	public const string NATIVE_SDK_INMOBI_LOAD		= "sdk_inmobi_load";
	
	
	/// <summary>
	/// True only when the stored value is 1; the default of 0 makes an unset key read as not
	/// killed.
	/// </summary>
	public static bool IsKilled(string s)
	{
		NetworkManager netMan = GameManager.Instance.GetGtComponent<NetworkManager>();
		return netMan.RemoteConstantManager.Get<int>(s,0) == 1 ? true : false;
	}

	/// <summary>
	/// True only when the stored value is 0; the default of 1 makes an unset key read as not
	/// enabled, and any value other than 0 or 1 makes both this and IsKilled false.
	/// </summary>
	public static bool IsEnabled(string s)
	{
		NetworkManager netMan = GameManager.Instance.GetGtComponent<NetworkManager>();
		return netMan.RemoteConstantManager.Get<int>(s,1) == 0 ? true : false;
	}
	
	public static void SetKillSwitch(string s, bool dead)
	{
		NetworkManager netMan = GameManager.Instance.GetGtComponent<NetworkManager>();
		// Writes 1 for dead and 0 otherwise, so after SetKillSwitch(s, false) IsEnabled(s) is
		// true.
		netMan.RemoteConstantManager.Set(s,dead ? 1 : 0);
	}
	
	public static bool Native_SDKIsKilled(string sdk)
	{
		return false;

	}
	public static void Native_KillSDK(string sdk, bool dead)
	{
		
	}

}
