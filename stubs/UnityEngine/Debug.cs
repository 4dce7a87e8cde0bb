// Stand-in for Unity's engine type UnityEngine.Debug: each log call writes one entry to standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }

		public static void LogFormat(string format, params object[] args)
		{
			Write("", args == null || args.Length == 0 ? format : string.Format(format, args));
		}

		public static void LogException(Exception exception) { Write("Exception: ", exception); }

		static void Write(string prefix, object message)
		{
			Console.Out.WriteLine(prefix + (message != null ? message.ToString() : "Null"));
		}
	}
}
