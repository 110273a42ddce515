/*
 * Declares the database maintenance jobs: index rebuilds, statistics updates, search-log cleanup,
 * the many Am-prefixed jobs, localization cache rebuild, role-person reseeding and custom column
 * recalculation. Most jobs appear twice, as a cancellable asynchronous method and as a synchronous
 * one. Index rebuild, statistics update, search-log deletion, perf-data purge and person-manager
 * recomputation exist only asynchronously. GetLastDayGenerated and InsertDay exist only
 * synchronously.
 */
using Mimerex.API.Common.Repository;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IDbMaintenanceRepository
{
    Task RebuildIndexesAsync(CancellationToken cancellationToken);
    Task UpdateStatisticsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Takes the age threshold as a whole number of days next to the token.
    /// </summary>
    Task DeleteSearchLogAsync(int olderThanDays, CancellationToken cancellationToken);
    /// <summary>
    /// This is the only job without a cancellation token, so a caller cannot stop it once it has
    /// started.
    /// </summary>
    Task PurgePerfDataAsync();
    Task AmRebuildNodeParentAsync(CancellationToken cancellationToken);
    Task AmCalcNodeNameAsync(CancellationToken cancellationToken);
    Task AmRefreshInstTrialAsync(CancellationToken cancellationToken);
    Task AmRefreshLicProductCoverageAsync(CancellationToken cancellationToken);
    Task AmRemoveDuplicateInstHistAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Returns a count instead of changing data; the synchronous form below returns the same
    /// integer type.
    /// </summary>
    Task<int> AmDuplicateInstHistCountAsync(CancellationToken cancellationToken);
    Task AmRemoveEmptyLicItemsAsync(CancellationToken cancellationToken);
    Task AmRemoveLicItemDupesAsync(CancellationToken cancellationToken);
    Task AmRemoveSurplusLicItemsAsync(CancellationToken cancellationToken);
    Task AmRepairDetectOptsAsync(CancellationToken cancellationToken);
    Task AmUpdateNodeCachedColsAsync(CancellationToken cancellationToken);
    Task AmUpdateNodePathAsync(CancellationToken cancellationToken);
    Task AmUpdatePropCacheAllAsync(CancellationToken cancellationToken);
    Task RebuildLocalizationCacheAsync(CancellationToken cancellationToken);
    Task ReseedRolePersonAsync(CancellationToken cancellationToken);
    Task RecalcCustColInformationAsync(CancellationToken cancellationToken);
    Task AmRecalculatePropValuesCheckAsync(CancellationToken cancellationToken);
    Task AmUpdateNodeSearchAsync(CancellationToken cancellationToken);
    Task RecomputePersonManagerAsync(CancellationToken cancellationToken);
    void AmRefreshLicProductCoverage();
    void RebuildLocalizationCache();
    void AmCalcNodeName();
    void AmUpdatePropCacheAll();
    void AmRebuildNodeParent();
    void AmRefreshInstTrial();
    void AmRemoveDuplicateInstHist();
    int AmDuplicateInstHistCount();
    void AmRemoveEmptyLicItems();
    void AmRemoveLicItemDupes();
    void AmRemoveSurplusLicItems();
    void AmRepairDetectOpts();
    void AmUpdateNodeCachedCols();
    void AmUpdateNodePath();
    void ReseedRolePerson();
    /// <summary>
    /// Returns a nullable DateTime, so callers must handle the case where no value comes back.
    /// </summary>
    DateTime? GetLastDayGenerated();
    void InsertDay(DateTime dateToInsert);
    void RecalcCustColInformation();
    void AmRecalculatePropValuesCheck();
    void AmUpdateNodeSearch();
}
