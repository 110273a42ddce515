/*
 * Declares ticket template access: lookup by id or name, column values and node ids per template,
 * an insert returning an int, and two async counts.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces
{
    public interface ITicketTemplateRepository
    {
        void UpdateLastTicketId(int oldTicketId, int newTicketId);

        TicketTemplate GetById(int templateId);
        
        TicketTemplate GetByName(string name);
        
        IEnumerable<TicketTemplateColumnModel> GetColumnValues(int templateId);

        int Insert(TicketTemplate ticketTemplate);

        IEnumerable<int> GetNodeIds(int templateId);
        
        /// <summary>
        /// Takes a role id and no template id; ITicketStateRepository declares the same method for
        /// states.
        /// </summary>
        void RemoveSolverGroupFromAll(int roleId);

        Task<int> GetCountAsync(CancellationToken cancellationToken);
        
        Task<int> GetPlannedCountAsync(CancellationToken cancellationToken);
    }
}
