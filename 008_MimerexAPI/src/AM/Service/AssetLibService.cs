/*
 * Reads uploaded scan data, evaluates stored detections, upgrades the software library and passes
 * detection bookkeeping calls through to the detection repository. LoadDetection and LoadScanInfo
 * first check whether the stream is a cabinet archive. If it is, they extract it to an in-memory
 * buffer on Windows and parse it as XML; otherwise they parse the stream as JSON. Parse failures
 * come back as status values on the result object instead of exceptions. EvalDetectionAsync
 * updates the hardware tree and then runs steps chosen by detection kind, deleting the pending
 * action once they finish. The class holds no mutable state of its own: every field is an injected
 * dependency set once in the constructor.
 */
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.Context.DB;
using static Mimerex.API.AM.Model.Detection.ScanInfo;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;

namespace Mimerex.API.AM.Service;

internal class AssetLibService : ServiceBase, IAssetLibService
{
  private readonly IDbContext dbContext;
  private readonly IDetectionRepository detectionRepository;
  private readonly ISwLibRepository swLibRepository;
  private readonly ILicenseRepository licenseRepository;
  private readonly IActivationKeyService activationKeyService;
  private readonly ICabinetService cabinetService;
  private readonly IObjectPropertyRepository objectPropertyRepository;
  private readonly IComputerService computerService;
  private readonly ITenantLogService tenantLogService;
  private readonly IWebhookService webhookService;
  private readonly IPropertyRepository propertyRepository;
  private readonly ISwEvaluatorService swEvaluatorService;
  private readonly IAutomaticMonitorCreationService automaticMonitorCreationService;
  private readonly IScanService scanService;

  public AssetLibService(
    IDbContext dbContext,
    IDetectionRepository detectionRepository,
    ISwLibRepository swLibRepository,
    ILicenseRepository licenseRepository,
    IActivationKeyService activationKeyService,
    ICabinetService cabinetService,
    IObjectPropertyRepository objectPropertyRepository,
    IComputerService computerService,
    ITenantLogService tenantLogService,
    IWebhookService webhookService,
    IPropertyRepository propertyRepository,
    ISwEvaluatorService swEvaluatorService,
    IAutomaticMonitorCreationService automaticMonitorCreationService,
    IScanService scanService)
  {
    this.dbContext = dbContext;
    this.detectionRepository = detectionRepository;
    this.swLibRepository = swLibRepository;
    this.licenseRepository = licenseRepository;
    this.activationKeyService = activationKeyService;
    this.cabinetService = cabinetService;
    this.objectPropertyRepository = objectPropertyRepository;
    this.computerService = computerService;
    this.tenantLogService = tenantLogService;
    this.webhookService = webhookService;
    this.propertyRepository = propertyRepository;
    this.swEvaluatorService = swEvaluatorService;
    this.automaticMonitorCreationService = automaticMonitorCreationService;
    this.scanService = scanService;
  }

  /// <summary>
  /// Cab input is unpacked to XML and needs Windows; any other input is read as JSON.
  /// </summary>
  public Model.Detection.DetectionInfo LoadDetection(Stream stream, int personId, Model.Detection.ScanLoadSettings loadSettings, CancellationToken cancellationToken, bool isSwLibScan = false)
  {
    // A new processor is built on every call and carries the caller's personId and the isSwLibScan
    // flag into the XML or JSON loading. It is created before the format check, so it also exists
    // on the early non-Windows return.
    var scanProcessor = new Model.Detection.ScanProcessor(Log, dbContext, detectionRepository, activationKeyService, computerService, objectPropertyRepository, tenantLogService, webhookService, propertyRepository, scanService, personId, isSwLibScan);

    Model.Detection.DetectionInfo detectInfo;

    if (cabinetService.IsCabFormat(stream))
    {
      // Cab extraction is only available on Windows; other platforms get a status result instead
      // of an exception.
      if (!OperatingSystem.IsWindows())
        return new Model.Detection.DetectionInfo(Model.Detection.LoadDetectionStatus.CabNotSupportedOnThisPlatform);

      // The extracted XML lives only in this memory buffer, which is disposed when the method
      // returns.
      using var xmlStream = new MemoryStream();
      cabinetService.ExtractData(xmlStream, stream);
      detectInfo = scanProcessor.LoadXml(xmlStream, loadSettings, cancellationToken);
    }
    else
    {
      // Only JsonDecompressOperationFailed becomes a status result. Any other exception from
      // LoadJson propagates to the caller, and so does any exception from the cab branch above.
      try
      {
        detectInfo = scanProcessor.LoadJson(stream, loadSettings, cancellationToken);
      }
      catch (JsonDecompressOperationFailed)
      {
        detectInfo = new Model.Detection.DetectionInfo(Model.Detection.LoadDetectionStatus.ErrorExtractingJson);
      }
    }

    return detectInfo;
  }

