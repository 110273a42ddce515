/*
 * Data access for software detections: service settings, manual and evaluation requests, inserting
 * detections, their options and uninstall records, statistics and cleanup steps, and scan
 * profiles. Synchronous and asynchronous members are mixed, so callers must check each signature.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Repository.Interfaces
{
  public interface IDetectionRepository
  {
    MimerexServiceSettings GetMimerexServiceSettings();

    IEnumerable<int> GetManualDetectionIdList();

    bool ExistsAnyManualDetectEvaluateRequest();

    tblDetectAction GetAndLockOneFreeDetectIdForEval();

    void RemoveOldDetections(int detectId);

    Task<int> InsertDetection(tblDetect detection);

    Task InsertDetectionOpts(tblDetectOpts detectionOpts);

    Task<int> PlanAllNeededDetectionsAsync(int personId, CancellationToken cancellationToken);
    Task UpdateDetectStatusWithDateImportedValueAsync(int detectId, int detectStatusId, CancellationToken cancellationToken);
    Task UpdateStatisticsPartOneAsync(CancellationToken cancellationToken);
    Task UpdateStatisticsPartTwoAsync(CancellationToken cancellationToken);
    Task RemoveUnusedFilesAsync(CancellationToken cancellationToken);
    Task RemoveUnusedRegsAsync(CancellationToken cancellationToken);
    Task SetDiscontinuedProductStateAsync(int systemPersonId, CancellationToken cancellationToken);
    /// <summary>
    /// Nullable id result for a record with the same hash; unlike most asynchronous members here it
    /// takes no cancellation token.
    /// </summary>
    Task<int?> RecordWithThisHashAlreadyExists(byte[] hash);
    void InsertDetRegUninstall(DetRegUninstall dru);
    /// <summary>
    /// Returns long, unlike InsertDetection's int.
    /// </summary>
    long InsertRegUninstall(tblRegUninstall ru);

    /// <summary>
    /// Get detect profile for computer with specified NodeId or null if not exists
    /// </summary>
    Task<DetectProfile> GetComputerScanProfileAsync(int nodeId);
  }
}
