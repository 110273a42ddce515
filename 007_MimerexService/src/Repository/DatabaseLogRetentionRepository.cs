/*
 * Deletes old rows from three tenant log tables and reports the stored size of the diagnostics
 * log, each call running through Dapper on its own scope from the injected database context. The
 * age-based methods remove rows whose LoggedDate falls before the server's current time minus a
 * number of days. The diagnostics table can also be trimmed by a count taken from its oldest rows.
 * All deletes share one command timeout.
 */
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging;
using Mimerex.Context.DB;
using Mimerex.Service.Models.Common.DatabaseLogRetention;
using Mimerex.Service.Repository.Interfaces;

namespace Mimerex.Service.Repository;

public class DatabaseLogRetentionRepository(ILogger<DatabaseLogRetentionRepository> logger, IDbContext dbContext) : RepositoryBase(logger), IDatabaseLogRetentionRepository
{
    private readonly IDbContext dbContext = dbContext;
    /// <summary>
    /// Command timeout for the delete statements, in seconds as Dapper's CommandDefinition expects.
    /// </summary>
    private const int Timeout = 600;

    public async Task TenantDiagnosticsLogRetentionByDaysAsync(int retentionDays, CancellationToken cancellationToken)
    {
        logger.LogTrace("{RetentionDays}", retentionDays);
        using var scope = dbContext.GetScope();
        // The day count is negated inside DATEADD, so retentionDays 30 removes every row logged
        // more than 30 days before GETDATE(); 0 removes rows logged before the current moment.
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"DELETE FROM TenantDiagnosticsLog
                WHERE LoggedDate < DATEADD(d, -@retentionDays,  GETDATE())", new { retentionDays }, commandTimeout: Timeout, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task TenantSecurityChangeLogRetentionAsync(int retentionDays, CancellationToken cancellationToken)
    {
        logger.LogTrace("{RetentionDays}", retentionDays);
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"DELETE FROM TenantSecurityChangeLog
                WHERE LoggedDate < DATEADD(d, -@retentionDays,  GETDATE())", new { retentionDays }, commandTimeout: Timeout, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task TenantSigninLogRetentionAsync(int retentionDays, CancellationToken cancellationToken)
    {
        logger.LogTrace("{RetentionDays}", retentionDays);
        using var scope = dbContext.GetScope();
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"DELETE FROM TenantSigninLog
                WHERE LoggedDate < DATEADD(d, -@retentionDays,  GETDATE())", new { retentionDays }, commandTimeout: Timeout, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }

    public async Task<TableSizeInfoModel> GetTenantDiagnosticsLogSizeAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        using var scope = dbContext.GetScope();
        // When sp_spaceused yields no row, a model reporting zero rows and "0 KB" is returned, so
        // callers never receive null.
        return await scope.Connection.QueryFirstOrDefaultAsync<TableSizeInfoModel>(new CommandDefinition("EXEC sp_spaceused 'TenantDiagnosticsLog'", cancellationToken: cancellationToken)) ?? new TableSizeInfoModel()
        {
            Rows = "0",
            Data = "0 KB"
        };
    }

    public async Task TenantDiagnosticsLogRetentionByCountAsync(int rowCount, CancellationToken cancellationToken)
    {
        logger.LogTrace("{RowCount}", rowCount);
        using var scope = dbContext.GetScope();
        // The subquery finds the LoggedDate of the rowCount-th oldest row, and TOP caps the delete
        // at rowCount rows. With dates d1<d2<d3<d4 and rowCount 3, the threshold is d3 and three
        // rows go. If rowCount exceeds the table's rows, the subquery is empty, the comparison is
        // unknown and nothing is deleted. With ties at the threshold, which tied rows go is
        // unspecified.
        await scope.Connection.ExecuteAsync(new CommandDefinition(@"DELETE TOP(@rowCount) 
                FROM TenantDiagnosticsLog 
                WHERE LoggedDate <= (
                    SELECT LoggedDate 
                    FROM (
                        SELECT LoggedDate, ROW_NUMBER() OVER (ORDER BY LoggedDate) AS RowNum
                        FROM TenantDiagnosticsLog
                    ) AS Subquery
                    WHERE RowNum = @rowCount
                )", new { rowCount }, commandTimeout: Timeout, transaction: scope.Transaction, cancellationToken: cancellationToken));
    }
}
