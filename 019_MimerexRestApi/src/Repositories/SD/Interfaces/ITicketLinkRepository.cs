/*
 * Declares a read of one ticket's links and a lookup of a localized relation type by name that may
 * return null.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface ITicketLinkRepository
{
	Task<IEnumerable<QueryResult<TicketLink>>> GetByTicketId(int ticketId);
	Task<vTicketRelationTypeLoc?> GetTypeByName(string linkName);
}
