/*
 * Act operations: the same ticket listing signature as IActRepository, creation on a ticket from
 * CreateAct, and lookup by act id with an optional ticket id.
 */
using Mimerex.Rest.Api.Models.SD;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimerex.Rest.Api.Models.Common;

namespace Mimerex.Rest.Api.Services.SD
{
    public interface IActService
    {
        Task<IEnumerable<QueryResult<Act>>> GetByTicketId(int ticketId, ActsModeEnum? mode, int? specificActId = null, IQueryParams queryParams = null);
        Task<Act> Create(int ticketId, CreateAct act);
        Task<Act> GetById(int actId, int? ticketId = null);
    }
}
