/*
 * Tells whether a named table column is assigned to a ticket type, by looking for a linking
 * TicketTypeColumn row.
 */
using Mimerex.Context.DB;
using Mimerex.RestApi.Repositories.Common;
using Mimerex.RestApi.Repositories.SD.Interfaces;

using Dapper;

namespace Mimerex.RestApi.Repositories.SD
{
    internal class TicketTypeRepository : BaseRepository, ITicketTypeRepository
    {
        public TicketTypeRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public bool ColumnVisible(int ticketTypeId, string tableName, string columnName)
        {
            const string Sql = @"
SELECT id 
FROM TicketTypeColumn TTC
    INNER JOIN tColumn C ON TTC.ColumnId = C.iColumnId
WHERE TicketTypeId=@typeId AND sTable=@table AND sColumn=@column";
            using var scope = dbContext.GetScope();
            // FirstOrDefault yields 0 when no row matches, so the method returns false; a stored
            // id of 0 would read the same.
            int id = scope.Connection.Query<int>(Sql, new { typeId = ticketTypeId, table = tableName, column = columnName }, scope.Transaction).FirstOrDefault();
            return id != 0;
        }
    }
}
