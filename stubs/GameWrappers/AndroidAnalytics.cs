// Stand-in for the Android native analytics client (a vendor plugin bridged through Java): there is
// no such service here, so every call writes one line to standard output and nothing is sent.
// It is compiled into the game (stubs/GameWrappers) because it implements the game's own
// IZenmetorAnalytic interface.
using System.Collections.Generic;
using System.Linq;
using Zenmetor.ZenmetorAnalytic;

/// <summary>
/// Implements IZenmetorAnalytic by turning each call into one text line, prefixed with
/// "AndroidAnalytics: " and passed to UnityEngine.Debug.Log. Dictionaries are written as
/// {key=value,...} in their enumeration order, or as null when none is given. The identity
/// properties return null, except gameProvidedUserID, which only holds whatever it was last set to.
/// </summary>
public class AndroidAnalytics : IZenmetorAnalytic
{
	public AndroidAnalytics()
	{
		WriteLine("AndroidAnalytics stand-in started");
	}

	public void LogEvent(string name, string st1, string st2, string st3, int level, int val)
	{
		WriteLine(string.Format("event n={0} st1={1} st2={2} st3={3} level={4} value={5}", name, st1, st2, st3, level, val));
	}

	public void LogEvent(string name, string st1, string st2, string st3, int level, int val, Dictionary<string, object> data)
	{
		WriteLine(string.Format("event n={0} st1={1} st2={2} st3={3} level={4} value={5} data={6}", name, st1, st2, st3, level, val, Describe(data)));
	}

	public string gameProvidedUserID { get; set; }

	public string serviceProvidedUserID
	{
		get { return null; }
	}

	public string deviceID
	{
		get { return null; }
	}

	public string environmentName
	{
		get { return null; }
	}

	public string gameName
	{
		get { return null; }
	}

	public void SetHeartbeatPeriod(int seconds)
	{
		WriteLine(string.Format("heartbeat period {0}", seconds));
	}

	public void LogIAP(int priceInUSCents, string productId, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData)
	{
		WriteLine(string.Format("iap price={0} product={1} mission={2} type={3} tier={4} hard={5} soft={6} seconds={7} data={8}",
			priceInUSCents, productId, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, Describe(userData)));
	}

	public void LogTutorialStepComplete(string stepName, int stepNumber, int secondsInGame, Dictionary<string, object> userData)
	{
		WriteLine(string.Format("tutorial step name={0} step={1} seconds={2} data={3}", stepName, stepNumber, secondsInGame, Describe(userData)));
	}

	public void LogMissionResolution(MissionResolution resolution, string failureReason, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData)
	{
		WriteLine(string.Format("mission resolution={0} failure={1} id={2} type={3} tier={4} hard={5} soft={6} seconds={7} data={8}",
			resolution, failureReason, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, Describe(userData)));
	}

	public void LogCurrencySink(int cost, CurrencySinkType currency, string thirdCurrencyName, string item, string itemCategory, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData)
	{
		WriteLine(string.Format("currency sink cost={0} type={1} third={2} item={3} category={4} mission={5} missionType={6} tier={7} hard={8} soft={9} seconds={10} data={11}",
			cost, currency, thirdCurrencyName, item, itemCategory, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, Describe(userData)));
	}

	public void LogCurrencySource(int cost, CurrencySourceType currency, string thirdCurrencyName, string source, string sourceType, string missionId, string missionType, string tier, int HCBalance, int SCBalance, int secondsInGame, Dictionary<string, object> userData)
	{
		WriteLine(string.Format("currency source cost={0} type={1} third={2} source={3} sourceType={4} mission={5} missionType={6} tier={7} hard={8} soft={9} seconds={10} data={11}",
			cost, currency, thirdCurrencyName, source, sourceType, missionId, missionType, tier, HCBalance, SCBalance, secondsInGame, Describe(userData)));
	}

	private static string Describe(Dictionary<string, object> data)
	{
		return data != null ? "{" + string.Join(",", data.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}" : "null";
	}

	private static void WriteLine(string text)
	{
		UnityEngine.Debug.Log("AndroidAnalytics: " + text);
	}
}
