using System.Globalization;
using Mimerex.API.Resources;

namespace Mimerex.API.Utils
{
    public static class EnumLocalization
    {
        extension(Enum)
        {
            /// <summary>
            /// The member's text in the given culture: the resource of the member's name, or the
            /// name itself when there is none.
            /// </summary>
            public static string ToLocalizedString(Enum value, CultureInfo culture)
            {
                return Localization.ResourceManager.GetString(value.ToString(), culture) ?? value.ToString();
            }
        }
    }
}
