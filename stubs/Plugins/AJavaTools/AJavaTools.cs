// Stand-in for the AJavaTools Android plugin (Java helpers reached from Unity): game info,
// build properties and native alerts. There is no Android device here, so each call does the
// plain desktop thing.
using System.Collections;
using System.Diagnostics;
using UnityEngine;

public static class AJavaTools
{
	/// <summary>
	/// The plugin keeps the object that native callbacks are sent to; nothing native calls back
	/// here, so there is nothing to keep.
	/// </summary>
	public static void Init(GameObject gameObject)
	{
	}

	public static class GameInfo
	{
		/// <summary>
		/// On Android this is the app's external files folder, which is where Unity's
		/// persistentDataPath points too.
		/// </summary>
		public static string GetExternalFilesPath()
		{
			return Application.persistentDataPath;
		}
	}

	public static class Properties
	{
		/// <summary>True for a Google Play build, false for an Amazon build; this is a Google Play build.</summary>
		public static bool IsBuildGoogle()
		{
			return true;
		}
	}

	public static class UI
	{
		/// <summary>Real seconds the user takes to press the alert's button.</summary>
		const double AnswerSeconds = 1;

		/// <summary>
		/// Shows a native alert. With no screen to show it on, it is written to standard output;
		/// a second later the user presses its first button: the plugin sends callbackMethod with
		/// the button's title to the object called gameObjectName.
		/// </summary>
		public static void ShowAlert(string gameObjectName, string callbackMethod, string title, string message, string positiveButton, string neutralButton, string negativeButton)
		{
			Plugins.SdkLog.Call("AJavaTools.UI.ShowAlert", gameObjectName, callbackMethod, title, message, positiveButton, neutralButton, negativeButton);
			GameObject target = GameObject.Find(gameObjectName);
			MonoBehaviour host = target != null ? target.GetComponent<MonoBehaviour>() : null;
			if (host != null && !string.IsNullOrEmpty(callbackMethod))
			{
				host.StartCoroutine(PressButton(target, callbackMethod, positiveButton));
			}
		}

		static IEnumerator PressButton(GameObject target, string callbackMethod, string button)
		{
			Stopwatch shown = Stopwatch.StartNew();
			while (shown.Elapsed.TotalSeconds < AnswerSeconds)
			{
				yield return null;
			}
			if (target != null)
			{
				Plugins.SdkLog.Call("AJavaTools.UI alert answered", button);
				target.SendMessage(callbackMethod, button);
			}
		}
	}
}
