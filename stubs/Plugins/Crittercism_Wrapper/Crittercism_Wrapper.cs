// Stand-in for the Crittercism crash-reporting plugin wrapper (handled exceptions, breadcrumbs,
// user metadata and transactions, reached through a native wrapper). Nothing is reported
// anywhere: each call writes one line to standard output.
using System;
using Plugins;
using UnityEngine;

public class Crittercism_Wrapper
{
	private static Crittercism_Wrapper instance;

	/// <summary>Null until Init has run.</summary>
	public static Crittercism_Wrapper Instance
	{
		get { return instance; }
	}

	public static void Init(GameObject gameObject)
	{
		if (instance == null)
		{
			instance = new Crittercism_Wrapper();
		}
		SdkLog.Call("Crittercism.Init", gameObject != null ? gameObject.name : null);
	}

	public void LogHandledException(Exception e)
	{
		SdkLog.Call("Crittercism.LogHandledException", e != null ? e.GetType().Name + ": " + e.Message : null);
	}

	public void LeaveBreadcrumb(string breadcrumb)
	{
		SdkLog.Call("Crittercism.LeaveBreadcrumb", breadcrumb);
	}

	public void SetUsername(string username)
	{
		SdkLog.Call("Crittercism.SetUsername", username);
	}

	public void SetValue(string value, string key)
	{
		SdkLog.Call("Crittercism.SetValue", value, key);
	}

	public void BeginTransaction(string transactionName)
	{
		SdkLog.Call("Crittercism.BeginTransaction", transactionName);
	}

	public void EndTransaction(string transactionName)
	{
		SdkLog.Call("Crittercism.EndTransaction", transactionName);
	}

	public void FailTransaction(string transactionName)
	{
		SdkLog.Call("Crittercism.FailTransaction", transactionName);
	}
}
