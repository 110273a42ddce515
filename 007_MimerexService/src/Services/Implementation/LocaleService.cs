using Mimerex.API.Common;
using Mimerex.API.Common.Model;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Wraps the static Locale API.
    /// </summary>
    public class LocaleService : ServiceBase, ILocaleService
    {
        public LocaleService(ILogger<LocaleService> logger) : base(logger) { }

        /// <summary>
        /// Returns the ID of the current database language
        /// </summary>
        public int GetDatabaseLocaleId()
        {
            // This is the language of the database, not of any user.
            return Locale.GetDatabaseLocaleId();
        }

        /// <summary>
        /// Gets a list of all added languages with the enable option for all users or for administrators.
        /// </summary>
        public IEnumerable<LanguageModel> GetEnabledLanguages()
        {
            // Includes languages enabled only for administrators as well as those enabled for all
            // users.
            return Locale.GetEnabledLanguages();
        }
    }
}
