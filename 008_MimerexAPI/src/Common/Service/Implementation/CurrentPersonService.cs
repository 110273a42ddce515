/*
 * Resolves the person of the current request once per service instance and derives the locale id
 * from that person's language. Get and GetAsync share the cached field, so whichever runs first
 * fills it for both.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service.Interface;
using Mimerex.API.Context;
using Mimerex.API.Setting;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Service.Implementation
{
    internal class CurrentPersonService : ServiceBase, ICurrentPersonService
    {
        private readonly IPersonRepository personRepository;
        private readonly IPersonServiceFactory personServiceFactory;
        
        /// <summary>
        /// Cache for the looked-up person. It stays null when the context reports person id 0 or
        /// the repository finds nobody, so those calls query again each time.
        /// </summary>
        private tPerson currentPerson;

        public CurrentPersonService(IPersonRepository personRepository, IPersonServiceFactory personServiceFactory)
        {
            this.personRepository = personRepository;
            this.personServiceFactory = personServiceFactory;
        }

        public tPerson Get()
        {
            if (currentPerson == null)
            {
                int iPersonId = ProviderSetting.ApplicationContextProvider.GetCurrentPersonId();
                currentPerson = iPersonId != 0 ? personRepository.GetById(iPersonId) : null;
            }

            return currentPerson;
        }
        
        public async Task<tPerson> GetAsync(CancellationToken cancellationToken = default)
        {
            if (currentPerson == null)
            {
                int iPersonId = ProviderSetting.ApplicationContextProvider.GetCurrentPersonId();
                currentPerson = iPersonId != 0 ? await personRepository.GetByIdAsync(iPersonId, cancellationToken) : null;
            }

            return currentPerson;
        }

        public int GetLocaleId()
        {
            tPerson currentPerson = Get();
            // The person may be null here. The language and its LCID come from a person service
            // created anew on each call.
            return personServiceFactory.Create().GetLanguage(currentPerson).LCID;
        }
    }
}