  /// <summary>
  /// Returns true when the detection counts as handled, including the early tree-failure case.
  /// Returns false when any step throws, and then the pending action is left in place for a later
  /// attempt.
  /// </summary>
  public async Task<bool> EvalDetectionAsync(tblDetect detect, int personId, CancellationToken cancellationToken)
  {
    try
    {
      // The hardware data is built around this one detection and person, and it applies its
      // changes through the repositories and computer service passed in.
      var hwData = new Model.Detection.HwData(detectionRepository, objectPropertyRepository, computerService, detect, personId);

      // If the tree update reports failure, the pending action is still deleted and the call
      // counts as handled, so it is not retried.
      if (!hwData.UpdateTreeByDetect())
      {
        detectionRepository.DeleteDetectAction(detect.intDetectId);
        return true;
      }

      // Kind 1 triggers automatic monitor creation; its failure is only logged so the rest of the
      // evaluation still runs.
      if (detect.lintDetectKindId == 1)
      {
        try
        {
          await automaticMonitorCreationService.EvaluateScanAsync(detect, cancellationToken);
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error evaluating scan ID {DetectId}", detect.intDetectId);
        }
      }

      // Kind 2 runs the software evaluation and then updates the software registry.
      if (detect.lintDetectKindId == 2)
      {
        // The software evaluation call returns before the registry update starts, so the registry
        // step always follows it. An exception from either call skips the action deletion and
        // makes the method return false.
        swEvaluatorService.EvaluateThreaded(detect.intDetectId, cancellationToken);
        Model.Detection.Software.SwData.UpdateRegistry(detectionRepository, licenseRepository, detect, personId);
      }

      // The pending action is removed only after all evaluation steps have succeeded.
      detectionRepository.DeleteDetectAction(detect.intDetectId);

      if (detectionRepository.IsRemoveOldDetectSettingsEnabled())
      {
        // Old detections are pruned only when the setting is enabled, and only after the current
        // detection is processed.
        detectionRepository.RemoveOldDetections(detect.intDetectId);
      }

      return true;
    }
    catch
    {
      // This catch takes every exception, including cancellation thrown by the monitor step's
      // awaited call or the later steps, and reports it only through the false result.
      return false;
    }
  }

  /// <summary>
  /// Returns true once UpgradeAsync completes. Exceptions from the upgrade, including any
  /// cancellation it raises mid-way, propagate instead of producing false.
  /// </summary>
  public async Task<bool> UpgradeSwLibAsync(DateTime newSwLibDate, Stream stream, CancellationToken cancellationToken)
  {
    // An already cancelled token returns false without touching the library.
    if (cancellationToken.IsCancellationRequested)
      return false;

    var swLib = new Model.SwLibrary.SwLibrary(swLibRepository);
    await swLib.UpgradeAsync(stream, newSwLibDate, cancellationToken);
    return true;
  }

  public void AddMessageToLog(int detectId, int? nodeId, tString.Id stringId, int personId)
  {
    // The node id may be null here, and no message parameters are stored, unlike
    // StoreDetectionLogEntry.
    Model.Detection.DetectLog.Add(detectionRepository, stringId, detectId, nodeId, personId);
  }

  public Model.Detection.ScanInfo LoadScanInfo(Stream stream)
  {
    // The format check matches LoadDetection. Here, though, any exception in either branch maps to
    // DataCorrupted, so this method never throws for unreadable input.
    if (cabinetService.IsCabFormat(stream))
    {
      if (!OperatingSystem.IsWindows())
        return new Model.Detection.ScanInfo { Status = LoadStatus.CabNotSupportedOnThisPlatform };

      try
      {
        using var xmlStream = new MemoryStream();
        cabinetService.ExtractData(xmlStream, stream);
        // The buffer is rewound after extraction so it is read from its start.
        xmlStream.Position = 0;
        // The stream is parsed as XML with no target model, and the two flags are passed as given.
        return Model.Detection.ScanXmlModel.LoadInfo(xmlStream, null, true, false);
      }
      catch (Exception)
      {
        return new Model.Detection.ScanInfo { Status = LoadStatus.DataCorrupted };
      }
    }

    try
    {
      // The JSON helper reads the stream as passed in. The stream's position is not changed by
      // this method.
      return Model.Detection.ScanJsonHelper.LoadInfo(stream);
    }
    catch (Exception)
    {
      return new Model.Detection.ScanInfo { Status = LoadStatus.DataCorrupted };
    }
  }

  public void RevertDetectCreatedDate(int detectId)
  {
    // Each pass-through method below writes its arguments to the trace log and then hands the call
    // to the repository unchanged.
    Log.Trace("{DetectId}", detectId);
    detectionRepository.RevertDetectCreatedDate(detectId);
  }

  public tblDetect GetDetectById(int detectId)
  {
    Log.Trace("{DetectId}", detectId);
    return detectionRepository.GetDetectById(detectId);
  }

  public Model.Detection.ComputerInfo GetActualComputerHostname(int computerNodeId)
  {
    Log.Trace("{ComputerNodeId}", computerNodeId);
    return detectionRepository.GetActualComputerHostname(computerNodeId);
  }

  public void DeleteDetectAction(int detectId)
  {
    Log.Trace("{DetectId}", detectId);
    detectionRepository.DeleteDetectAction(detectId);
  }

  public void StoreDetectionLogEntry(Common.Model.Database.tString.Id message, int detectId, int nodeId, int personId, params string[] parameters)
  {
    // The message id is cast to int so the log records its numeric value. The extra parameters go
    // only to the stored entry and not to the trace line.
    Log.Trace("{Message} {DetectId} {NodeId} {PersonId}", (int)message, detectId, nodeId, personId);
    Model.Detection.DetectLog.Add(detectionRepository, message, detectId, nodeId, personId, parameters);
  }

  public void PlanDetectionEvaluation(int detectId)
  {
    Log.Trace("{DetectId}", detectId);
    detectionRepository.PlanDetectionEvaluation(detectId);
  }

  public void RecalculateScannerPropertyLockoutByClass(int scannerId, int classId, int lockingKindCode, string lockedKindCodes)
  {
    Log.Trace("{ScannerId} {ClassId} {LockingKindCode} {LockedKindCodes}", scannerId, classId, lockingKindCode, lockedKindCodes);
    // The locked kind codes are passed on as one string, without parsing here.
    detectionRepository.RecalculateScannerPropertyLockoutByClass(scannerId, classId, lockingKindCode, lockedKindCodes);
  }
}
