/*
 * Turns an HTML message body into plain text on a single line. It can first cut away a leading
 * parameter table, then truncates at the first reply separator so earlier quoted messages are
 * dropped. Separator detection tries a fixed order of patterns; the remaining markup is stripped
 * by HtmlUtils, reference sentences are removed and line breaks become spaces.
 */
using System.Text.RegularExpressions;
using Mimerex.API.Utils;

namespace Mimerex.API.AI.Utils;
internal static class TextFormater
{
    /// <summary>
    /// The separator patterns ignore case and are tried in GetSeparatorPosition in declaration
    /// order, so the first pattern that matches anywhere wins over an earlier match of a later one.
    /// </summary>
    private static readonly Regex MimerexMessageSeparator = new Regex(@"<hr id=""origmsg"">", RegexOptions.IgnoreCase);
    private static readonly Regex OutlookOnlineMessageSeparator = new Regex(@"<hr[^>]+tabindex=""-1""", RegexOptions.IgnoreCase);
    private static readonly Regex OutlookDesktopMessageSeparator = new Regex(@"<div\s+style=""[^""]*border-top:[^;]*solid", RegexOptions.IgnoreCase);
    /// <summary>
    /// Removes text from the phrase up to and including the first period; it is case-sensitive, and
    /// without a period after the phrase nothing is removed.
    /// </summary>
    private static readonly Regex MessageReferenceEn = new Regex(@"This message refers to request[^\.]*\.");
    private static readonly Regex MessageReferenceCs = new Regex(@"Tato zpráva se týká požadavku[^\.]*\.");

    public static string StripHtml(string html, bool removeParameterTable)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(html))
            return html;

        if (removeParameterTable)
        {
            const string lastHtml = @"</table>";
            int htmlPos = html.IndexOf(lastHtml);

            //nalézt pozici po <p>
            int startCutPos = html.IndexOf("<p>");//můžeme začínat více vlevo, ale pozor, může se vyskytovat i ve zprávě

            //pokud není <p> nastavíme ho těsně po </table>
            if (startCutPos < 0 && htmlPos >= 0)
                startCutPos = htmlPos + lastHtml.Length;//můžeme začínat více vlevo, ale je to tam, kde je uživatel /tabulka

            // The cut happens only when "</table>" is found after position 0 and not after the cut
            // start. For "<table>…</table><p>Hi", text from "<p>" is kept; when "<p>" comes before
            // the table, nothing is cut.
            if (htmlPos > 0 && htmlPos <= startCutPos)
            {
                // The kept text is prefixed with opening html, body and div tags.
                html = "<html><body><div>" + (htmlPos > 0 ? html.Substring(startCutPos) : html);
            }
        }

        int separatorPosition = GetSeparatorPosition(html);
        if (separatorPosition >= 0)
        {
            // Everything from the separator on is dropped and closing tags are appended.
            html = html.Substring(0, separatorPosition) + "</div></body></html>";
        }

        // Strip the HTML tags
        string result = HtmlUtils.StripHtml(html);

        result = MessageReferenceEn.Replace(result, string.Empty);
        result = MessageReferenceCs.Replace(result, string.Empty);
        // Any line-ending sequence becomes one space, so the result is a single line.
        result = result.ReplaceLineEndings(" ");

        return result;
    }

    public static int GetSeparatorPosition(string html)
    {
        Match match = MimerexMessageSeparator.Match(html);
        if (match.Success)
        {
            return match.Index;
        }


        match = OutlookOnlineMessageSeparator.Match(html);
        if (match.Success)
        {
            return match.Index;
        }

        match = OutlookDesktopMessageSeparator.Match(html);
        if (match.Success)
        {
            return match.Index;
        }

        // -1 means no separator, and StripHtml then keeps the whole text.
        return -1;
    }
}
