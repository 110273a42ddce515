/*
 * Rewrites mention links in HTML into span elements that carry a person id, a display name and an
 * email. Input is returned unchanged when it is null or empty or when DbProperty.Mentions_Disable
 * is set.
 */
using System.Net;
using System.Text.RegularExpressions;
using Mimerex.API.Common;

namespace Mimerex.Service.Utils;

public static class OutlookMentionConverter
{
    /// <summary>
    /// Matches an anchor with a double-quoted mailto href whose inner text starts with @ and
    /// contains no '&lt;'.
    /// </summary>
    private static readonly Regex OutlookMentionRegex = new Regex(
        @"<a\s[^>]*href\s*=\s*""mailto:(?<email>[^""]+)""[^>]*>\s*(?<text>@[^<]+?)\s*</a>",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
    );

    public static string ConvertOutlookMentions(string html)
    {
        if (string.IsNullOrEmpty(html))
            return html;

        if (DbProperty.Mentions_Disable)
            return html;

        return OutlookMentionRegex.Replace(html, match =>
        {
            string email = match.Groups["email"].Value;
            string mentionText = match.Groups["text"].Value.Trim();

            var person = Mimerex.API.Common.Person.GetByEmail(email);
            // Unknown emails, or people with a non-positive id, keep the original anchor.
            if (person == null || person.iPersonId <= 0)
                return match.Value;

            string personName = !string.IsNullOrEmpty(person.sPerson) ? "@" + person.sPerson : mentionText;
            string encoded = WebUtility.HtmlEncode(personName);
            return $"<span class=\"mimerex-mention\" data-person-id=\"{person.iPersonId}\" data-mention=\"{encoded}\" data-mention-email=\"{WebUtility.HtmlEncode(email)}\">{encoded}</span>";
        });
    }
}
