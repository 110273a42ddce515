/*
 * Resolves the person behind the current request context and caches it on the service instance, so
 * repeated calls reach the repository once. Get and GetAsync fill and read the same cached field,
 * and GetLocaleId builds on Get to turn that person's language into its LCID.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Context;
using static Mimerex.API.Setting.ProviderSetting;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Service
{
    internal class CurrentPersonService : ServiceBase, ICurrentPersonService
    {
        private readonly IPersonRepository personRepository;
        private readonly IPersonServiceFactory personServiceFactory;
        /// <summary>
        /// Null means either not loaded yet or no person; since the two look the same, a missing
        /// person is looked up again on every call.
        /// </summary>
        private tPerson currentPerson = null;

        public CurrentPersonService(IPersonRepository personRepository, IPersonServiceFactory personServiceFactory)
        {
            this.personRepository = personRepository;
            this.personServiceFactory = personServiceFactory;
        }

        public tPerson Get()
        {
            if (currentPerson == null)
            {
                int currentPersonId = ApplicationContextProvider.GetCurrentPersonId();
                // An id of 0 means the context has no person, and the repository is skipped.
                currentPerson = (currentPersonId != 0) ? personRepository.GetById(currentPersonId) : null;
            }

            return currentPerson;
        }

        public async Task<tPerson> GetAsync(CancellationToken cancellationToken = default)
        {
            if (currentPerson == null)
            {
                int currentPersonId = ApplicationContextProvider.GetCurrentPersonId();
                currentPerson = (currentPersonId != 0) ? await personRepository.GetByIdAsync(currentPersonId, cancellationToken) : null;
            }

            return currentPerson;
        }

        public int GetLocaleId()
        {
            // A new person service is created from the factory on each call, and the cached person
            // from Get is passed to it.
            return personServiceFactory.Create().GetLanguage(Get()).LCID;
        }
    }
}
