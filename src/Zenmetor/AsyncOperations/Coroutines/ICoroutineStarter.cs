using System.Collections;

namespace Zenmetor.AsyncOperations.Coroutines
{
	/// <summary>
	/// Something that can run a coroutine for code that is not itself a MonoBehaviour.
	/// </summary>
	public interface ICoroutineStarter
	{
		object StartCoroutine(IEnumerator enumerator);
	}
}
