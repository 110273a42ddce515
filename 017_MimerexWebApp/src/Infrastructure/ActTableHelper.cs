/*
 * Appends inline-styled HTML table rows to a StringBuilder for a two-column label/value listing,
 * HTML-encoding every title, value and section name.
 */
using Mimerex.API.Common;
using System.Linq;
using System.Net;
using System.Text;

namespace Mimerex.WebApp.Infrastructure
{
	public class ActTableHelper
	{
		private const string CellMinWidth = "min-width: 150px;";
		private const string CellMaxWidth = "max-width: 300px;";
		private const string BorderStyle = "1px solid #eaeaea";

		public ActTableHelper() { }

		/// <summary>
		/// fieldNumber is a 1-based row counter carried across calls and is incremented first. Even
		/// rows are shaded and get a bottom border, the last row also gets a bottom border, and row
		/// 1 gets a top border. With fieldCount 3: row 1 has a top border, row 2 is shaded with a
		/// bottom border, and row 3 has a bottom border.
		/// </summary>
		public static void AddToMessageWithStyle(System.Text.StringBuilder sb, string title, string value, int fieldCount, ref int fieldNumber)
		{
			fieldNumber += 1;
			var isEvenRow = fieldNumber % 2 == 0;
			var paddingAndBorder = "padding: 2px 20px 2px 10px; vertical-align: top; " + (isEvenRow || fieldNumber == fieldCount ? "border-bottom: 1px solid #eaeaea;" : "") + " " + (fieldNumber == 1 ? "border-top: 1px solid #eaeaea;" : "");

			var row = $"<tr {(isEvenRow ? "style='background-color: #fafafa;'" : "")}>" +
						$"<td style='{CellMaxWidth} color: #707070; border-left: {BorderStyle}; {paddingAndBorder}'>{WebUtility.HtmlEncode(title)}:</td>" +
						$"<td style='border-right: {BorderStyle}; {CellMinWidth} {paddingAndBorder}'>{WebUtility.HtmlEncode(value)}</td></tr>";
			sb.Append(row);
		}

		public static void AddSectionNameWithStyle(StringBuilder sb, string text, int level)
		{
			// Uses two non-breaking spaces per level because HTML would collapse ordinary spaces;
			// level 0 adds no indent.
			string indent = new string('\u00A0', level * 2); // Add indentation for levels
			string headerStyle = "padding: 2px 20px 2px 10px; font-weight: bold; vertical-align: top; border: none; border-top-left-radius: 4px; border-top-right-radius: 4px; background-color: #f2f2f2;";

			sb.Append($"<tr><td colspan=\"2\" style='{headerStyle}'>{indent}{WebUtility.HtmlEncode(text)}</td></tr>");
		}
	}
}
