namespace Mimerex.WebApp.Models.Database
{
    public partial class tPerson
    {
        /// <summary>The abbreviation of the person's language (tLocale), as the text editors show it.</summary>
        public string GetLocaleAbbr() => tLocale.GetLocaleAbbr(LocaleId());
    }
}
