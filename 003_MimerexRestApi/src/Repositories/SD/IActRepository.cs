/*
 * Lists a ticket's acts by mode; mode may be null, and specificActId and queryParams default to
 * null.
 */
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface IActRepository
    {
        Task<IEnumerable<QueryResult<Act>>> GetByTicketId(int ticketId, ActsModeEnum? mode, int? specificActId = null, IQueryParams queryParams = null);
    }
}
