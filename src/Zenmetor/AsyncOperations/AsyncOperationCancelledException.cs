/*
 * An exception signalling a cancelled async operation; the parameterless form supplies a default
 * message.
 */
using System;
	 
namespace Zenmetor.AsyncOperations
{
	public class AsyncOperationCancelledException : Exception
	{
		public AsyncOperationCancelledException(string message) : base(message)
		{
		}
	
		public AsyncOperationCancelledException()
			: base("AsyncOperation was cancelled")
		{
		}
	}
}
