using Mimerex.Service.Mappers.Common;
using Mimerex.Service.Models.Common.DatabaseLogRetention;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services;

/// <summary>
/// Service for deleting rows from MimerexApi database to prevent its unlimited growth.
/// </summary>
public class DatabaseLogRetentionService : ServiceBase, IDatabaseLogRetentionService
{
    private readonly IDatabaseLogRetentionRepository databaseLogRetentionRepository;
    private readonly IPropertyService propertyService;
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// These caps apply when a configured value is too large or negative; zero is left unchanged.
    /// </summary>
    private const int DiagnosticsLogMaxRetentionDays = 720; // Maximum number of days for diagnostic data retention
    private const int SecurityChangeLogMaxRetentionDays = 3650; // Maximum number of days for security change data retention
    private const int SigninLogMaxRetentionDays = 180; // Maximum number of days for signin data retention

    private const int MinimumBatchDeleteSize = 100;
    private const int MaximumBatchDeleteSize = 10000;
    /// <summary>
    /// The pause between delete batches; the loop waits twice this long when a batch shows no
    /// effect.
    /// </summary>
    internal const int BatchDeletePeriodMs = 15000; // 15 seconds

    public DatabaseLogRetentionService(ILogger<DatabaseLogRetentionService> logger,
        IDatabaseLogRetentionRepository databaseLogRetentionRepository,
        IPropertyService propertyService, 
        TimeProvider? timeProvider = null
        ) : base(logger)
    {
        this.databaseLogRetentionRepository = databaseLogRetentionRepository;
        this.propertyService = propertyService;
        // TimeProvider can be injected so the delays are testable; it falls back to the system
        // clock.
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <summary>
    /// Starts log retention updates.
    /// </summary>
    public async Task RunAllAsync(CancellationToken cancellationToken)
    {
        // Diagnostics are handled first, and this call can wait a long time while it deletes in
        // batches.
        await ManageTenantDiagnosticsLogRetentionAsync(cancellationToken);
        
        // Regulations of internal security and personal data protection - if this is set very high, data will never be deleted
        int retentionDays = propertyService.Log_TenantSecurityChangeLog_RetentionDays;
        // Negative values mean the cap, not "keep nothing".
        if (retentionDays > SecurityChangeLogMaxRetentionDays || retentionDays < 0)
        {
            retentionDays = SecurityChangeLogMaxRetentionDays;
        }

        // Checked between tables so that cancellation skips the remaining deletions.
        cancellationToken.ThrowIfCancellationRequested();
        await databaseLogRetentionRepository.TenantSecurityChangeLogRetentionAsync(retentionDays, cancellationToken);

        int retentionDaysSignIn = propertyService.Log_TenantSigninLog_RetentionDays;
        // A sign-in log setting above 180 days is forced down to 180.
        if (retentionDaysSignIn > SigninLogMaxRetentionDays || retentionDaysSignIn < 0)
        {
            retentionDaysSignIn = SigninLogMaxRetentionDays;
        }

        cancellationToken.ThrowIfCancellationRequested();
        await databaseLogRetentionRepository.TenantSigninLogRetentionAsync(retentionDaysSignIn, cancellationToken);
    }


    /// <summary>
    /// Manages tenant diagnostics log retention.
    /// First, deletes records older than the retention days.
    /// Then, if the table size exceeds the max size, deletes records until the size is under the limit.
    /// </summary>
    private async Task ManageTenantDiagnosticsLogRetentionAsync(CancellationToken cancellationToken)
    {
        // Delete records older than retention days
        int retentionDays = propertyService.Log_TenantDiagnosticsLog_RetentionDays;
        if (retentionDays > DiagnosticsLogMaxRetentionDays || retentionDays < 0)
        {
            retentionDays = DiagnosticsLogMaxRetentionDays;
        }

        await databaseLogRetentionRepository.TenantDiagnosticsLogRetentionByDaysAsync(retentionDays, cancellationToken);
        
        // Reduce table size if needed - delete x old records until the size is under the limit
        double maxSizeMB = propertyService.Log_TenantDiagnosticsLog_RetentionSizeMB;
        // The size limit is checked only after the age-based delete has run, so it measures the
        // table after that trim.
        if (maxSizeMB <= 0)
        {
            return; // Size retention is disabled
        }
        TableSizeInfoDTO sizeInfo = DatabaseLogRetentionMapper.ToTableSizeInfoDTO(
            await databaseLogRetentionRepository.GetTenantDiagnosticsLogSizeAsync(cancellationToken));

        if (sizeInfo.TotalTableSizeInMB <= maxSizeMB)
        {
            return; // Table size is within limits
        }

        // Calculate maximum number of rows to remove to avoid infinite loop
        int maxRowsToDelete = CalculateRowsToDelete(maxSizeMB, sizeInfo);
        
        int rowsDeleted = 0;
        logger.LogInformation("TenantDiagnosticsLog size is exceeded. Maximum size: {MaxSizeMB}MB, Current size: {CurrentSizeMB}MB, Rows to delete: {MaxRowsToDelete}",
            maxSizeMB, sizeInfo.TotalTableSizeInMB, maxRowsToDelete);

        // The loop ends when the size falls under the limit, the row budget runs out, a batch
        // count is zero, or deletes show no effect.
        while (sizeInfo.TotalTableSizeInMB > maxSizeMB && rowsDeleted < maxRowsToDelete)
        {
            cancellationToken.ThrowIfCancellationRequested();

            int rowsToDelete = GetDeletionBatchCount(maxSizeMB, sizeInfo);
            if (rowsToDelete <= 0)
            {
                break;
            }

            await databaseLogRetentionRepository.TenantDiagnosticsLogRetentionByCountAsync(rowsToDelete, cancellationToken);
            // This counts requested rows; the number actually removed may be lower.
            rowsDeleted += rowsToDelete;

            // The pause gives the reported table size time to change before it is measured again.
            await Task.Delay(TimeSpan.FromMilliseconds(BatchDeletePeriodMs), timeProvider, cancellationToken);
            
            // Load new size to see the result
            TableSizeInfoDTO newSizeInfo = DatabaseLogRetentionMapper.ToTableSizeInfoDTO(
                await databaseLogRetentionRepository.GetTenantDiagnosticsLogSizeAsync(cancellationToken));

            // Some size reports may lag behind deletes, so an unchanged size triggers a longer
            // wait and a second reading.
            if (newSizeInfo.TotalTableSizeInKB >= sizeInfo.TotalTableSizeInKB)
            {
                // No result, wait thirty seconds
                await Task.Delay(TimeSpan.FromMilliseconds(BatchDeletePeriodMs * 2), timeProvider, cancellationToken);

                newSizeInfo = DatabaseLogRetentionMapper.ToTableSizeInfoDTO(
                    await databaseLogRetentionRepository.GetTenantDiagnosticsLogSizeAsync(cancellationToken));
                // The loop stops only if neither the size nor the row count has dropped, which
                // avoids deleting blind.
                if (newSizeInfo.TotalTableSizeInKB >= sizeInfo.TotalTableSizeInKB
                    && newSizeInfo.RowCount >= sizeInfo.RowCount)
                {
                    logger.LogWarning("Failed to reduce TenantDiagnosticsLog size: {CurrentSizeMB}MB -> {NewSizeMB}MB",
                        sizeInfo.TotalTableSizeInMB, newSizeInfo.TotalTableSizeInMB);
                    break;
                }
            }

            // Continue deleting
            sizeInfo = newSizeInfo;
        }

        logger.LogInformation("TenantDiagnosticsLog size reduced. Rows deleted: {RowsDeleted}", rowsDeleted);
    }

    /// <summary>
    /// Calculates the number of rows to delete based on the batch deletion size.
    /// </summary>
    private static int GetDeletionBatchCount(double maxSizeMB, TableSizeInfoDTO sizeInfo)
    {
        // Example: 10,400 rows needed becomes 10,712 after the 3% margin, then is capped to
        // 10,000; 50 rows needed becomes 51, then is raised to 100.
        int rowsToDelete = CalculateRowsToDelete(maxSizeMB, sizeInfo);
        if (rowsToDelete <= 0)
        {
            return 0;
        }

        // +3% to make sure the size is reduced
        rowsToDelete = (int)(rowsToDelete * 1.03);
        // Delete at least the minimum batch size
        rowsToDelete = Math.Max(rowsToDelete, MinimumBatchDeleteSize);
        // Limit the number of rows to delete at once (prevent locking the table)
        rowsToDelete = Math.Min(rowsToDelete, MaximumBatchDeleteSize); 
        
        return rowsToDelete;
    }

    /// <summary>
    /// Calculates the number of rows to delete to reduce the table size to the maximum size.
    /// </summary>
    private static int CalculateRowsToDelete(double maxSizeMB, TableSizeInfoDTO sizeInfo)
    {
        // Avoid division by zero when RowCount is 0
        double bytesPerRow = sizeInfo.RowCount > 0
            ? sizeInfo.TotalTableSizeInKB * 1024 / sizeInfo.RowCount
            : 0;
        if (bytesPerRow <= 0)
        {
            return 0; // Can't calculate rows to delete, table is probably empty or too small
        }
        // Example: 120 MB with 1,000,000 rows is about 125.8 bytes per row; the 20 MB excess over
        // a 100 MB limit is 20,971,520 bytes, or 166,667 rows after rounding up.
        int rowsToDelete = (int)Math.Ceiling((sizeInfo.TotalTableSizeInMB - maxSizeMB) * 1024 * 1024 / bytesPerRow);
        return rowsToDelete;
    }
}
