/*
 * Returns software profile suggestions by passing the sample string to the repository's Suggest
 * method. The repository is a public field set to a new SoftwareProfileRepository for each service
 * instance rather than injected, so callers can replace it.
 */
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM
{
    public class SoftwareProfileService : ISoftwareProfileService
    {
        public IEnumerable<tSwProfile> GetSuggestion(string sample)
        {
            return softwareProfileRepository.Suggest(sample);
        }

        public ISoftwareProfileRepository softwareProfileRepository = new SoftwareProfileRepository();
    }
}
