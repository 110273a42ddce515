/*
 * Ticket links: all links of a ticket as QueryResult-wrapped records, and a vTicketRelationTypeLoc
 * looked up by link name.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Mimerex.Rest.Api.Models.XmlModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface ITicketLinkRepository
    {
        Task<IEnumerable<QueryResult<TicketLink>>> GetByTicketId(int ticketId);
        Task<vTicketRelationTypeLoc> GetTypeByName(string linkName);
    }
}
