/*
 * Starts coroutines on a single hidden host object that is created on first use and kept across
 * scene loads, so callers that are not MonoBehaviours can run coroutines.
 */
using System.Collections;
using UnityEngine;

namespace Zenmetor.AsyncOperations.Coroutines
{
	public class CoroutineStarter : ICoroutineStarter
	{
		private static string hostName = "_Zenmetor.Coroutines.CoroutineStarter";

		private static Internals.CoroutineHost _host;
		private static Internals.CoroutineHost host
		{
			get
			{
		    	if (_host == null)
		    	{
		    		var go = new GameObject(hostName);
					GameObject.DontDestroyOnLoad(go);
					_host = go.AddComponent<Internals.CoroutineHost>();
					// The host is disabled because it needs no per-frame callbacks; Unity still
					// runs coroutines started on it.
					_host.enabled = false;
					_host.useGUILayout = false;
		    	}
		    	return _host;
		    }
		}
		
		public object StartCoroutine(IEnumerator enumerator)
		{
	       return host.StartCoroutine(enumerator);
		}
	}
}
