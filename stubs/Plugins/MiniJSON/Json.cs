// Stand-in for MiniJSON (the small JSON reader/writer for Unity), written on System.Text.Json.
// It keeps MiniJSON's plain object model: an object reads as Dictionary<string, object>, an array
// as List<object>, a whole number as long, any other number as double, then string, bool and
// null. Text that is not JSON reads as null, as MiniJSON's parser gave null for it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Parses JSON text into dictionaries, lists, long, double, string, bool and null; null for text that is not JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}

			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return ToObject(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>Writes dictionaries, lists, numbers, strings, bools and null as JSON text; anything else as its string.</summary>
		public static string Serialize(object obj, bool humanReadable = false)
		{
			JsonWriterOptions options = new JsonWriterOptions
			{
				Indented = humanReadable,
				Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
			};

			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
				{
					WriteValue(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		#region Reading

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						// A repeated key keeps its last value.
						dict[property.Name] = ToObject(property.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					string raw = element.GetRawText();
					long whole;
					if (raw.IndexOfAny(new char[] { '.', 'e', 'E' }) == -1 && element.TryGetInt64(out whole))
					{
						return whole;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		#endregion

		#region Writing

		static void WriteValue(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList)
			{
				writer.WriteStartArray();
				foreach (object item in (IList)value)
				{
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is char)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is float)
			{
				float single = (float)value;
				WriteReal(writer, single, single.ToString("R", CultureInfo.InvariantCulture), true);
			}
			else if (value is double || value is decimal)
			{
				double real = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				WriteReal(writer, real, real.ToString("R", CultureInfo.InvariantCulture), false);
			}
			else if (value is int || value is long || value is short || value is sbyte)
			{
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else if (value is uint || value is ulong || value is ushort || value is byte)
			{
				writer.WriteNumberValue(Convert.ToUInt64(value, CultureInfo.InvariantCulture));
			}
			else
			{
				// Enums and any other object are written as their string, as MiniJSON did.
				writer.WriteStringValue(value.ToString());
			}
		}

		/// <summary>
		/// Writes a float or double by its shortest round-trip text. A whole value gets a ".0" so
		/// that it reads back as a double, not a long. JSON has no NaN or infinity; they are
		/// written as null.
		/// </summary>
		static void WriteReal(Utf8JsonWriter writer, double value, string text, bool isSingle)
		{
			decimal whole;
			if (!double.IsFinite(value))
			{
				writer.WriteNullValue();
			}
			// Only plain digits parse once ".0" is added; a fraction or an exponent does not.
			else if (decimal.TryParse(text + ".0", NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out whole))
			{
				writer.WriteNumberValue(whole);
			}
			else if (isSingle)
			{
				writer.WriteNumberValue((float)value);
			}
			else
			{
				writer.WriteNumberValue(value);
			}
		}

		#endregion
	}
}
