/*
 * Wraps another IZenmetorAnalytic implementation, writing a Unity debug log line for each call and
 * then passing the call through to it unchanged. The event-logging methods and SetHeartbeatPeriod
 * first ask KillSwitchManager whether "sdk_zenmetor_analytics" is killed. When it is, they neither
 * log nor forward. The property getters and the user ID setter skip that check and forward every
 * time. Every member is an explicit interface implementation, so callers reach this behaviour only
 * through an IZenmetorAnalytic reference.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenmetor.ZenmetorAnalytic
{
	/// <summary>
	/// The only state is the wrapped instance, so one wrapper can sit in front of any
	/// implementation.
	/// </summary>
	public class AnalyticClientLogging : IZenmetorAnalytic
	{
		/// <summary>
		/// The instance is stored as given, and every member below dereferences it.
		/// </summary>
		public AnalyticClientLogging(IZenmetorAnalytic concrete)
		{
			_concrete = concrete;
			Debug.LogFormat("Initializing analytics");
		}

		void IZenmetorAnalytic.LogEvent(string name, string st1, string st2, string st3, int level, int val) 
		{
			// The switch is queried again on each call rather than remembered here, so a change to
			// it affects the next call.
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// Logging comes before forwarding, so the line appears even if the wrapped call
				// then throws.
				Debug.LogFormat("Logging event n={0} st1={1} st2={2} st3={3} level={4} value={5}", name, st1, st2, st3, level, val);
				_concrete.LogEvent(name, st1, st2, st3, level, val);
			}
		}
		void IZenmetorAnalytic.LogEvent(string name, string st1, string st2, string st3, int level, int val, Dictionary<string, object> data) 
		{
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// The dictionary is shown as "{key=value,...}" in its enumeration order. For
				// example, a=1 and b="x" print as {a=1,b=x}, an empty dictionary prints {}, and
				// null prints null. The same format is repeated in every overload that takes a
				// data dictionary.
				Debug.LogFormat("Logging event n={0} st1={1} st2={2} st3={3} level={4} value={5} data={6}", name, st1, st2, st3, level, val,
				                data != null ? "{" + string.Join(",", data.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}" : "null");
				// The original dictionary reference is passed on; the formatted string serves only
				// the log.
				_concrete.LogEvent(name, st1, st2, st3, level, val, data);
			}
		}
		string IZenmetorAnalytic.gameProvidedUserID
		{
			get
			{
				// The value is read once and logged after the read, so the log shows exactly what
				// the caller receives.
				Debug.LogFormat("Requesting game provided user ID...");
				var id = _concrete.gameProvidedUserID;
				// The message is built by concatenation, so a null id prints as "Returned " with
				// nothing after it.
				Debug.LogFormat("Returned " + id);
				return id;
			}
			set
			{
				// Setting the ID bypasses the kill switch and always reaches the wrapped instance.
				Debug.LogFormat("Setting game provided user ID to " + value);
				_concrete.gameProvidedUserID = value;
			}
		}
		string IZenmetorAnalytic.serviceProvidedUserID
		{
			get
			{
				// This getter and the device, environment and game name getters below all share
				// the same log-read-log pattern.
				Debug.LogFormat("Requesting service provided user ID...");
				var id = _concrete.serviceProvidedUserID;
				Debug.LogFormat("Returned " + id);
				return id;
			}
		}
		string IZenmetorAnalytic.deviceID
		{
			get
			{
				Debug.LogFormat("Requesting device ID...");
				var id = _concrete.deviceID;
				Debug.LogFormat("Returned " + id);
				return id;
			}
		}
		string IZenmetorAnalytic.environmentName
		{
			get
			{
				Debug.LogFormat("Requesting environment name...");
				var id = _concrete.environmentName;
				Debug.LogFormat("Returned " + id);
				return id;
			}
		}
		string IZenmetorAnalytic.gameName
		{
			get
			{
				Debug.LogFormat("Requesting game name...");
				var id = _concrete.gameName;
				Debug.LogFormat("Returned " + id);
				return id;
			}
		}


		void IZenmetorAnalytic.SetHeartbeatPeriod(int seconds)
		{
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// A killed switch drops the heartbeat change entirely, so the wrapped instance
				// keeps its previous period.
				Debug.LogFormat("Setting heartbeat period to " + seconds);
				_concrete.SetHeartbeatPeriod(seconds);
			}
		}

		void IZenmetorAnalytic.LogIAP(int priceInUSCents, string productId, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData) 
		{
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// The price is logged and forwarded in integer US cents, for example 199 for a
				// 1.99 dollar product, with no conversion in this layer.
				Debug.LogFormat("Logging successful IAP price={0} product={1} mission={2} mission type={3} tier={4} hard={5} soft={6} seconds={7} data={8}",
				                priceInUSCents, productId, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, userData != null 
				                ? "{" + string.Join(",", userData.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}" : "null");
				_concrete.LogIAP(priceInUSCents, productId, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, userData);
			}
		}

		void IZenmetorAnalytic.LogTutorialStepComplete(string stepName, int stepNumber, int secondsInGame, Dictionary<string, object> userData) 
		{
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// The step name and number are forwarded as two separate values, and nothing here
				// checks that they agree.
				Debug.LogFormat("Logging tutorial step completion name={0} step={1} seconds={2} data={3}", stepName, stepNumber, secondsInGame,
				                userData != null ? "{" + string.Join(",", userData.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}" : "null");
				_concrete.LogTutorialStepComplete(stepName, stepNumber, secondsInGame, userData);
			}
		}

		void IZenmetorAnalytic.LogMissionResolution(MissionResolution resolution, string failureReason, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData) 
		{
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// The resolution enum is written by its name through the format call, followed by
				// the failure reason, which may be empty or null.
				Debug.LogFormat("Log mission resolution={0} failure={1} id={2} type={3} tier={4} hard={5} soft={6} seconds={7} data={8}", resolution, failureReason, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame,
				                            userData != null ? "{" + string.Join(",", userData.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}" : "null");
				_concrete.LogMissionResolution(resolution, failureReason, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, userData);
			}
		}

		void IZenmetorAnalytic.LogCurrencySink(int cost, CurrencySinkType currency, string thirdCurrencyName, string item, string itemCategory, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData) 
		{
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// Twelve placeholders, {0} through {11}, match the twelve arguments in order, so
				// the argument list and the format string must be edited together.
				Debug.LogFormat("Log currency sink cost={0} type={1} third={2} item={3} category={4} missionID={5} missionType={6} tier={7} hard={8} soft={9} seconds={10} data={11}", cost, currency, thirdCurrencyName, item, itemCategory, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame,
				                userData != null ? "{" + string.Join(",", userData.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}" : "null");
				_concrete.LogCurrencySink(cost, currency, thirdCurrencyName, item, itemCategory, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, userData);
			}
		}

		void IZenmetorAnalytic.LogCurrencySource(int cost, CurrencySourceType currency, string thirdCurrencyName, string source, string sourceType, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData) 
		{
			if (!KillSwitchManager.IsKilled("sdk_zenmetor_analytics"))
			{
				// This mirrors the currency sink call, with source and sourceType in the place of
				// item and category.
				Debug.LogFormat("Log currency source cost={0} type={1} third={2} source={3} sourceType={4} missionID={5} missionType={6} tier={7} hard={8} soft={9} seconds={10} data={11}", cost, currency, thirdCurrencyName, source, sourceType, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame,
				                userData != null ? "{" + string.Join(",", userData.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}" : "null");
				_concrete.LogCurrencySource(cost, currency, thirdCurrencyName, source, sourceType, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, userData);
			}
		}

		/// <summary>
		/// Set once in the constructor and never replaced.
		/// </summary>
		private readonly IZenmetorAnalytic _concrete;
	}
}
