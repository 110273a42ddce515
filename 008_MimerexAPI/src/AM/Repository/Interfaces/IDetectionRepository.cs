/*
 * Declares the data access for computer scans (detections): creating, updating and undoing detect
 * records; storing what a scan collected (WBEM objects and their relations, event logs, OS info,
 * registry uninstall entries and values, files with version and string info); evaluating software
 * scans; and managing computer objects, scan profiles and logs. Most methods are keyed by an int
 * computer or node id, a detect id or a person id. Unqualified Kind is the nested Detection.Kind
 * brought in by the using static directive, while log kinds are written as Model.Log.Kind. Each
 * sync member stays sync, and each async member takes a CancellationToken.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Model.Detection.Software;
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.AM.Model.Detection.Detection;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IDetectionRepository
{
    void SetDetectionProfileToDefault(int objectId);
    /// <summary>
    /// Batch counterpart of SetDetectionProfileToDefault; the token is optional, so callers may
    /// omit it.
    /// </summary>
    Task SetDetectionProfilesToDefaultAsync(IEnumerable<int> objectIds, CancellationToken cancellationToken = default);
    int GetActualComputerCount();
    ComputerInfo GetComputerInfoByObjectId(int objectId);
    /// <summary>
    /// Takes the licensed computer limit and returns one computer node id as a plain int, with no
    /// nullable result for the case where nothing is over the limit.
    /// </summary>
    int GetFirstOverLicComputerNodeId(int maxLicenseComputerCount);
    int GetOrCreateAutoloadFolder();
    ComputerInfo CreateSimpleComputer(int classId, int parentNodeId, string hostname, int personId);
    bool IsRemoveOldDetectSettingsEnabled();
    /// <summary>
    /// Returns a non-nullable DateTime, unlike LastSWScan, whose DateTime? result can be empty.
    /// </summary>
    DateTime LastComputerDetectDate(int computerNodeId, Kind kind);
    tblDetect GetOldestExistingUnfinishedDetect(int computerNodeId, Kind kind);
    /// <summary>
    /// Returns the new detect id as an int; the async batch variant below returns no ids and takes
    /// a profile id in place of a detect kind id.
    /// </summary>
    int CreateNewManualDetect(int computerId, int detectKindId, DateTime createdDate, int personId, bool isManualRq);
    Task CreateNewManualDetectRequestsAsync(int personId, IEnumerable<int> computerNodes, int profileId, CancellationToken cancellation);
    Task<int> GetScanProfileIdAsync(int nodeId, CancellationToken cancellationToken);
    /// <summary>
    /// sourceMethod is the Detection.Method enum, not a string.
    /// </summary>
    void UpdateDetect(int detectId, Method sourceMethod, DateTime createdDate);
    /// <summary>
    /// status is optional and defaults to null, so a caller may pass only the scan id and imported
    /// date.
    /// </summary>
    void UpdateImportedDateAndStatusOnScan(int scanId, DateTime importedDate, Status? status = null);
    int StoreMessage(int detectId, DateTime createdDate, int logKind, string logMessage, int personId);
    void UndoLoadDetection(int detectId);
    /// <summary>
    /// Returns a long key, as do StoreDetectEventLog and the Insert methods for registry uninstall
    /// entries and files, while relation and detail inserts return nothing.
    /// </summary>
    long StoreWbemObject(tblWbemObject wbemObject);
    void StoreWbemObjectRelation(tblWbemObjectRel woObjectRel);
    void UpdateWbemObjectDescriptions(int detectId);
    long StoreDetectEventLog(DetectEventLog detectEventLog);
    void StoreOsInfo(tblOsVersionInfo os);
    /// <summary>
    /// Takes a batch of byte-array hashes and returns matching entities as HashCheckEntity items;
    /// GetFileEntitiesByHashes does the same for files.
    /// </summary>
    List<HashCheckEntity> GetRegUninstallEntitiesByHashes(List<byte[]> hashes);
    void InsertDetRegUninstall(DetRegUninstall dru);
    long InsertRegUninstall(tblRegUninstall ru);
    void InsertRegValue(tblRegValue rv);
    List<HashCheckEntity> GetFileEntitiesByHashes(List<byte[]> hashes);
    long InsertFile(tblFile f);
    void InsertFileVerInfo(tblFileVerInfo fvi);
    void InsertFileStringInfo(tblFileStringInfo fsi);
    void InsertDetFile(tblDetFile df);
    void PlanDetectionEvaluation(int detectId);
    void GenerateIdSeqValuesInSubtreeExcludingHostname(int setId, int personId);
    /// <summary>
    /// detectId, nodeId and detectKind are nullable, so an entry need not name a detect, node or
    /// kind; parameters is a string array passed with the string id.
    /// </summary>
    void AddLogEntry(int stringId, int? detectId, int? nodeId, Kind? detectKind, Model.Log.Kind logKind, int personId, string[] parameters);
    bool UpdateLogStatus(int detectId, int logKindId, int personId, int stringId);
    void UpdateDetectStatus(int detectId, int detectStatusId);
    tblDetect GetDetectById(int detectId);
    void DeleteDetectAction(int detectId);
    ComputerInfo GetActualComputerHostname(int computerNodeId);
    ComputerInfo GetDetectHostname(int detectId);
    void WbemObjectProcessSetVirtual(int detectId);
    void WbemObjectProcessClearProp(int detectId);
    /// <summary>
    /// Returns an untyped DataTable built from a list of node ids and the CompareProperty items to
    /// compare.
    /// </summary>
    DataTable GetCompareNodesData(List<int> nodes, List<CompareProperty> properties);
    DataTable GetComputerWmiCompareData(int detectId);
    /// <summary>
    /// Returns a CompareProperty for one node, so its results fit the properties list of
    /// GetCompareNodesData.
    /// </summary>
    CompareProperty LoadObjectProperty(int nodeId, Model.Kind.KindCode kindCode, string columnName);
    void MoveObjectToRecycleBin(int nodeId, int personId);
    tblDetectOpts GetDetectOptsById(int detectId);
    /// <summary>
    /// Nullable result, so callers must handle a computer with no set node id.
    /// </summary>
    int? GetComputerSetNodeId(int computerNodeId);
    bool TemplateSetContainsClass(int computerNodeId, int classId);
    int CreateNewObject(int classId, int parentNodeId, int personId);
    void RemoveOldDetections(int detectId);
    List<int> GetChildNodesByClass(int parentNodeId, int classId);
    void CalcNodeNamesInComputerOrSetSubtree(int computerNodeId);
    bool ExistsAnySwChangesTreeVsDetect(int detectId);
    bool IsLastSwDetect(int detectId, int computerNodeId);
    void UpdateInstHist_InsertUninstall(int detectId);
    void UpdateInstHist_Update(int detectId);
    void SetDetectUpdatedDateToActualDate(int detectId);
    void RevertDetectCreatedDate(int detectId);
    bool HasHWData(int detectId);
    ComputerInfo FindAnotherComputerByBiosSn(int detectId);
    int SetScanProfile(int objectId, int profileId);
    void LogScanProfileChange(int objectId, int oldProfileId, int newProfileId, int personId);
    Task PlanScansForComputer(int nodeId, CancellationToken cancellationToken);
    DateTime? LastSWScan(int computerId);
    /// <summary>
    /// lockedKindCodes is a single string, not a collection, alongside an int locking kind code.
    /// </summary>
    void RecalculateScannerPropertyLockoutByClass(int scannerId, int classId, int lockingKindCode, string lockedKindCodes);
    List<RegImage> GetRegistryImages();
    List<SwEvalDataReg> GetScanRegsForEval(int detectId);
    List<FileImage> GetFileImages();
    List<SwEvalDataFile> GetScanFilesForEval(int detectId);
    /// <summary>
    /// Takes an int-to-int map for one detect id, the same id that GetScanRegsForEval takes;
    /// UpdateSwScanEvalFiles does the same for files.
    /// </summary>
    void UpdateSwScanEvalRegs(int detectId, Dictionary<int, int> regEvalMap);
    void UpdateSwScanEvalFiles(int detectId, Dictionary<int, int> fileEvalMap);
    string CheckClassKindAndInsertAndGetDateTime(int nodeId);
    Task<int> GetPreviousDetectIdAsync(int computerNodeId, int currentDetectId, int detectKindId, CancellationToken cancellationToken);
    Task<string> GetDefaultDetectionMethodNameAsync(Kind kind, CancellationToken cancellationToken);
    Task<bool> IsDetectionMethodEnabledAsync(Kind kind, CancellationToken cancellationToken);
    Task<IEnumerable<tblWbemObject>> GetActiveMonitorsWbemDataByScanIdAsync(int scanId, CancellationToken cancellationToken = default);
    Task UpdateWbemObjectPropertyAsync(int wbemObjectId, string propertyName, string propertyValue, CancellationToken cancellationToken = default);
}
