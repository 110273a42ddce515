/*
 * Contract for loading, evaluating and logging detections. Streams are parsed into DetectionInfo
 * or ScanInfo, evaluation and library upgrade run asynchronously and report a bool, and the
 * remaining members act on detections by int id.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IAssetLibService
    {
        /// <summary>
        /// isSwLibScan is optional and placed after the CancellationToken, so positional callers
        /// pass the token first and may omit the flag, which then defaults to false.
        /// </summary>
        DetectionInfo LoadDetection(Stream stream, int personId, ScanLoadSettings loadSettings, CancellationToken cancellationToken, bool isSwLibScan = false);
        Task<bool> EvalDetectionAsync(tblDetect detect, int personId, CancellationToken cancellationToken);
        Task<bool> UpgradeSwLibAsync(DateTime newSwLibDate, Stream cabStream, CancellationToken cancellationToken);
        /// <summary>
        /// nodeId is nullable here but required in StoreDetectionLogEntry.
        /// </summary>
        void AddMessageToLog(int detectId, int? nodeId, tString.Id stringId, int personId);
        ScanInfo LoadScanInfo(Stream stream);
        void RevertDetectCreatedDate(int detectId);
        tblDetect GetDetectById(int detectId);
        ComputerInfo GetActualComputerHostname(int computerNodeId);
        void DeleteDetectAction(int detectId);
        /// <summary>
        /// params string[] lets callers pass zero or more message parameters inline after personId.
        /// </summary>
        void StoreDetectionLogEntry(tString.Id message, int detectId, int nodeId, int personId, params string[] parameters);
        void PlanDetectionEvaluation(int detectId);
        void RecalculateScannerPropertyLockoutByClass(int scannerId, int classId, int lockingKindCode, string lockedKindCodes);
    }
}
