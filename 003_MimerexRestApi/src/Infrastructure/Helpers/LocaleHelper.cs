/*
 * Maps a language tag to a numeric locale id: every "en-" tag is folded into one English case,
 * "cs-CZ" is matched exactly, and any other tag, empty or null gives null; "en-GB" gives 1033,
 * while "en" alone gives null.
 */
using System;

namespace Mimerex.Rest.Api.Infrastructure.Helpers
{
    public static class LocaleHelper
    {
        public static Int32? GetPreferredLocaleId(string preferredLanguage)
        {
            if (String.IsNullOrEmpty(preferredLanguage)) { return null; }

            if (preferredLanguage.StartsWith("en-")) { preferredLanguage = "en-EN"; }

            Int32? result = null;

            switch (preferredLanguage)
            {
                //CS - cs - CZ  = 1029
                case "cs-CZ":
                    result = 1029;
                    break;

                // EN - en - US  = 1033
                case "en-EN":
                    result = 1033;
                    break;
            }

            return result;
        }
    }
}
