using System.Globalization;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The knowledge article's date, apart from the other person members.
    /// </summary>
    public partial class tPerson
    {
        /// <summary>A UTC date in the person's time zone, written as the named culture writes a short date.</summary>
        public string ConvertUtcDateToCultureInfoDate(DateTime date, string cultureName)
            => ConvertUtcDateToLocal(date).ToString("d", CultureInfo.GetCultureInfo(cultureName));
    }
}
