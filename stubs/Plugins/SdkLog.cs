// Stand-in helper shared by the vendor SDK stand-ins: writes the one line that an analytics,
// support or ad call leaves on standard output, naming the call and its arguments.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Plugins
{
	internal static class SdkLog
	{
		public static void Call(string call, params object[] args)
		{
			List<string> parts = new List<string>();
			if (args != null)
			{
				foreach (object arg in args)
				{
					parts.Add(Format(arg));
				}
			}
			Console.WriteLine("{0}({1})", call, string.Join(", ", parts));
		}

		static string Format(object value)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is string)
			{
				return "\"" + value + "\"";
			}
			if (value is IDictionary)
			{
				List<string> pairs = new List<string>();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					pairs.Add(entry.Key + "=" + Format(entry.Value));
				}
				return "{" + string.Join(", ", pairs) + "}";
			}
			if (value is IEnumerable)
			{
				List<string> items = new List<string>();
				foreach (object item in (IEnumerable)value)
				{
					items.Add(Format(item));
				}
				return "[" + string.Join(", ", items) + "]";
			}
			if (value is bool)
			{
				return (bool)value ? "true" : "false";
			}
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
