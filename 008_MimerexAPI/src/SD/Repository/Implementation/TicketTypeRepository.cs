/*
 * Reads, looks up and inserts ticket types, and lists the columns that belong to a type, either
 * plainly or in a given locale, using Dapper on a scope from the injected database context. The
 * TicketType column is carried in the model's _TicketType property: GetById aliases the column to
 * that name, and Insert reads it back into the column.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using static Dapper.SqlMapper;

namespace Mimerex.API.SD.Repository.Implementation
{
    internal class TicketTypeRepository : RepositoryBase, ITicketTypeRepository
    {
        public TicketTypeRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public TicketType? GetById(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);

            using (var scope = dbContext.GetScope())
            {
                // The alias fills the _TicketType property from the TicketType column; an unknown
                // id gives null.
                return scope.Connection.QueryFirstOrDefault<TicketType>(
                    @"SELECT *, TicketType AS '_TicketType' FROM TicketType WHERE id=@ticketTypeId",
                    new { ticketTypeId },
                    scope.Transaction);
            }
        }

        public int GetByName(string name)
        {
            Log.Trace("{Name}", name);

            using (var scope = dbContext.GetScope())
            {
                // Returns 0 when no type has that name, since 0 is int's default; with duplicate
                // names, the first row the server returns wins.
                return scope.Connection.QueryFirstOrDefault<int>(
                    @"select id from TicketType where TicketType = @name",
                    new { name },
                    scope.Transaction);
            }
        }

        public IEnumerable<tColumn> GetColumns(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);

            using (var scope = dbContext.GetScope())
            {
                // The second half of the UNION always adds the liHdTicketSlaId column of
                // tHdTicket, so every type gets it. UNION removes duplicate rows, so a type that
                // already links that column gets it only once. Results are ordered by sTable, then
                // nOrder.
                return scope.Connection.Query<tColumn>(
                    @"
                    SELECT C.* FROM tColumn C
	                    JOIN TicketTypeColumn ON TicketTypeColumn.ColumnId = C.iColumnId
                    WHERE TicketTypeId=@ticketTypeId
                    UNION
                    SELECT C.* FROM tColumn C
                    WHERE C.sTable ='tHdTicket' AND 
	                    ( 
		                    C.sColumn IN ('liHdTicketSlaId')
	                    )
                    ORDER BY sTable, nOrder",
                    new { ticketTypeId },
                    scope.Transaction);
            }
        }

        public int Insert(TicketType ticketType)
        {
            Log.Trace("{TicketType}", ticketType);

            using (var scope = dbContext.GetScope())
            {
                // The insert and scope_identity() run in one batch, so the returned value is the
                // id just generated for this row in the same scope.
                return scope.Connection.QueryFirstOrDefault<int>(
                    @"
                    insert into TicketType (TicketType, Description, TicketTypeBehaviorId, BackResolveDeadlineHours) values(@TicketType, @Description, @TicketTypeBehaviorId, @BackResolveDeadlineHours);
                    select scope_identity();",
                    new { TicketType = ticketType._TicketType, ticketType.Description, ticketType.TicketTypeBehaviorId, ticketType.BackResolveDeadlineHours },
                    scope.Transaction);
            }
        }

        public IEnumerable<vColumnLoc> GetLocalizedColumns(int ticketTypeId, int localeId)
        {
            Log.Trace("{TicketTypeId} {LocaleId}", ticketTypeId, localeId);

            using (var scope = dbContext.GetScope())
            {
                // Mirrors GetColumns but reads vColumnLoc and filters both halves by
                // ColumnLocaleId, so a column without a row for that locale is left out.
                return scope.Connection.Query<vColumnLoc>(
                    @"
                    SELECT C.* 
                    FROM vColumnLoc C
	                JOIN TicketTypeColumn ON TicketTypeColumn.ColumnId = C.iColumnId
                    WHERE TicketTypeId=@ticketTypeId and ColumnLocaleId = @localeId
                    
                    UNION

                    SELECT C.* 
                    FROM vColumnLoc C
                    WHERE C.sTable ='tHdTicket' AND 
	                    ( 
		                    C.sColumn IN ('liHdTicketSlaId')
	                    ) 
                        AND ColumnLocaleId = @localeId
                    ORDER BY sTable, nOrder",
                    new { ticketTypeId, localeId },
                    scope.Transaction);
            }
        }
    }
}
