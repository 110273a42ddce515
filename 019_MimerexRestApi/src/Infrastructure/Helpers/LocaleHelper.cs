using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.Common;
using System.Globalization;
using System.Linq;

namespace Mimerex.RestApi.Infrastructure.Helpers;

public static class LocaleHelper
{
    /// <summary>
    /// Accepts a culture name or a numeric locale id as text. Returns null when the input is empty,
    /// invalid, custom or unsupported.
    /// </summary>
    public static int? GetPreferredLocaleId(string? preferredLanguage)
    {
        if (string.IsNullOrEmpty(preferredLanguage))
        {
            return null;
        }
        try
        {
            var allLocaleIds = Locale.GetSupportedLanguages(true);

            // A numeric string such as "1033" is treated as a locale id directly. This check comes
            // before the CultureInfo constructor, which rejects digit strings.
            if (int.TryParse(preferredLanguage, out var id) && allLocaleIds.Any(locale => locale.iLocaleId == id))
            {
                return id;
            }

            var culture = new CultureInfo(preferredLanguage);

            // 4096 is the LCID .NET gives to cultures without a real locale id, so it cannot match
            // a supported locale.
            if(culture.LCID == 4096)
            {
                return null;
            }

            if (allLocaleIds.Any(locale => locale.iLocaleId == culture.LCID))
            {
                return culture.LCID;
            }
        }
        catch (CultureNotFoundException)
        {
        }

        return null;
    }
}
