/*
 * Reads links between service-desk tickets and resolves link types by their localized name, both
 * in the current person's locale taken from PersonPrincipal.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.SD
{
    public class TicketLinkRepository : BaseRepository, ITicketLinkRepository
    {
        public TicketLinkRepository(IDbContext dbContext) : base(dbContext) { }

        public async Task<IEnumerable<QueryResult<TicketLink>>> GetByTicketId(int ticketId)
        {
            using (var scope = dbContext.GetScope())
            {
                // The first half takes relations where the ticket is the begin side and labels
                // them with the begin name. The second half takes those where it is the end side
                // and labels them with the end name. Rows are limited to tickets returned by
                // ftRelations for the current person, and UNION drops exact duplicate rows.
                var query = @"
                    select iHdTicketId as TicketId, LocalizedBeginName as Type from ftRelations(@ticketId, @personId, 1) r
                    join TicketRelation tr on tr.BeginHdTicketId = @ticketId and tr.EndHdTicketId = r.iHdTicketId and Removed is null
                    join vTicketRelationTypeLoc rl on tr.TicketRelationTypeId=rl.id and rl.RelationTypeLocaleId = @localeId
                    union
                    select iHdTicketId as TicketId, LocalizedEndName as Type from ftRelations(@ticketId, @personId, 1) r
                    join TicketRelation tr on tr.EndHdTicketId = @ticketId and tr.BeginHdTicketId = r.iHdTicketId and Removed is null
                    join vTicketRelationTypeLoc rl on tr.TicketRelationTypeId=rl.id and rl.RelationTypeLocaleId = @localeId";

                var result = await scope.Connection.QueryAsync<TicketLink>(query, new { ticketId, localeId = PersonPrincipal.CurrentPersonLocaleOrDefault, personId = PersonPrincipal.CurrentPersonId }, scope.Transaction);
                // Every item carries the same Total, the number of links found, since this query
                // is not paged.
                return result.Select(l => new QueryResult<TicketLink>() { Result = l, Total = result.Count() });
            }
        }


        public async Task<vTicketRelationTypeLoc> GetTypeByName(string linkName)
        {
            using (var scope = dbContext.GetScope())
            {
                // A name matches either direction of a type. Top 1 keeps a single row, and
                // FirstOrDefault returns null when none matches.
                var query = $"select top 1 * from vTicketRelationTypeLoc where (LocalizedBeginName = @linkName or LocalizedEndName = @linkName) and RelationTypeLocaleId = @localeId";
                var result = await scope.Connection.QueryAsync<vTicketRelationTypeLoc>(query, new { linkName, localeId = PersonPrincipal.CurrentPersonLocaleOrDefault });
                return result.FirstOrDefault();
            }
        }
    }
}
