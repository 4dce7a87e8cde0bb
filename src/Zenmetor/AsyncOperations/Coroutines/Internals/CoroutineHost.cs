/*
 * An empty MonoBehaviour whose only role is hosting coroutines for CoroutineStarter.
 */
using UnityEngine;
	 
namespace Zenmetor.AsyncOperations.Coroutines.Internals
{
	internal class CoroutineHost : MonoBehaviour
	{
	}
}
