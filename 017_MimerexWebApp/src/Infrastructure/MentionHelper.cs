/*
 * Scans editor HTML for mention spans and collects the distinct positive person ids they carry.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace Mimerex.WebApp.Infrastructure
{
    public static class MentionHelper
    {
        /// <summary>
        /// Lookaheads let class and data-person-id appear in any order inside the opening tag, but
        /// the class value must be exactly mimerex-mention in double quotes.
        /// </summary>
        private static readonly Regex MentionRegex = new Regex(
            @"<span\b(?=[^>]*class\s*=\s*""mimerex-mention"")(?=[^>]*data-person-id\s*=\s*""(\d+)"")[^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Extracts mentioned person IDs from HTML editor content.
        /// Expects the format: data-person-id="123" within span elements with class mimerex-mention.
        /// </summary>
        public static HashSet<int> ExtractMentionedPersonIds(string html)
        {
            var personIds = new HashSet<int>();
            if (string.IsNullOrEmpty(html))
            {
                return personIds;
            }

            // <span data-person-id="42" class="mimerex-mention"> yields 42; repeated mentions
            // collapse in the set.
            foreach (Match match in MentionRegex.Matches(html))
            {
                // Ids that overflow int or equal zero are skipped.
                if (int.TryParse(match.Groups[1].Value, out var personId) && personId > 0)
                {
                    personIds.Add(personId);
                }
            }

            return personIds;
        }
    }
}
