/*
 * Declares solver changes for a ticket; solverId and solverGroupId default to -1, a value distinct
 * from null, which callers can also pass.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IChangeSolverService
    {
        int Change(int ticketId, int? solverId = -1,
            int? solverGroupId = -1, HtmlTextModel message = null, CostModel cost = null, int? authorId = null, Ticket.ChangeSolverFlags flags = Ticket.ChangeSolverFlags.None);
    }
}
