/*
 * Passes a set of section ids straight to a ProcessesRepository created in the field initializer
 * and returns the integers it yields, with no checks of its own.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;

namespace Mimerex.WebApp.Service.SD
{
    public class ProcessesService : IProcessesService
    {
        public IProcessesRepository ticketTypesRepository = new ProcessesRepository();

        public IEnumerable<int> GetBySectionIds(IEnumerable<int> sectionIds)
        {
            return ticketTypesRepository.GetBySectionIds(sectionIds);
        }
    }
}
