/*
 * Reads and writes ticket templates with Dapper through a scope from the shared db context. Every
 * call uses the scope's connection and passes its transaction. Lookups by name and both counts
 * skip rows that have a RemovedDate. The bulk updates change every matching template, whether
 * removed or not.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using NLog;

namespace Mimerex.API.SD.Repository
{
    internal class TicketTemplateRepository : RepositoryBase, ITicketTemplateRepository
    {
        public TicketTemplateRepository(IDbContext dbContext) : base(dbContext) { }

        public TicketTemplate GetById(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);

            using (var scope = dbContext.GetScope())
            {
                // Dapper.Contrib looks the row up by the entity's key and returns null when
                // nothing matches. RemovedDate is not checked, so a removed template is still
                // returned.
                return scope.Connection.Get<TicketTemplate>(templateId, scope.Transaction);
            }
        }

        public TicketTemplate GetByName(string name)
        {
            Log.Trace("{Name}", name);

            using (var scope = dbContext.GetScope())
            {
                // Only a template with no RemovedDate can match. If several do, "top 1" with no
                // ORDER BY returns any one of them. If none do, the result is null.
                return scope.Connection.QueryFirstOrDefault<TicketTemplate>("select top 1 * from TicketTemplate where [Name] = @name and RemovedDate is null", new { name }, scope.Transaction);
            }
        }

        public IEnumerable<TicketTemplateColumnModel> GetColumnValues(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);
            using (var scope = dbContext.GetScope())
            {
                // Each row pairs a column value with its column definition. Joined columns with a
                // non-null Removed drop the row. Buffering is on, so all rows are read before the
                // scope is disposed.
                return scope.Connection.Query<TicketTemplateColumnValue, tColumn, TicketTemplateColumnModel>(@"SELECT TCV.*, C.*
                    FROM TicketTemplateColumnValue TCV JOIN tColumn C ON TCV.ColumnId = C.iColumnId AND C.Removed IS NULL 
                    WHERE TicketTemplateId = @templateId", (columnValue, column) => new TicketTemplateColumnModel {ColumnValue = columnValue, Column = column }, new { templateId }, scope.Transaction, true, "iColumnId");
            }
        }

        public int Insert(TicketTemplate ticketTemplate)
        {
            Log.Trace("{TicketTemplate}", ticketTemplate);

            using (var scope = dbContext.GetScope())
            {
                return (int)scope.Connection.Insert(ticketTemplate, scope.Transaction);
            }
        }

        public void UpdateLastTicketId(int oldTicketId, int newTicketId)
        {
            Log.Trace("{OldTicketId} {NewTicketId}", oldTicketId, newTicketId);

            using (var scope = dbContext.GetScope())
            {
                // Moves every template that points at oldTicketId to newTicketId. It can touch
                // zero rows or many.
                scope.Connection.Execute("update TicketTemplate set LastTicketId=@newTicketId where LastTicketId=@oldTicketId", new { newTicketId, oldTicketId }, scope.Transaction);
            }
        }

        public IEnumerable<int> GetNodeIds(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);

            using (var scope = dbContext.GetScope())
            {
                // Dapper buffers by default, so the ids are all read while the scope is still
                // open.
                return scope.Connection.Query<int>(@"
                    select NodeId
                    from TicketTemplateNode
                    where TicketTemplateId = @templateId", new { templateId }, scope.Transaction);
            }
        }

        public void RemoveSolverGroupFromAll(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var scope = dbContext.GetScope())
            {
                // Clears this role as solver group on every template that has it, including
                // removed ones.
                scope.Connection.Execute("update TicketTemplate set SolverGroupId = NULL where SolverGroupId = @roleId", new { roleId }, scope.Transaction);
            }
        }

        public async Task<int> GetCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                // The await sits inside the using block, so the scope stays open until the query
                // ends. The token flows in through the CommandDefinition and can cancel the query.
                return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"select count(1) cnt from TicketTemplate where RemovedDate is null", null, scope.Transaction, null, null, CommandFlags.Buffered, cancellationToken));
            }
        }

        public async Task<int> GetPlannedCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                // Same count as GetCountAsync, limited to templates with Planning = 1.
                return await scope.Connection.ExecuteScalarAsync<int>(new CommandDefinition(@"select count(1) cnt from TicketTemplate where RemovedDate is null and Planning = 1", null, scope.Transaction, null, null, CommandFlags.Buffered, cancellationToken));
            }
        }
    }
}
