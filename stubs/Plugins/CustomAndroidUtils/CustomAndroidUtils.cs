// Stand-in for CustomAndroidUtils, the game's Android utility plugin (Java helpers: device GUID,
// app version override, native share sheets, the Play Games social popup, Android analytics and
// revenue events). There is no Android device here: Init makes the instance, shares and popups
// only write their line to standard output, and an image-share callback runs when the game asks
// for it.
using System;
using Plugins;
using UnityEngine;

public class CustomAndroidUtils
{
	private static CustomAndroidUtils instance;

	private Action imageShareCallback;

	/// <summary>Null until Init has run.</summary>
	public static CustomAndroidUtils Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Link to the game's store page; this build is in no store, so there is none.
	/// </summary>
	public static string AndroidStoreLink
	{
		get { return string.Empty; }
	}

	/// <summary>
	/// Folder URL of the bundles shipped with the app (the APK's assets on Android; the
	/// StreamingAssets folder here). A bundle's file name is appended to it.
	/// </summary>
	public static string StreamingAssetsAPKPath
	{
		get { return "file://" + Application.streamingAssetsPath + "/"; }
	}

	public static void Init()
	{
		if (instance == null)
		{
			instance = new CustomAndroidUtils();
		}
	}

	/// <summary>Polled every frame for native messages; none arrive here.</summary>
	public void HandleUpdates()
	{
	}

	public void OnResume()
	{
	}

	/// <summary>A new player id (on Android it is derived from the device's Android id).</summary>
	public string CreateGUIDWithAndroidID()
	{
		return Guid.NewGuid().ToString();
	}

	/// <summary>No override: the app's own version stands.</summary>
	public string GetAppVersionNameOverride()
	{
		return null;
	}

	/// <summary>Swaps the Game Center button art for the Play Games one; there is no button art here.</summary>
	public void ChangeGameCenterForAndroid()
	{
	}

	public void ShowSocialPopup()
	{
		SdkLog.Call("CustomAndroidUtils.ShowSocialPopup");
	}

	public void ShowImageSharePopup(string imagePath, string caption)
	{
		SdkLog.Call("CustomAndroidUtils.ShowImageSharePopup", imagePath, caption);
	}

	public void ShowTextSharePopup(string caption)
	{
		SdkLog.Call("CustomAndroidUtils.ShowTextSharePopup", caption);
	}

	/// <summary>Keeps a share to run when the game next calls CallImageShareCallback.</summary>
	public void SetImageShareCallback(Action callback)
	{
		imageShareCallback = callback;
	}

	/// <summary>Runs the pending share callback once, if there is one.</summary>
	public void CallImageShareCallback()
	{
		Action callback = imageShareCallback;
		imageShareCallback = null;
		if (callback != null)
		{
			callback();
		}
	}

	public void LogEvent(string eventName, string st1, string st2, string st3, int level, int value, System.Collections.Generic.Dictionary<string, string> additionalParams)
	{
		SdkLog.Call("CustomAndroidUtils.LogEvent", eventName, st1, st2, st3, level, value, additionalParams);
	}

	public void TrackRevenueInCents(int cents)
	{
		SdkLog.Call("CustomAndroidUtils.TrackRevenueInCents", cents);
	}
}
