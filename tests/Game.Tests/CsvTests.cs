using System.Collections.Generic;
using UnityEngine;
using Xunit;
using pellaNo.Utilities;

namespace Game.Tests
{
	public class CsvTests
	{
		/// <summary>
		/// Every data table goes through this reader; expected rows have their cells joined by '|'.
		/// </summary>
		[Theory]
		[InlineData("a,b\r\nc,d\r\n", new[] { "a|b", "c|d" })]
		[InlineData("a\n\n\r\nb", new[] { "a", "b" })]
		[InlineData(",1,", new[] { "|1|" })]
		[InlineData("id,\"Hi, you\",x", new[] { "id|Hi, you|x" })]
		[InlineData("\"two\nlines\",x\ny", new[] { "two\nlines|x", "y" })]
		[InlineData("\"say \"\"hi\"\"\",x", new[] { "say \"hi\"|x" })]
		[InlineData("\uFEFFlevel,xp", new[] { "level|xp" })]
		[InlineData(null, new string[0])]
		public void RowsAndCells(string text, string[] expected)
		{
			TextAsset asset = text == null ? null : new TextAsset(text, "table");

			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(asset);

			List<string> joined = rows.ConvertAll(row => string.Join("|", row));
			Assert.Equal(expected, joined);
		}
	}
}
