/*
 * Declares a read of a ticket's acts; mode is nullable, and specificActId and queryParams default
 * to null.
 */
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface IActRepository
{
    Task<IEnumerable<QueryResult<Act>>> GetByTicketId(int ticketId, ActsModeEnum? mode, int? specificActId = null, IQueryParams? queryParams = null);
}
