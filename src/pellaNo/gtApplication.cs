using UnityEngine;
using System.Collections.Generic;
using pellaNo.Objects;
using System;

namespace pellaNo
{
	/// <summary>
	/// App settings kept in one asset, read through static accessors on the shared instance.
	/// </summary>
	public class gtApplication : gtScriptableObject<gtApplication>
	{
		private const string appSettingsAssetName = "AppSettings";

		//user-facing name of the application
		[HideInInspector]	public string appName = "AppName";		
		//current display version of the application
		[HideInInspector]	public string appVersion = "0.0.0";
		//version of the bundle which the app is based off of. Also user-facing
		[HideInInspector]	public string bundleVersion = "0.0.001";
		//Bundle ID of the application
		[HideInInspector]	public string bundleIdString;

		[HideInInspector]		public bool useUnityAds;
		
		//including this specific key:value will add/override the key in info.plist
		[Serializable]
		public class InfoPlistKeyValuePair
		{
			public string key;
			public string value;
		}

		public enum BuildType
		{
			Debug = 0,
			Release,
			Distribution
		}
		[HideInInspector]		public BuildType buildType = BuildType.Debug;
		
		[HideInInspector]		public List<InfoPlistKeyValuePair> infoPlistAdditions = new List<InfoPlistKeyValuePair>();

		//grabs the asset of app settings. If it is empty, then create it using the default values from the inspector
		public static gtApplication Instance
		{
			// First access creates the settings asset, so callers always get an instance.
			get
			{
				if(instance == null)
				{
					//if it doesnt exist, create it
					Create();
				}
				return instance;
			}
		}

		public static void SetApplication(out gtApplication app)
		{
			app = Instance;
		}
		
		///Sets the app name.
		///<param name="appName">App name.</param>
		public static void SetAppName(string appName)
		{
			Instance.appName = appName;
		}
		
		///Sets the app version.
		///<param name="appVersion">App version.</param>
		public static void SetAppVersion(string appVersion)
		{
			Instance.appVersion = appVersion;
		}

		///Gets the app name.
		///<returns>The app name.</returns>
		public static string GetAppName()
		{
			return Instance.appName;
		}

		///Gets the app version.
		///<returns>The app version.</returns>
		public static string GetAppVersion()
		{
			// A non-empty Android version name override takes priority over the stored version.
			if(CustomAndroidUtils.Instance != null && !string.IsNullOrEmpty(CustomAndroidUtils.Instance.GetAppVersionNameOverride()))
				return CustomAndroidUtils.Instance.GetAppVersionNameOverride();
			return Instance.appVersion;
		}
		
		///Sets the bundle id, for iphone.
		///<param name="bundleIdString">Bundle identifier string.</param>
		public static void SetBundleId(string bundleIdString)
		{
			Instance.bundleIdString = bundleIdString;
		}

		///Checks for debug build, 
		///<returns><c>true</c>, if debug build was ised, <c>false</c> otherwise.</returns>
		public static bool IsDebugBuild()
		{
			return false;
		}

		///Gets the bundle identifier.
		///<returns>The bundle identifier.</returns>
		public static string GetBundleId()
		{
			return Instance.bundleIdString;
		}

		public static string GetBundleVersion()
		{
			return Instance.bundleVersion;
		}

		/// <summary>
		/// Always reports Distribution, independent of the stored buildType field.
		/// </summary>
		public static BuildType GetApplicationBuildType()
		{
			return BuildType.Distribution;
		}

		public static bool Application_CanOpenURL(string url)
		{
			return false;
		}

		//use a fixed asset name or else an asset tree would have gtScriptableObject/XXXX names
		protected override string GetAssetName()
		{
			return appSettingsAssetName;
		}
	}
}
