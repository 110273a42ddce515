/*
 * Reads and writes ticket templates, their column values and their node links with Dapper. Each
 * method opens a scope from the injected database context, runs one command on that scope's
 * connection and transaction, and disposes the scope before returning. The name lookup and the
 * counts skip rows that have a RemovedDate, while GetById reads the row whatever its RemovedDate
 * is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using static Dapper.SqlMapper;

namespace Mimerex.API.SD.Repository.Implementation
{
    internal class TicketTemplateRepository : RepositoryBase, ITicketTemplateRepository
    {
        public TicketTemplateRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public TicketTemplate GetById(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);

            using (var scope = dbContext.GetScope())
            {
                // Contrib's Get looks the row up by the entity's key and yields null when no row
                // has that id.
                return scope.Connection.Get<TicketTemplate>(templateId, scope.Transaction);
            }
        }

        public TicketTemplate GetByName(string name)
        {
            Log.Trace("{Name}", name);

            using (var scope = dbContext.GetScope())
            {
                // top 1 picks a single row when several live templates share the name; with no
                // match the result is null.
                return scope.Connection.QueryFirstOrDefault<TicketTemplate>(
                    @"select top 1 * from TicketTemplate where [Name] = @name and RemovedDate is null",
                    new { name },
                    scope.Transaction);
            }
        }

        public IEnumerable<TicketTemplateColumnModel> GetColumnValues(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);

            using (var scope = dbContext.GetScope())
            {
                // The inner join on tColumn with Removed IS NULL drops values whose column has
                // been removed. Dapper splits each row at iColumnId: fields before it fill
                // TicketTemplateColumnValue, the rest fill tColumn, and the lambda pairs them into
                // one model. Buffered is true, so all rows are read before the scope closes.
                return scope.Connection.Query<TicketTemplateColumnValue, tColumn, TicketTemplateColumnModel>(
                    @"SELECT TCV.*, C.*
                    FROM TicketTemplateColumnValue TCV JOIN tColumn C ON TCV.ColumnId = C.iColumnId AND C.Removed IS NULL 
                    WHERE TicketTemplateId = @templateId",
                    (columnValue, column) => new TicketTemplateColumnModel
                    {
                        ColumnValue = columnValue,
                        Column = column
                    },
                    new { templateId },
                    scope.Transaction, true, "iColumnId");
            }
        }

        public int Insert(TicketTemplate ticketTemplate)
        {
            Log.Trace("{TicketTemplate}", ticketTemplate);

            using (var scope = dbContext.GetScope())
            {
                return (int)scope.Connection.Insert(ticketTemplate, transaction: scope.Transaction);
            }
        }

        public void UpdateLastTicketId(int oldTicketId, int newTicketId)
        {
            Log.Trace("{OldTicketId} {NewTicketId}", oldTicketId, newTicketId);

            using (var scope = dbContext.GetScope())
            {
                // Repoints every template whose LastTicketId equals oldTicketId to newTicketId.
                // With no match nothing changes, and several templates can be updated at once.
                scope.Connection.Execute(
                    @"update TicketTemplate set LastTicketId=@newTicketId where LastTicketId=@oldTicketId",
                    new { newTicketId, oldTicketId },
                    scope.Transaction);
            }
        }

        public IEnumerable<int> GetNodeIds(int templateId)
        {
            Log.Trace("{TemplateId}", templateId);

            using (var scope = dbContext.GetScope())
            {
                // Query buffers by default, so the ids are read before the scope is disposed; a
                // template with no nodes yields an empty sequence.
                return scope.Connection.Query<int>(
                    @"
                    select NodeId
                    from TicketTemplateNode
                    where TicketTemplateId = @templateId",
                    new { templateId },
                    scope.Transaction);
            }
        }

        public void RemoveSolverGroupFromAll(int roleId)
        {
            Log.Trace("{RoleId}", roleId);

            using (var scope = dbContext.GetScope())
            {
                // Clears SolverGroupId on every template that points at the role and leaves the
                // templates in place; with no match nothing changes.
                scope.Connection.Execute(
                    @"update TicketTemplate set SolverGroupId = NULL where SolverGroupId = @roleId",
                    new { roleId },
                    scope.Transaction);
            }
        }

        public async Task<int> GetCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                // The await sits inside the using block, so the scope stays open until the count
                // arrives; only templates without a RemovedDate are counted.
                return await scope.Connection.ExecuteScalarAsync<int>(
                    new CommandDefinition(
                        "select count(1) cnt from TicketTemplate where RemovedDate is null",
                        null, scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken)
                    );
            }
        }

        public async Task<int> GetPlannedCountAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");

            using (var scope = dbContext.GetScope())
            {
                // The same count, narrowed to templates with Planning = 1.
                return await scope.Connection.ExecuteScalarAsync<int>(
                    new CommandDefinition(
                        "select count(1) cnt from TicketTemplate where RemovedDate is null and Planning = 1",
                        null, scope.Transaction,
                        flags: CommandFlags.Buffered,
                        cancellationToken: cancellationToken));
            }
        }
    }
}
