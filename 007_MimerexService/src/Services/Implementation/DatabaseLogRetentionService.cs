/*
 * Prunes three tenant log tables (diagnostics, security-change and sign-in) by age, and also trims
 * the diagnostics log by size. RunAllAsync handles diagnostics first, then security-change, then
 * sign-in. For each log it reads the retention days from the property service and replaces
 * negative or too-large values with a per-log maximum. The size trim estimates an average row size
 * from the table's reported size and row count, then deletes in clamped batches. It pauses between
 * batches through the injected TimeProvider and stops once the table fits, the planned row total
 * is reached or the size stops shrinking.
 */
using Mimerex.Service.Repository;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation;

public sealed class DatabaseLogRetentionService : ServiceBase, IDatabaseLogRetentionService
{
    private readonly IDatabaseLogRetentionRepository databaseLogRetentionRepository;
    private readonly IPropertyService propertyService;
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// Upper bounds in days, used whenever a configured value is above them or negative; for
    /// example a configured 1000 for diagnostics becomes 720, and -1 for sign-in becomes 180.
    /// </summary>
    private const int DiagnosticsLogMaxRetentionDays = 720;
    private const int SecurityChangeLogMaxRetentionDays = 3650;
    private const int SigninLogMaxRetentionDays = 180;

    /// <summary>
    /// Every size-trim batch is clamped into this range, so a small overshoot still deletes 100
    /// rows per call and a large one at most 10000.
    /// </summary>
    private const int MinimumBatchDeleteSize = 100;
    private const int MaximumBatchDeleteSize = 10000;
    /// <summary>
    /// Pause after each deletion batch; it is doubled to 30 seconds for the second look when the
    /// size has not dropped.
    /// </summary>
    internal const int BatchDeletePeriodMs = 15000;

    public DatabaseLogRetentionService(
        ILogger<DatabaseLogRetentionService> logger,
        IDatabaseLogRetentionRepository databaseLogRetentionRepository,
        IPropertyService propertyService,
        TimeProvider? timeProvider = null) : base(logger)
    {
        this.databaseLogRetentionRepository = databaseLogRetentionRepository;
        this.propertyService = propertyService;
        // Falling back to the system clock means the Task.Delay pauses below follow whatever
        // TimeProvider the caller injects.
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    #region Public methods

    public async Task RunAllAsync(CancellationToken cancellationToken)
    {
        // Diagnostics go first, and its size trim can spend many batch delays before the other two
        // logs are pruned.
        await ManageTenantDiagnosticsLogRetentionAsync(cancellationToken);

        var tSecurityRetentionDays = propertyService.Log_TenantSecurityChangeLog_RetentionDays;
        if (tSecurityRetentionDays > SecurityChangeLogMaxRetentionDays || tSecurityRetentionDays < 0)
        {
            tSecurityRetentionDays = SecurityChangeLogMaxRetentionDays;
        }

        // Checked between steps, so a cancellation during the diagnostics pass skips the remaining
        // logs.
        cancellationToken.ThrowIfCancellationRequested();
        await databaseLogRetentionRepository.TenantSecurityChangeLogRetentionAsync(tSecurityRetentionDays, cancellationToken);

        var signInRetentionDays = propertyService.Log_TenantSigninLog_RetentionDays;
        if (signInRetentionDays > SigninLogMaxRetentionDays || signInRetentionDays < 0)
        {
            signInRetentionDays = SigninLogMaxRetentionDays;
        }

        cancellationToken.ThrowIfCancellationRequested();
        await databaseLogRetentionRepository.TenantSigninLogRetentionAsync(signInRetentionDays, cancellationToken);
    }

    #endregion



    #region Private methods

    private async Task ManageTenantDiagnosticsLogRetentionAsync(CancellationToken cancellationToken)
    {
        var retentionDays = propertyService.Log_TenantDiagnosticsLog_RetentionDays;
        if (retentionDays > DiagnosticsLogMaxRetentionDays || retentionDays < 0)
        {
            retentionDays = DiagnosticsLogMaxRetentionDays;
        }

        await databaseLogRetentionRepository.TenantDiagnosticsLogRetentionByDaysAsync(retentionDays, cancellationToken);

        // Zero or negative turns size trimming off, leaving only the age-based pass above.
        double maxSizeMB = propertyService.Log_TenantDiagnosticsLog_RetentionSizeMB;
        if (maxSizeMB <= 0)
        {
            return;
        }

        var sizeInfo = Mappers.Common.DatabaseLogRetentionMapper.ToTableSizeInfoDTO(
            await databaseLogRetentionRepository.GetTenantDiagnosticsLogSizeAsync(cancellationToken));

        if (sizeInfo.TotalTableSizeInMB <= maxSizeMB)
        {
            return;
        }

        // Computed once from the starting figures. The loop stops starting new batches once this
        // many rows have been requested, although the last batch may go past it.
        var maxRowsToDelete = CalculateRowsToDelete(maxSizeMB, sizeInfo);
        int rowsDeleted = 0;

        logger.LogInformation("TenantDiagnosticsLog size is exceeded. Maximum size: {MaxSizeMB}MB, Current size: {CurrentSizeMB}MB, Rows to delete: {MaxRowsToDelete}", 
            maxSizeMB, sizeInfo.TotalTableSizeInMB, maxRowsToDelete);

        while (sizeInfo.TotalTableSizeInMB > maxSizeMB && rowsDeleted < maxRowsToDelete)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Recomputed from the latest measurement, so batches shrink as the table nears the
            // limit.
            var rowsToDelete = GetDeletionBatchCount(maxSizeMB, sizeInfo);
            if (rowsToDelete <= 0)
            {
                break;
            }

            await databaseLogRetentionRepository.TenantDiagnosticsLogRetentionByCountAsync(
                rowsToDelete, cancellationToken);

            rowsDeleted += rowsToDelete;
            await Task.Delay(TimeSpan.FromMilliseconds(BatchDeletePeriodMs), timeProvider, cancellationToken);

            var newSizeInfo = Mappers.Common.DatabaseLogRetentionMapper.ToTableSizeInfoDTO(
                await databaseLogRetentionRepository.GetTenantDiagnosticsLogSizeAsync(cancellationToken));

            // Check if size reduction has stalled
            if (newSizeInfo.TotalTableSizeInKB >= sizeInfo.TotalTableSizeInKB)
            {
                // A longer second wait gives the reported size another chance to drop. The run is
                // abandoned only if both size and row count still show no decrease.
                await Task.Delay(TimeSpan.FromMilliseconds(BatchDeletePeriodMs * 2), timeProvider, cancellationToken);

                newSizeInfo = Mappers.Common.DatabaseLogRetentionMapper.ToTableSizeInfoDTO(
                    await databaseLogRetentionRepository.GetTenantDiagnosticsLogSizeAsync(cancellationToken));

                if (newSizeInfo.TotalTableSizeInKB >= sizeInfo.TotalTableSizeInKB &&
                    newSizeInfo.RowCount >= sizeInfo.RowCount)
                {
                    logger.LogWarning("Failed to reduce TenantDiagnosticsLog size: " +
                        "{CurrentSizeMB}MB -> {NewSizeMB}MB", sizeInfo.TotalTableSizeInMB, newSizeInfo.TotalTableSizeInMB);
                    break;
                }
            }

            // The next pass compares against this measurement and sizes its batch from it.
            sizeInfo = newSizeInfo;
        }

        logger.LogInformation("TenantDiagnosticsLog size reduced. Rows deleted: {RowsDeleted}", rowsDeleted);
    }

