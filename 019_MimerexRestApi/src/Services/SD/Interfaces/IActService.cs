/*
 * Declares reading a ticket's acts, creating an act, and reading one act by id.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Services.SD.Interfaces;


public interface IActService
{
    /// <summary>
    /// Adds checkTicketRights, which defaults to false, to the repository method's parameters.
    /// </summary>
    Task<IEnumerable<QueryResult<Act>>> GetByTicketId(int ticketId, ActsModeEnum? mode, int? specificActId = null, IQueryParams? queryParams = null, bool checkTicketRights = false);
    Task<Act?> Create(int ticketId, CreateAct act);
    Task<Models.SD.Act?> GetById(int actId, int? ticketId = null);
}
