/*
 * Tests the CSV reader by giving it text as a TextAsset and comparing the rows it returns, then
 * checks that SceneAdditionFactory, fed its animations table through a private field, keeps only
 * the real rows grouped by location.
 */
using System.Collections.Generic;
using System.Reflection;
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
			// A null text means no asset at all, and the test expects an empty list back, not
			// null, because ConvertAll runs on the result.
			TextAsset asset = text == null ? null : new TextAsset(text, "table");

			List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(asset);

			List<string> joined = rows.ConvertAll(row => string.Join("|", row));
			Assert.Equal(expected, joined);
		}

		/// <summary>The scene animations table, as a spreadsheet saves it: a blank row of commas is skipped.</summary>
		[Fact]
		public void SceneAnimationsSkipCommentsAndBlankRows()
		{
			// Starts a fresh engine with a GameManager and no components.
			GameHost.Start();
			GameObject holder = new GameObject("SceneAdditionFactory");
			// The holder stays inactive until its private CSV field is set, so the table is in
			// place before the object becomes active.
			holder.SetActive(false);
			SceneAdditionFactory factory = holder.AddComponent<SceneAdditionFactory>();
			typeof(SceneAdditionFactory).GetField("sceneAnimsCSV", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(factory, new TextAsset("#id,location,marker,prefab,colour,anims\n,,,,,\nfountain_anim_1,downtown,fountain_marker,fountain_anim,FFFFFFFF,1\n", "scene_anims"));
			holder.SetActive(true);

			// Reads the private table, keyed by location; Assert.Single shows that the '#' header
			// row and the row of commas each added nothing.
			var anims = (Dictionary<string, List<SceneAdditionFactory.SceneAnim>>)typeof(SceneAdditionFactory).GetField("sceneAnims", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(factory);
			Assert.Equal("fountain_marker", Assert.Single(anims["downtown"]).Marker);
		}
	}
}
