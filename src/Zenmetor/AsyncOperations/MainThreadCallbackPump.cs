/*
 * Lets any thread queue actions to run on the main thread. The constructor records the creating
 * thread as main, so it must be built there, and starts an endless coroutine. Each frame, that
 * coroutine moves queued callbacks into a second list under the lock and runs them after releasing
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Zenmetor.AsyncOperations
{
	public class MainThreadCallbackPump : IMainThreadCallbackPump
	{
		private Thread _mainThread;
		private IList<Action> _callbacks = new List<Action>();
		private IList<Action> _callbacksInProgress = new List<Action>();


		public MainThreadCallbackPump(Coroutines.ICoroutineStarter host)
		{
			_mainThread = Thread.CurrentThread;
			host.StartCoroutine(CallbackPump());
		}
		
		private IEnumerator CallbackPump()
		{
			while(true)
			{
				lock(_callbacks)
				{
					for(int i = 0; i < _callbacks.Count; ++i)
					{
						_callbacksInProgress.Add(_callbacks[i]);
					}
					_callbacks.Clear();
				}
				
				for(int i = 0; i < _callbacksInProgress.Count; ++i)
				{
					// A throwing callback is caught so the rest of the batch and the pump keep
					// running.
					try
					{
						_callbacksInProgress[i]();
					}
					catch(Exception)
					{
					}
				}
				_callbacksInProgress.Clear();
				yield return null;
			}
		}
		
		public void CallOnMainThread(Action callback)
		{	
			// Calls made on the main thread run at once instead of waiting a frame.
			if (_mainThread == Thread.CurrentThread)
			{
				callback();
				return;
			}
			
			lock(_callbacks)
			{
				if (callback != null)
				{
					_callbacks.Add(callback);
				}
			}
		}
	}
}
