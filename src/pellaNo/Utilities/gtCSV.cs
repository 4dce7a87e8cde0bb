using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace pellaNo.Utilities
{
	/// <summary>
	/// Reads comma-separated data files into rows of cells.
	/// </summary>
	public class gtCSV
	{
		/// <summary>
		/// One list of cells per non-blank line, in file order. Cells are split on commas; a cell
		/// in double quotes may hold commas, line breaks and doubled quotes (""). Blank lines are
		/// skipped, so every row has at least one cell. A missing asset gives no rows.
		/// </summary>
		public static List<List<string>> GetCSVDataFromTextAsset(TextAsset textAsset)
		{
			List<List<string>> rows = new List<List<string>>();
			if (textAsset == null)
			{
				gtLogger.LogError("csv", "No text asset to read CSV data from.");
				return rows;
			}

			string text = textAsset.text ?? string.Empty;
			// A leading byte order mark is not part of the first cell.
			if (text.Length > 0 && text[0] == '\uFEFF')
			{
				text = text.Substring(1);
			}

			List<string> row = new List<string>();
			StringBuilder cell = new StringBuilder();
			bool inQuotes = false;
			bool rowHasContent = false;

			for (int i = 0; i < text.Length; ++i)
			{
				char c = text[i];
				if (inQuotes)
				{
					if (c == '"')
					{
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							cell.Append('"');
							++i;
						}
						else
						{
							inQuotes = false;
						}
					}
					else
					{
						cell.Append(c);
					}
					continue;
				}

				switch (c)
				{
					case '"':
						inQuotes = true;
						rowHasContent = true;
						break;
					case ',':
						row.Add(cell.ToString());
						cell.Length = 0;
						rowHasContent = true;
						break;
					case '\r':
						break;
					case '\n':
						EndRow(rows, ref row, cell, ref rowHasContent);
						break;
					default:
						cell.Append(c);
						rowHasContent = true;
						break;
				}
			}

			EndRow(rows, ref row, cell, ref rowHasContent);
			return rows;
		}

		static void EndRow(List<List<string>> rows, ref List<string> row, StringBuilder cell, ref bool rowHasContent)
		{
			if (rowHasContent)
			{
				row.Add(cell.ToString());
				rows.Add(row);
				row = new List<string>();
			}

			cell.Length = 0;
			rowHasContent = false;
		}
	}
}
