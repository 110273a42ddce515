/*
 * Looks up, creates and lists columns for ticket types through a scope from the db context. Both
 * column queries use a UNION to add the tHdTicket SLA column to whatever columns are linked to the
 * type. Because UNION drops duplicate rows, that column appears once even when it is also linked
 * directly.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using NLog;
using static Mimerex.API.SD.Repository.Interfaces.ITicketTypeRepository;

namespace Mimerex.API.SD.Repository
{
    internal class TicketTypeRepository : RepositoryBase, ITicketTypeRepository
    {
        public TicketTypeRepository(IDbContext dbContext) : base(dbContext) { }

        public TicketType GetById(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);

            using (var scope = dbContext.GetScope())
            {
                // The TicketType column is aliased to "_TicketType" so it maps to that property,
                // since C# forbids a member named like its enclosing class. The result is null
                // when the id is not found.
                return scope.Connection.QueryFirstOrDefault<TicketType>("SELECT *, TicketType AS '_TicketType' FROM TicketType WHERE id=@ticketTypeId", new { ticketTypeId },
                    scope.Transaction);
            }
        }

        public int GetByName(string name)
        {
            Log.Trace("{Name}", name);

            using (var scope = dbContext.GetScope())
            {
                // Returns the id of the first type with this name. An int has no null, so 0 means
                // no match.
                return scope.Connection.QueryFirstOrDefault<int>("select id from TicketType where TicketType = @name", new { name },
                    scope.Transaction);
            }
        }

        public IEnumerable<tColumn> GetColumns(int ticketTypeId)
        {
            Log.Trace("{TicketTypeId}", ticketTypeId);

            using (var scope = dbContext.GetScope())
            {
                // The second SELECT adds liHdTicketSlaId for any ticket type. Rows are sorted by
                // table, then nOrder.
                return scope.Connection.Query<tColumn>(@"
                    SELECT C.* FROM tColumn C
	                    JOIN TicketTypeColumn ON TicketTypeColumn.ColumnId = C.iColumnId
                    WHERE TicketTypeId=@ticketTypeId
                    UNION
                    SELECT C.* FROM tColumn C
                    WHERE C.sTable ='tHdTicket' AND 
	                    ( 
		                    C.sColumn IN ('liHdTicketSlaId')
	                    )
                    ORDER BY sTable, nOrder", new { ticketTypeId },
                    scope.Transaction);
            }
        }

        public int Insert(TicketType ticketType)
        {
            Log.Trace("{TicketType}", ticketType);

            using (var scope = dbContext.GetScope())
            {
                // The batch inserts the row, then returns scope_identity(), which is the new id.
                // The name is read from _TicketType to match the column mapping used in GetById.
                return scope.Connection.QueryFirstOrDefault<int>(@"
                    insert into TicketType (TicketType, Description, TicketTypeBehaviorId, BackResolveDeadlineHours) values(@TicketType, @Description, @TicketTypeBehaviorId, @BackResolveDeadlineHours);
                    select scope_identity();", new { TicketType = ticketType._TicketType, ticketType.Description, ticketType.TicketTypeBehaviorId, ticketType.BackResolveDeadlineHours }, scope.Transaction);
            }
        }

        public IEnumerable<vColumnLoc> GetLocalizedColumns(int ticketTypeId, int localeId)
        {
            Log.Trace("{TicketTypeId} {LocaleId}", ticketTypeId, localeId);

            using (var scope = dbContext.GetScope())
            {
                // Same shape as GetColumns, but over localized column rows. Both halves of the
                // UNION are filtered to the given locale.
                return scope.Connection.Query<vColumnLoc>(@"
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
                    ORDER BY sTable, nOrder", new { ticketTypeId, localeId }, 
                    scope.Transaction);
            }
        }
    }
}
