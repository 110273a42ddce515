/*
 * Returns software profile suggestions that match a text sample by passing it to the software
 * profile repository.
 */
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class SoftwareProfileService : ISoftwareProfileService
    {
        /// <summary>
        /// The repository is created directly rather than injected. It is a public field, so
        /// callers can replace it.
        /// </summary>
        public ISoftwareProfileRepository softwareProfileRepository = new SoftwareProfileRepository();

        public IEnumerable<tSwProfile> GetSuggestion(string sample)
        {
            return softwareProfileRepository.Suggest(sample);
        }
    }
}
