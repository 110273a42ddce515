/*
 * Returns the guest and system person records. Each call writes a trace log entry and then asks
 * the person repository for the record, and the repository is the only state the class keeps.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    public class SpecialPersonTypeService : ServiceBase, ISpecialPersonTypeService
    {
        private readonly IPersonRepository personRepository;

        public SpecialPersonTypeService(IPersonRepository personRepository)
        {
            this.personRepository = personRepository;
        }

        public tPerson GetGuest()
        {
            Log.Trace("");

            return this.personRepository.GetGuest();
        }

        public tPerson GetSystem()
        {
            Log.Trace("");

            return this.personRepository.GetSystem();
        }
    }
}
