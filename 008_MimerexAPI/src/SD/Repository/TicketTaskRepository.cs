/*
 * Reads and writes ticket task rows with Dapper, each method opening its own connection scope from
 * the injected context and passing that scope's transaction to its command. Removal is a soft
 * delete that stamps the removal columns and clears DisplayOrder, and most reads skip removed
 * rows. Task ordering within a ticket lives in DisplayOrder, which SetDisplayOrderAsync shifts in
 * one statement. RecalcCurrentTaskAsync flags at most one task per ticket as current, and
 * GetCurrentDueDate reads the due date of that flagged task.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.SD.Repository;


using TicketTask = Mimerex.API.Common.Model.Database.TicketTask;
internal class TicketTaskRepository : RepositoryBase, ITicketTaskRepository
{
    public TicketTaskRepository(IDbContext dbContext)
        : base(dbContext)
    { }

    /// <summary>
    /// Shared by the async and sync list methods so both apply the same filter on removed tasks.
    /// </summary>
    private const string GetAllForTicketSql = @"SELECT * FROM TicketTask WHERE TicketId = @ticketId AND RemovedDate IS NULL";

    public async Task<TicketTask> GetByIdAsync(int taskId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TaskId}", taskId);

        using IConnectionScope scope = dbContext.GetScope();

        // There is no RemovedDate filter, so a soft-removed task is still returned; no match
        // yields null.
        string sql = @"SELECT * FROM TicketTask WHERE id = @taskId";
        CommandDefinition commandSpec = new(sql, new { taskId }, scope.Transaction, cancellationToken: cancellationToken);

        var task = await scope.Connection.QuerySingleOrDefaultAsync<TicketTask>(commandSpec);

        return task;
    }

    public async Task<bool> ExistsAsync(int taskId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TaskId}", taskId);

        using IConnectionScope scope = dbContext.GetScope();

        // Loads the whole row rather than counting, and includes removed tasks, so a removed id
        // still reports true.
        string sql = @"SELECT * FROM TicketTask WHERE id = @taskId";
        CommandDefinition commandSpec = new(sql, new { taskId }, scope.Transaction, cancellationToken: cancellationToken);

        var task = await scope.Connection.QuerySingleOrDefaultAsync<TicketTask>(commandSpec);

        return task != null;
    }

    public async Task<IEnumerable<TicketTask>> GetAllForTicketAsync(int ticketId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TicketId}", ticketId);

        using IConnectionScope scope = dbContext.GetScope();

        CommandDefinition commandSpec = new(GetAllForTicketSql, new { ticketId }, scope.Transaction, cancellationToken: cancellationToken);
        var tasks = await scope.Connection.QueryAsync<TicketTask>(commandSpec);
        return tasks;
    }

    public IEnumerable<TicketTask> GetAllForTicket(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        using IConnectionScope scope = dbContext.GetScope();
        // Dapper buffers results by default, so the rows are read before the scope is disposed at
        // method exit.
        var tasks = scope.Connection.Query<TicketTask>(GetAllForTicketSql, new { ticketId }, scope.Transaction);

        return tasks;
    }

    public async Task CreateAsync(TicketTask task)
    {
        Log.Trace("{TicketId}", task?.TicketId);

        using var scope = dbContext.GetScope();
        await scope.Connection.InsertAsync(task, scope.Transaction);
    }

    public async Task UpdateAsync(TicketTask task)
    {
        Log.Trace("{TaskId}", task?.id);

        using var scope = dbContext.GetScope();
        await scope.Connection.UpdateAsync(task, scope.Transaction);
    }

    public async Task RemoveAsync(int taskId, int personId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TaskId} {PersonId}", taskId, personId);

        using IConnectionScope scope = dbContext.GetScope();
        // Clearing DisplayOrder takes the task out of every later reorder and out of the MAX in
        // GetLastActiveDisplayOrderAsync. The other tasks keep their orders.
        string sql = "UPDATE TicketTask SET RemovedDate = GETUTCDATE(), RemovedByPersonId = @personId, DisplayOrder = NULL WHERE id = @taskId";
        CommandDefinition commandSpec = new(sql, new { taskId, personId }, scope.Transaction, cancellationToken: cancellationToken);
        await scope.Connection.ExecuteAsync(commandSpec);
    }

    public async Task SetDisplayOrderAsync(int taskId, int displayOrder, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TaskId} {DisplayOrder}", taskId, displayOrder);

        using IConnectionScope scope = dbContext.GetScope();
        // Shifts the tasks between the old and new positions by one. For example, moving a task
        // from 5 to 2 turns orders 2, 3 and 4 into 3, 4 and 5. Moving it from 2 to 5 turns 3, 4
        // and 5 into 2, 3 and 4. Completed tasks that still hold an order are set to NULL in the
        // same pass. The WHERE clause only matches rows with a non-null order, so a task whose own
        // order is NULL is not updated.
        string sql = @"
DECLARE @ticketId INT, @currentOrder INT
SELECT @ticketId = TicketId, @currentOrder = DisplayOrder FROM TicketTask WHERE id = @taskId

UPDATE TicketTask
SET DisplayOrder = CASE
    WHEN id = @taskId THEN @displayOrder
    WHEN CompletedDate IS NOT NULL THEN NULL
    WHEN DisplayOrder < @currentOrder AND DisplayOrder >= @displayOrder THEN DisplayOrder + 1
    WHEN DisplayOrder > @currentOrder AND DisplayOrder <= @displayOrder THEN DisplayOrder - 1
    ELSE DisplayOrder
END
WHERE TicketId = @ticketId AND RemovedDate IS NULL AND DisplayOrder IS NOT NULL";

        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { taskId, displayOrder }, scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<int?> GetLastActiveDisplayOrderAsync(int ticketId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TicketId}", ticketId);

        using IConnectionScope scope = dbContext.GetScope();
        // MAX over no rows gives NULL, which maps to a null int?. Removed rows need no filter here
        // because RemoveAsync already nulls their order.
        string sql = @"
SELECT MAX(DisplayOrder) 
FROM TicketTask 
WHERE TicketId = @ticketId AND CompletedDate IS NULL";

        var commandSpec = new CommandDefinition(sql, new { ticketId }, scope.Transaction, cancellationToken: cancellationToken);
        return await scope.Connection.QueryFirstOrDefaultAsync<int?>(commandSpec);
    }

    public async Task<int> GetTicketCountWithTasksInLast12MonthsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");

        using IConnectionScope scope = dbContext.GetScope();
        // COUNT always returns exactly one row, so the default of 0 is never what comes back. Each
        // ticket is counted once, however many recent tasks it has.
        string sql = @"
SELECT COUNT(DISTINCT TicketId)
FROM TicketTask
WHERE CreatedDate >= DATEADD(MONTH, -12, GETUTCDATE())
  AND RemovedDate IS NULL";

        var commandSpec = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
        return await scope.Connection.QueryFirstOrDefaultAsync<int>(commandSpec);
    }

    public async Task RecalcCurrentTaskAsync(int ticketId, CancellationToken cancellationToken = default)
    {
        Log.Trace("{TicketId}", ticketId);

        using IConnectionScope scope = dbContext.GetScope();

        // The candidate is the open, unremoved task with the earliest due date, with ties broken
        // by DisplayOrder. Every other row of the ticket, including removed and completed ones,
        // gets 0. If there is no candidate, the subquery yields NULL, the comparison is never
        // true, and all rows end up 0.
        string sql = @"
UPDATE TicketTask
SET IsCurrent = CASE
    WHEN id = (
        SELECT TOP 1 id
        FROM TicketTask
        WHERE TicketId = @ticketId AND RemovedDate IS NULL AND CompletedDate IS NULL AND DueDate IS NOT NULL
        ORDER BY DueDate ASC, DisplayOrder ASC
    ) THEN 1
    ELSE 0
END
WHERE TicketId = @ticketId";

        await scope.Connection.ExecuteAsync(new CommandDefinition(sql, new { ticketId }, scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<int> GetTicketCountWithTaskDueDateWithinLast12MonthsAsync(CancellationToken cancellationToken = default)
    {
        Log.Trace("");

        using IConnectionScope scope = dbContext.GetScope();
        string sql = @"
SELECT COUNT(DISTINCT TicketId)
FROM TicketTask
WHERE DueDate >= DATEADD(MONTH, -12, GETUTCDATE())
  AND RemovedDate IS NULL";

        var commandSpec = new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken);
        return await scope.Connection.QueryFirstOrDefaultAsync<int>(commandSpec);
    }

    public DateTime? GetCurrentDueDate(int ticketId)
    {
        Log.Trace("{TicketId}", ticketId);

        using IConnectionScope scope = dbContext.GetScope();
        // Relies on RecalcCurrentTaskAsync having set the flag. When no task is current, the
        // result is null.
        string sql = @"
SELECT DueDate
FROM TicketTask
WHERE TicketId = @ticketId AND IsCurrent = 1";

        return scope.Connection.QueryFirstOrDefault<DateTime?>(
            sql,
            new { ticketId },
            scope.Transaction);
    }
}
