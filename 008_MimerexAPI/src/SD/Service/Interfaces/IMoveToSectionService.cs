/*
 * Declares moving a ticket to another section; solver and group ids default to -1, while cost and
 * author default to null.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    internal interface IMoveToSectionService
    {
        int Move(int ticketId, int newSectionId, HtmlTextModel message, CostModel cost = null,
            int? authorPersonId = null, int? newSolverId = -1, int? newSolverGroupId = -1);
    }
}