    /// <summary>
    /// Example: a 2500-row excess becomes 2575 after the 3% increase and stays; 50 becomes 51 and
    /// is raised to 100; 20000 becomes 20600 and is capped at 10000. A zero result from
    /// CalculateRowsToDelete passes through as 0, which ends the loop.
    /// </summary>
    private static int GetDeletionBatchCount(double maxSizeMB, Models.Common.DatabaseLogRetention.TableSizeInfoDTO sizeInfo)
    {
        var result = CalculateRowsToDelete(maxSizeMB, sizeInfo);

        if (result <= 0)
        {
            return 0;
        }

        // Delete slightly larger batches for better progress towards desired size
        result = (int)(result * 1.03);

        // Ensure the batch size is within reasonable limits
        result = Math.Max(result, MinimumBatchDeleteSize);
        result = Math.Min(result, MaximumBatchDeleteSize);

        return result;
    }

    /// <summary>
    /// Average row size comes from the KB total divided by the row count; an empty table or zero
    /// size gives 0. Example: 2048 KB over 1000 rows is 2097.152 bytes per row. With 2.0 MB in use
    /// against a 1.5 MB limit, 524288 / 2097.152 = 250 rows, and Ceiling rounds any fraction up.
    /// </summary>
    private static int CalculateRowsToDelete(double maxSizeMB, Models.Common.DatabaseLogRetention.TableSizeInfoDTO sizeInfo)
    {
        var totalSizeInBytes = sizeInfo.TotalTableSizeInKB * 1024d;
        double avgRowSizeInBytes = sizeInfo.RowCount > 0 ? (totalSizeInBytes / sizeInfo.RowCount) : 0;

        if (avgRowSizeInBytes <= 0)
        {
            return 0;
        }

        var result = (int)Math.Ceiling((sizeInfo.TotalTableSizeInMB - maxSizeMB) * 1024 * 1024 / avgRowSizeInBytes);

        return result;
    }

    #endregion
}
