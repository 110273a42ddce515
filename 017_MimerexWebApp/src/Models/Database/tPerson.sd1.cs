using System.Globalization;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The person lookups and names the act forms use.
    /// </summary>
    public partial class tPerson
    {
        /// <summary>
        /// The person of the id or, with no id, the person of the e-mail address; null when none.
        /// </summary>
        public static tPerson Get(int? id, string email)
        {
            if (id.HasValue)
            {
                return Get(id.Value);
            }

            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }

            var person = ActionInvoker<IPersonRepository>.InvokeAction(repository => repository.GetByEmail(email.Trim()));
            return person == null ? null : Get(person.iPersonId);
        }

        /// <summary>
        /// The name of the person's language as tLocale names it, else as the culture names it.
        /// </summary>
        public string CountryNameLocalized()
        {
            int localeId = LocaleId();
            return tLocale.GetLocaleName(localeId) ?? new CultureInfo(localeId).DisplayName;
        }
    }
}
