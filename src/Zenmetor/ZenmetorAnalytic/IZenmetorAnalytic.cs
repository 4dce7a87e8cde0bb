/*
 * Declares the calls an analytics service takes: identity properties, where only the game-provided
 * user id can be set, a heartbeat period, and logging of generic events, purchases, tutorial
 * steps, mission outcomes and currency flows, the last two typed by this namespace's
 * MissionResolution, CurrencySinkType and CurrencySourceType enums.
 */
using System.Collections.Generic;

namespace Zenmetor.ZenmetorAnalytic
{
	/// <summary>
	/// An analytics service: the game's analytics manager forwards every call to each registered
	/// service, and AnalyticClientLogging wraps one to log its calls.
	/// </summary>
	public interface IZenmetorAnalytic
	{
		string gameProvidedUserID { get; set; }

		string serviceProvidedUserID { get; }

		string deviceID { get; }

		string environmentName { get; }

		string gameName { get; }

		void SetHeartbeatPeriod(int seconds);

		void LogEvent(string name, string st1, string st2, string st3, int level, int val);

		/// <summary>
		/// Same event fields as the overload above, plus a dictionary of extra named values.
		/// </summary>
		void LogEvent(string name, string st1, string st2, string st3, int level, int val, Dictionary<string, object> data);

		/// <summary>
		/// The price is a whole number of US cents, so a 1.99 dollar product is passed as 199.
		/// </summary>
		void LogIAP(int priceInUSCents, string productId, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);

		void LogTutorialStepComplete(string stepName, int stepNumber, int secondsInGame, Dictionary<string, object> userData);

		void LogMissionResolution(MissionResolution resolution, string failureReason, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);

		/// <summary>
		/// thirdCurrencyName names the currency when currency is TC_SINK, the third, named one.
		/// </summary>
		void LogCurrencySink(int cost, CurrencySinkType currency, string thirdCurrencyName, string item, string itemCategory, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);

		void LogCurrencySource(int cost, CurrencySourceType currency, string thirdCurrencyName, string source, string sourceType, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData);
	}
}
