/*
 * Detection and software-library operations: loading a detection from a stream, evaluating a
 * stored detection, and upgrading the library from a stream with its new date. It also logs
 * messages against a detection, reverts a detection's created date and clears cached evaluator
 * images.
 */
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;
using System.IO;

namespace Mimerex.Service.Services;

public interface IAssetLibService
{
  DetectionInfo LoadDetection(Stream stream, int personId, ScanLoadSettings loadSettings, CancellationToken cancellationToken);
  void EvalDetection(tblDetect detect, int personId, CancellationToken cancellationToken);
  Task<bool> UpgradeSwLibAsync(DateTime newSwLibDate, Stream stream, CancellationToken cancellationToken);
  void AddMessageToLog(int detectId, int? nodeId, tString.Id stringId, int personId);
  void RevertDetectCreatedDate(int detectId);
  void ClearSwEvaluatorCachedImages();
}
