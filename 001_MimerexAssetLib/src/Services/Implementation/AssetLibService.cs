/*
 * Entry points for importing detection results and software-library updates that arrive as cabinet
 * archives. Each load method extracts the archive into an in-memory stream, hands it to a new
 * XmlDetection and returns the load status with the resulting detection id. EvalDetection takes a
 * detection id, such as one returned by the load methods, rebuilds the hardware tree and, for
 * detections of kind 2, evaluates software. UpgradeSwLibAsync extracts into an ArchiveStream so
 * SwLibrary can read the binary library format. The injected repositories and activation service
 * are passed through to these worker objects.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Asset.Lib.Models.Detection;
using Mimerex.Asset.Lib.Models.SwLibrary;
using Mimerex.Asset.Lib.Repository;
using Mimerex.API.Utils;
using Microsoft.Extensions.Logging;
using ICabinetService = Mimerex.API.AM.Service.Interfaces.ICabinetService;
using ISwLibRepository = Mimerex.API.AM.Repository.Interfaces.ISwLibRepository;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;
using ILicenseRepository = Mimerex.Asset.Lib.Repository.ILicenseRepository;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Asset.Lib.Services.Implementation
{
  public class AssetLibService : ServiceBase, IAssetLibService
  {
    private readonly IDetectionRepository detectionRepository;
    private readonly ISwLibRepository swLibRepository;
    private readonly ILicenseRepository licenseRepository;
    private readonly IActivationService activationService;
    private readonly ICabinetService cabinetService;

    public AssetLibService(
      ILogger<AssetLibService> logger,
      IDetectionRepository detectionRepository,
      ISwLibRepository swLibRepository,
      ILicenseRepository licenseRepository,
      IActivationService activationService,
      ICabinetService cabinetService
    ) : base(logger)
    {
      this.detectionRepository = detectionRepository;
      this.swLibRepository = swLibRepository;
      this.licenseRepository = licenseRepository;
      this.activationService = activationService;
      this.cabinetService = cabinetService;
    }

    public DetectionInfo LoadDetection(Stream cabStream, int personId, CancellationToken cancellationToken)
    {
      using MemoryStream uncompressedStream = new();

      cabinetService.ExtractData(uncompressedStream, cabStream); //not async only memory
      // A new XmlDetection is built per call, so its DetectId belongs to this import only.
      XmlDetection detection = new(logger, detectionRepository, activationService, personId);

      // Status is assigned before DetectId in the initializer, so Load runs first and DetectId is
      // read after loading; swapping the two would read DetectId before anything was loaded.
      return new DetectionInfo()
      {
        Status = detection.Load(uncompressedStream, cancellationToken),
        DetectId = detection.DetectId
      };
    }

    public DetectionInfo LoadDetectionSwLib(Stream cabStream, int personId, CancellationToken cancellationToken)
    {
      using MemoryStream uncompressedStream = new();

      cabinetService.ExtractData(uncompressedStream, cabStream); //not async only memory
      // The only difference from LoadDetection is the extra "SWLIBCOMPUTER" argument handed to
      // XmlDetection.
      XmlDetection detection = new(logger, detectionRepository, activationService, personId, "SWLIBCOMPUTER");

      return new DetectionInfo() 
      { 
        Status = detection.Load(uncompressedStream, cancellationToken), 
        DetectId = detection.DetectId 
      };
    }

    public void EvalDetection(int detectId, int personId, CancellationToken cancellationToken)
    {
      var detecInfo = detectionRepository.GetDetectById(detectId);
      var hw = new HwData(detectionRepository, activationService, detecInfo, personId);
      // If the hardware tree update reports failure, both software evaluation and removal of old
      // detections are skipped.
      if (!hw.UpdateTreeByDetect())      
        return;
      // Software is evaluated only when lintDetectKindId is 2; other kinds stop after the hardware
      // update.
      if (detecInfo.lintDetectKindId == 2)      
        SwData.EvaluateSoftware(detectionRepository, licenseRepository, detecInfo, personId, cancellationToken);
      
      // Old detections are removed last, and only when the setting is enabled, so the current
      // detection is fully evaluated first.
      if (detectionRepository.IsRemoveOldDetectSettingsEnabled())
        detectionRepository.RemoveOldDetections(detectId);
    }

    public async Task<bool> UpgradeSwLibAsync(DateTime newSwLibDate, Stream cabStream, CancellationToken cancellationToken)
    {
      using var uncompressedStream = new ArchiveStream();
      cabinetService.ExtractData(uncompressedStream, cabStream); //not async only memory        

      // Cancellation is checked once, after extraction; false means the library was not upgraded.
      if (cancellationToken.IsCancellationRequested)
        return false;

      // Rewinds to the start so SwLibrary reads from the first byte, not from wherever extraction
      // left the position.
      uncompressedStream.Position = 0;
      SwLibrary lib = new(uncompressedStream, swLibRepository);
      await lib.UpgradeAsync(newSwLibDate, cancellationToken);
      // True is returned once UpgradeAsync completes; cancellation during the upgrade itself is
      // left to UpgradeAsync.
      return true;
    }

    public void AddMessageToLog(int detectId, int? nodeId, tString.Id stringId, int personId)
    {
      // The message is logged with no format arguments, so an empty array is passed.
      DetectLog.Add(detectionRepository, stringId, detectId, nodeId, personId, Array.Empty<string>());
    }
  }
}
