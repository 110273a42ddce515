/*
 * Passes section ids to a processes repository and returns the ids it yields; the repository is
 * created in a public field, which callers can replace.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Repository.SD;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD.Implementation
{
    public class ProcessesService : IProcessesService
    {
        public IProcessesRepository ticketTypesRepository = new Mimerex.WebApp.Repository.SD.Implementation.ProcessesRepository();

        public IEnumerable<int> GetBySectionIds(IEnumerable<int> sectionIds)
        {
            return ticketTypesRepository.GetBySectionIds(sectionIds); 
        }
    }
}
