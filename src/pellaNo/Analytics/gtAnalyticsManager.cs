/*
 * Sends analytics calls on to every registered IZenmetorAnalytic service. InitAnalytics chooses
 * production or QA settings from the build type, creates an Android client, wraps it in a logging
 * client on debug builds, and registers the result. Each Log method without a forceLog argument
 * calls its forceLog twin with false. That twin drops the call when IsPlayerCheater returns true
 * and it is not forced; otherwise it calls every service in the order they were registered.
 * Services are handed the data without the forceLog flag, so filtering happens only here.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.ZenmetorAnalytic;
using pellaNo.Objects;
using pellaNo.Manager;

namespace pellaNo.Analytics
{
	/// <summary>
	/// Implements the same interface that it forwards to, so the manager can be used wherever one
	/// analytics service is expected.
	/// </summary>
	public class gtAnalyticsManager 
		: gtStaticComponent<gtAnalyticsManager>
		, Zenmetor.ZenmetorAnalytic.IZenmetorAnalytic
	{
		public override void OnPostLoadInit()
		{
			base.OnPostLoadInit();
		}

		/// <summary>
		/// Only Distribution and Release builds get the production stream and app name; every other
		/// build type gets the QA values.
		/// </summary>
		public virtual void InitAnalytics()
		{
			string zenmetorAWSStreamName = null;
			string zenmetorAppName = null;
			string buildType = null;
			switch(gtApplication.GetApplicationBuildType())
			{
				case gtApplication.BuildType.Distribution:
				case gtApplication.BuildType.Release:
				{
					zenmetorAWSStreamName = ZenmetorAnalyticsAWSStreamNameProd;
					zenmetorAppName = gtAnalyticsSettings.ZenmetorAnalyticsAppNameProd;
					buildType = "PROD";
					break;
				}
				
				default:
				{
					zenmetorAWSStreamName = ZenmetorAnalyticsAWSStreamNameQA;
					zenmetorAppName = gtAnalyticsSettings.ZenmetorAnalyticsAppNameQA;
					buildType = "QA";
					break;
				}
			}
			
			// Zenmetor
			IZenmetorAnalytic newZenmetorAnalytic = null;

			// Dereferences gtGameManager.Instance and the gtPlayer it returns, so this method must
			// run only after both exist, or it throws before any service is registered.
			string playerIdStr = gtGameManager.Instance.GetGtComponent<gtPlayer>().PlayerId;
			bool isDebug = gtApplication.IsDebugBuild();

			{
				// On a debug build the Android client is passed to AnalyticClientLogging and only
				// that outer object is registered; on other builds the Android client is
				// registered directly.
				newZenmetorAnalytic = new AndroidAnalytics();

				if (isDebug)
				{
					newZenmetorAnalytic = new Zenmetor.ZenmetorAnalytic.AnalyticClientLogging(newZenmetorAnalytic);
				}
			}

			RegisterService(newZenmetorAnalytic);
		}

		/// <summary>
		/// Hook for subclasses: when it returns true, every Log call without forceLog set to true
		/// is dropped before it reaches any service. This base version returns false, so nothing is
		/// dropped.
		/// </summary>
		protected virtual bool IsPlayerCheater()
		{
			return false;
		}

		void StartGeolocation()
		{
		}

	        
		// Impl ZenmetorAnalyticsIAnalytic /////////////////////////////////////
        
		List<IZenmetorAnalytic> services = new List<IZenmetorAnalytic>();

		/// <summary>
		/// Contains stops the same service from being added twice; services receive calls in the
		/// order they were registered.
		/// </summary>
		public void RegisterService(IZenmetorAnalytic service)
		{
			if(!services.Contains(service))
			{
				services.Add(service);
			}
		}  

		/// <summary>
		/// Explicit interface member, so it can only be reached through an IZenmetorAnalytic
		/// reference; unlike the Log methods it ignores IsPlayerCheater.
		/// </summary>
		void IZenmetorAnalytic.SetHeartbeatPeriod(int seconds)
		{
			for(int i = 0; i < services.Count; ++i)
			{
                services[i].SetHeartbeatPeriod(seconds);
			}
		}
		
		/// <summary>
		/// Stored on this manager only; setting it does not pass the value to the registered
		/// services.
		/// </summary>
		string IZenmetorAnalytic.gameProvidedUserID
		{
			get;
			set;
		}
		
		/// <summary>
		/// The manager has no identity of its own, so these identity and environment members return
		/// null.
		/// </summary>
		string IZenmetorAnalytic.serviceProvidedUserID { get { return null; } }
		string IZenmetorAnalytic.deviceID { get { return null; } }
		
		string IZenmetorAnalytic.environmentName { get { return null; } }

		// individual services will have their own version of these...
		string IZenmetorAnalytic.gameName { get { return null; } }
		
		public int TaskSCSourceTotal { get; set; }
		
		public int TaskHCSourceTotal { get; set; }

		/// <summary>
		/// Worked case: with two services registered and IsPlayerCheater returning true, a call
		/// with forceLog false returns before either service is called, while forceLog true sends
		/// the event to both, in registration order.
		/// </summary>
		public void LogEvent(string name, string sortTag1, string sortTag2, string sortTag3, int level, int val,bool forceLog)
		{
			if(!forceLog && IsPlayerCheater())
			{
				return;
			}

			for(int i = 0; i < services.Count; ++i)
			{
				services[i].LogEvent(name, sortTag1, sortTag2, sortTag3, level, val);
			}
		}

		/// <summary>
		/// Same as the forceLog overload with forceLog set to false, so the cheater check applies.
		/// </summary>
		public void LogEvent(string name, string sortTag1, string sortTag2, string sortTag3, int level, int val)
		{
			LogEvent(name, sortTag1, sortTag2, sortTag3, level, val, false);
		}
		
		/// <summary>
		/// Passes the data dictionary to each service as given; the manager never reads or copies
		/// it.
		/// </summary>
		public void LogEvent(string name, string sortTag1, string sortTag2, string sortTag3, int level, int val, Dictionary<string, object> data,bool forceLog)
		{
			if(!forceLog && IsPlayerCheater())
			{
				return;
			}

			for(int i = 0; i < services.Count; ++i)
			{
				services[i].LogEvent(name, sortTag1, sortTag2, sortTag3, level, val, data);
			}
		}

		public void LogEvent(string name, string sortTag1, string sortTag2, string sortTag3, int level, int val, Dictionary<string, object> data)
		{
			LogEvent(name, sortTag1, sortTag2, sortTag3, level, val, data, false);
		}

		/// <summary>
		/// Each service receives the purchase fields unchanged; the price stays in US cents and is
		/// not converted here.
		/// </summary>
		public void LogIAP(int PriceInUSCents, string productId, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData,bool forceLog)
		{
			if(!forceLog && IsPlayerCheater())
			{
				return;
			}

			for(int i = 0; i < services.Count; ++i)
			{
				services[i].LogIAP(PriceInUSCents, productId, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
			}
		}

		public void LogIAP(int PriceInUSCents, string productId, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData)
		{
			LogIAP(PriceInUSCents, productId, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData, false);
		}
		
		/// <summary>
		/// Uses the same cheater gate and the same loop over services as the other Log methods.
		/// </summary>
		public void LogTutorialStepComplete(string stepName, int stepNumber, int secondsInGame, Dictionary<string,object> userData,bool forceLog)
		{
			if(!forceLog && IsPlayerCheater())
			{
				return;
			}

			for(int i = 0; i < services.Count; ++i)
			{
				services[i].LogTutorialStepComplete(stepName, stepNumber, secondsInGame, userData);
			}
		}

		public void LogTutorialStepComplete(string stepName, int stepNumber, int secondsInGame, Dictionary<string,object> userData)
		{
			LogTutorialStepComplete(stepName, stepNumber, secondsInGame, userData, false);
		}

		/// <summary>
		/// The failure reason and mission fields are passed through unchanged, with no check
		/// against resolution.
		/// </summary>
		public void LogMissionResolution(MissionResolution resolution, string failureReason, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData,bool forceLog)
		{
			if(!forceLog && IsPlayerCheater())
			{
				return;
			}

			for(int i = 0; i < services.Count; ++i)
			{
				services[i].LogMissionResolution(resolution, failureReason, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
			}
		}

		public void LogMissionResolution(MissionResolution resolution, string failureReason, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData)
		{
			LogMissionResolution(resolution, failureReason, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData, false);
		}

		/// <summary>
		/// Spend events follow the same path as the other Log methods: a cheater check unless
		/// forced, then every service in turn.
		/// </summary>
		public void LogCurrencySink(int cost, CurrencySinkType currency, string thirdCurrencyName, string item, string itemCategory, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData,bool forceLog)
		{
			if(!forceLog && IsPlayerCheater())
			{
				return;
			}

			for(int i = 0; i < services.Count; ++i)
			{
				services[i].LogCurrencySink(cost, currency, thirdCurrencyName, item, itemCategory, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
			}
		}

		public void LogCurrencySink(int cost, CurrencySinkType currency, string thirdCurrencyName, string item, string itemCategory, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData)
		{
			LogCurrencySink(cost, currency, thirdCurrencyName, item, itemCategory, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData, false);
		}

		/// <summary>
		/// Mirrors LogCurrencySink for currency the player gains, with the same cheater check and
		/// the same loop over services.
		/// </summary>
		public void LogCurrencySource(int cost, CurrencySourceType currency, string thirdCurrencyName, string source, string sourceType, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData,bool forceLog)
		{
			if(!forceLog && IsPlayerCheater())
			{
				return;
			}

			for(int i = 0; i < services.Count; ++i)
			{
				services[i].LogCurrencySource(cost, currency, thirdCurrencyName, source, sourceType, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
			}
		}

		public void LogCurrencySource(int cost, CurrencySourceType currency, string thirdCurrencyName, string source, string sourceType, string missionId, string missionType, string tier, int hardCurrencyBalance, int softCurrencyBalance, int secondsInGame, Dictionary<string,object> userData)
		{
			LogCurrencySource(cost, currency, thirdCurrencyName, source, sourceType, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData, false);
		}
		

		//////////////////////////////////////////////////////////////////
		
		const string ZenmetorAnalyticsAWSId = "YOUR_AWS_ACCOUNT_ID";
	    const string ZenmetorAnalyticsAWSPoolId = "YOUR_COGNITO_POOL_ID";
	    const string ZenmetorAnalyticsAWSUnAuthedResourceName = "YOUR_UNAUTHED_ROLE_ARN";
	    const string ZenmetorAnalyticsAWSAuthedResourceName = "YOUR_AUTHED_ROLE_ARN";
	    /// <summary>
	    /// InitAnalytics selects one of these two stream names according to the build type.
	    /// </summary>
	    const string ZenmetorAnalyticsAWSStreamNameQA = "zenmetor_mobile_kinesis_qa";
        const string ZenmetorAnalyticsAWSStreamNameProd = "zenmetor_mobile_kinesis_prod";
	}
}
