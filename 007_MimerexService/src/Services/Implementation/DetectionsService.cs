using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.Global;
using Mimerex.Service.Providers;
using Mimerex.Service.Providers.Detection;
using Mimerex.Service.Repository;
using Mimerex.Service.Static;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TblDetect = Mimerex.API.Common.Model.Database.tblDetect;

namespace Mimerex.Service.Services.Implementation;

internal class DetectionsService : ServiceBase, IDetectionsService
{
    private const int MaxProcessedDetectionsAtOnce = 5;
    private const int MaxScheduledEvalDetectAtOnce = 100;

    private readonly IDetectionRepository detectionRepository;
    private readonly IDetectionsLoaderProvider detectionsLoaderProvider;
    private readonly IPersonService personService;
    private readonly IDateTimeProvider dateTimeProvider;
    private readonly IAssetLibService assetLibService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IActivationKeyService activationService;

    public DetectionsService(
        ILogger<DetectionsService> logger,
        IDetectionRepository detectionRepository,
        IDetectionsLoaderProvider detectionsLoaderProvider,
        IPersonService personService,
        IDateTimeProvider dateTimeProvider,
        IAssetLibService assetLibService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IActivationKeyService activationService) : base(logger)
    {
        this.detectionRepository = detectionRepository;
        this.detectionsLoaderProvider = detectionsLoaderProvider;
        this.personService = personService;
        this.dateTimeProvider = dateTimeProvider;
        this.assetLibService = assetLibService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.activationService = activationService;
    }

    #region Load detections

    /// <summary>
    /// Main method for loading scans (both manual and scheduled). 
    /// Loads data from database, retrieves scan from local directory 
    /// and handles it wisely (if everything passes without any issues, deletes scan from directory, updates scan state).
    /// Loading sattus you can see in LoadDetectionStatus enum.
    /// If anything bad happens during scan load, logs that issue to tenant database and modifies state of the scan. 
    /// </summary>
    public void LoadDetections(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        try
        {
            var asSettings = detectionRepository.GetMimerexServiceSettings();
            // No settings, or auto-load off, skips both the manual and the scheduled load.
            if (asSettings == null || !asSettings.AutoLoadActive)
            {
                return;
            }

            var detectionsLoader = detectionsLoaderProvider.GetLoader(asSettings);

            // Manual requests load first so they are not delayed by the scheduled batch, which
            // also honours the evaluation window.
            LoadManualDetections(detectionsLoader, asSettings, cancellationToken);

            LoadScheduledDetections(detectionsLoader, asSettings, cancellationToken);
        }
        catch (Exception ex)
        {
            // All errors, including the exception for missing schedule settings, end here, so one
            // run's failure does not reach the host.
            tenantDiagnosticsLogService.GetDiagnosticsLogger()!
                .Error(ex, "The scan load ended with an unexpected error: {Message}", ex.Message);
        }
    }
    /// <summary>
    /// Gets ID's for manual scans, who are not processed yet and tries to load them. More below.
    /// </summary>
    private void LoadManualDetections(IDetectionsLoader detectionsLoader, MimerexServiceSettings asSettings, CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        var detectIds = detectionRepository.GetManualDetectionIdList();
        foreach (var detectId in detectIds)
        {
            // Cancellation between scans ends the whole load; LoadDetections has no handler for
            // OperationCanceledException, so it goes to the general catch there.
            cancellationToken.ThrowIfCancellationRequested();

            detectionsLoader.LoadSpecificDetection(detectId, LoadDetectionFromStream, asSettings, cancellationToken);
        }
    }
    /// <summary>
    /// Loads all new scans from agent FTP that were created within out of out of MIMEREX Service evaluation schedule.
    /// </summary>
    private void LoadScheduledDetections(IDetectionsLoader detectionsLoader, MimerexServiceSettings asSettings, CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        // Scheduled scans are loaded only inside the evaluation window. Manual ones above load
        // regardless.
        if (IsOutOfEvalSchedule(asSettings)) return;

        // At most 5 scans are passed to the loader per call.
        detectionsLoader.LoadDetections(LoadDetectionFromStream, MaxProcessedDetectionsAtOnce, asSettings, cancellationToken);
    }
    /// <summary>
    /// Calls AssetLibService, which manages loading of detections. 
    /// Handles exit status of LoadDetection method and proceeds in appropriate manner.
    /// </summary>
    private bool LoadDetectionFromStream(Stream stream, string? detectionName, int? manualRequestId, CancellationToken cancellationToken)
    {
        logger.LogTrace("{DetectionName}", detectionName);

        try
        {
            var settings = new ScanLoadSettings
            {
                CreateNewComputer = true,
                EvaluateImmediatelly = false,
                ParentNodeId = null,
                ScanName = detectionName
            };
            // All loaded scans are attributed to the system person.
            var systemPersonId = personService.GetSystem().iPersonId;

            DetectionInfo detectionInfo = assetLibService.LoadDetection(stream, systemPersonId, settings, cancellationToken);
            switch (detectionInfo.Status)
            {
                // True means the scan was handled, including the skipped cases Old and
                // InDisabledFolder. False marks a failed load for the loader.
                case LoadDetectionStatus.Ok:
                    return true;

                case LoadDetectionStatus.Old:
                    logger.LogInformation("Old scan '{DetectionName}' was skipped.", detectionName);
                    return true;

                case LoadDetectionStatus.InDisabledFolder:
                    logger.LogInformation("Scan file '{DetectionName}' has not been loaded, because the computer is in Discarded assets folder or Recycle bin.", detectionName);
                    return true;

                case LoadDetectionStatus.LicenseExceeded:
                    tenantDiagnosticsLogService.GetDiagnosticsLogger()!
                        .Warn("The scan '{DetectionName}' is from a computer that exceeds the MIMEREX license. Scan was not loaded.", detectionName);

                    // Only manual requests have a log entry ID, so scheduled scans get the
                    // diagnostics warning alone.
                    if (manualRequestId != null)
                        /* Add entry into log table too, so customers could see some information on MMC scan status page. */
                        assetLibService.AddMessageToLog((int)manualRequestId, null, tString.Id.MSG_EXCEED_LICENSE, systemPersonId);
                    return false;

                case LoadDetectionStatus.IsCorrupt:
                    tenantDiagnosticsLogService.GetDiagnosticsLogger()!
                        .Warn("The scan '{DetectionName}' is broken (missing WMI class Win32_ComputerSystem).", detectionName);
                    return false;

                case LoadDetectionStatus.OldCabFormat:
                    var oldCabFormatName = Path.GetFileName(detectionName);
                    // Scan file names can begin with the scan ID as digits. With no leading
                    // digits, or a number that does not fit an int, the ID becomes 0 and no revert
                    // is done.
                    var oldCabPrefix = new string(oldCabFormatName.TakeWhile(char.IsDigit).ToArray());
                    var oldCabDetectId = !string.IsNullOrEmpty(oldCabPrefix) && int.TryParse(oldCabPrefix, out var tempDetectId) ? tempDetectId : 0;

                    // Revert the scan creation date so that it remains eligible for reload once the CAB library (extractor) is updated.
                    if (oldCabDetectId > 0)
                    {
                        assetLibService.RevertDetectCreatedDate(oldCabDetectId);
                    }
                    tenantDiagnosticsLogService.GetDiagnosticsLogger()!.Warn("The scan '{DetectionName}' is in old CAB format and will not be processed.", detectionName);
                    return false;

                case LoadDetectionStatus.CorruptedJsonData:
                    var corruptedJsonFormatName = Path.GetFileName(detectionName);
                    var corruptedPrefix = new string(corruptedJsonFormatName.TakeWhile(char.IsDigit).ToArray());
                    var corruptedDetectId = !string.IsNullOrEmpty(corruptedPrefix) && int.TryParse(corruptedPrefix, out var tempDetectId2) ? tempDetectId2 : 0;
                    if (corruptedDetectId > 0)
                    {
                        assetLibService.RevertDetectCreatedDate(corruptedDetectId);
                    }
                    tenantDiagnosticsLogService.GetDiagnosticsLogger()!.Warn("The scan '{DetectionName}' has corrupted JSON data.", detectionName);
                    return false;
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        /* Exception "CabinetOperationFailed" kind of breaks pattern in this method, 
         * because it's just an indicator of corrupted CAB file and we can end it quickly,
         * but TBH this exception is part of surface for basically all scenarios 
         * and every time we find yet another scenario, it's just easier to put it into this catch and get back to work. */
        catch (CabinetOperationFailed cabEx)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger()!
                /* Exception is logged for potential investigation. */
                .Error(cabEx, "Error extracting CAB archive. Scan name: {DetectionName}.", detectionName);
            logger.LogError(cabEx, "Error extracting CAB archive. Scan name: {DetectionName}.", detectionName);
            return false;
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger()!
                .Error(ex, "Error while loading scan from stream. Scan name: {DetectionName}. Error message: {Message}", detectionName, ex.Message);
            logger.LogError(ex, "Error while loading scan from stream. Scan name: {DetectionName}. Error message: {Message}", detectionName, ex.Message);
            return false;
        }

        // Reached only after a status not handled above, which counts as success.
        return true;
    }
    /// <summary>
    /// Retrieves evaluation schedule data (settings with day exceptions) for MIMEREX Service and computes whether its running within out of schedule or not
    /// </summary>
    private bool IsOutOfEvalSchedule(MimerexServiceSettings asSettings)
    {
        logger.LogTrace(
            "{ScheduleActive}, {HourFrom}, {HourTo}, {Exceptions}",
            asSettings.SchedEvalActive,
            asSettings.SchedEvalTimeFrom,
            asSettings.SchedEvalTimeTo,
            asSettings.SchedEvalDayExc);

        if (asSettings.SchedEvalActive)
        {
            var hourFrom = asSettings.SchedEvalTimeFrom;
            var hourTo = asSettings.SchedEvalTimeTo;
            // An active schedule with missing bounds or a missing day mask stops the caller with
            // an exception instead of being treated as in or out of schedule.
            if (!hourFrom.HasValue || !hourTo.HasValue)
            {
                throw new NullReferenceException("Error getting Mimerex Service eval schedule settings.");
            }

            var dayExceptions = asSettings.SchedEvalDayExc;
            if (!dayExceptions.HasValue)
            {
                throw new NullReferenceException("Error getting Mimerex Service eval schedule settings.");
            }

            var now = dateTimeProvider.Now;

            /* Bitwise shift operation, since days are saved as bit, starting on Sunday on position 0, moving to left towards Saturday. */
            if ((dayExceptions.Value >> (int)now.DayOfWeek & 1) == 1) return false;

            // Converts the current time to fractional hours to compare with the hour bounds;
            // 14:30:00 becomes 14.5.
            var hourNow = now.Hour + (((double)now.Minute) / 60) + (((double)now.Second) / 3600);

            // When the window does not wrap midnight, e.g. 6-22, any time before 6 or after 22 is
            // out of schedule.
            if (hourFrom < hourTo && hourFrom != null && hourTo != null)
            {
                /* Checks if time is out of schedule if beginning of schedule is smaller than its end (6-22) */
                return hourNow < hourFrom || hourNow > hourTo ? true : false;
            }
            else if (hourNow < hourFrom && hourFrom != null && hourTo != null /* Checks if time is out of schedule if beginning of schedule is bigger than its end (22-6) */)
            {
                return hourNow > hourTo ? true : false;
            }
            else return false;
        }
        else return false; /* If MIMEREX Services evalution schedule is not active, detections do not have to be evaluated in schedule */
    }
    #endregion

    #region Evaluate detections
    /// <summary>
    /// Using the ID, it retrieves and processes all detections that were planned in the past by the MIMEREX Service.
    /// </summary>
    public async Task EvaluateDetectionsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        var asSettings = detectionRepository.GetMimerexServiceSettings();
        if (asSettings == null)
        {
            throw new NullReferenceException("Service settings is NULL");
        }

        // The schedule is left only when manual evaluation requests are waiting; otherwise the
        // whole run is skipped.
        if (IsOutOfEvalSchedule(asSettings) && !detectionRepository.ExistsAnyManualDetectEvaluateRequest())
        {
            return;
        }

        // Starts as an empty record so the error handler has a value to read even when the failure
        // happens before any scan is fetched.
        var actualDetection = new TblDetect();
        var systemPersonId = personService.GetSystem().iPersonId;

        try
        {
            // Outside the schedule only manual requests are expected, so at most 5 actions are
            // taken per run. Inside it up to 100 are taken.
            var maxCount = IsOutOfEvalSchedule(asSettings) ? MaxProcessedDetectionsAtOnce : MaxScheduledEvalDetectAtOnce;
            for (int i = 0; i < maxCount; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Each pass locks one free action. The loop ends at the first action that cannot
                // be processed, so the rest are left for a later run.
                var action = detectionRepository.GetAndLockOneFreeDetectIdForEval();
                if (action == null
                    || (action.lintDetectActionKindId == 1 && !activationService.IsModuleActivated(ModuleInfo.ModuleId.AM))
                    || (action.lintDetectActionKindId == 2 && !activationService.IsModuleActivated(ModuleInfo.ModuleId.BL) && !activationService.IsModuleActivated(ModuleInfo.ModuleId.BL2))
                    || (IsOutOfEvalSchedule(asSettings) && !action.ManualRq))
                {
                    break;
                }

                actualDetection = assetLibService.GetDetectById(action.lintDetectId);

                // Evaluation is awaited one scan at a time, so each action is locked only just
                // before its scan is evaluated.
                await assetLibService.EvalDetectionAsync(actualDetection, systemPersonId, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Only the scan that failed is logged and its action deleted. The scans evaluated
            // before it in this run stay evaluated, and the loop does not resume.
            ComputerInfo? computer = null;

            var detectType = actualDetection.lintDetectKindId switch
            {
                1 => Detection.Kind.AM.ToString(),
                2 => Detection.Kind.SCAN.ToString(),
                _ => "Unknown scan type"
            };
            try
            {
                computer = assetLibService.GetActualComputerHostname(actualDetection.lintComputerNodeId);
            }
            catch /* Exception caught during evaluation has priority. */
            {
            }
            logger.LogError(
                ex,
                "Error in scan evaluation. Computer hostname: {Hostname}, scan type: {DetectionType}.",
                computer?.Hostname ?? "Unknown hostname",
                detectType);

            /* Custom message is needed, because scan error strings are not relevant for this log entry type. */
            assetLibService.AddMessageToLog(actualDetection.intDetectId, actualDetection.lintComputerNodeId, tString.Id.MSG_DETECT_EVAL_ERROR, systemPersonId);

            // Removing the failed action keeps it from being locked and retried on every later
            // run.
            assetLibService.DeleteDetectAction(actualDetection.intDetectId);
        }
    }
    #endregion

    /// <summary>
    /// Executes procedure LAL07100DetectPlanSchedScan
    /// </summary>
    public async Task PlanNewDetectionsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        logger.LogInformation("PlanNewDetections - Start");

        var systemPersonId = personService.GetSystem().iPersonId;

        var newPlannedDetections = await detectionRepository.PlanAllNeededDetectionsAsync(systemPersonId, cancellationToken);
        // A negative count logs neither message, and the final message is written even after "No
        // planning".
        if (newPlannedDetections > 0)
        {
            logger.LogInformation("Number of scheduled scans: {NewPlannedDetections}", newPlannedDetections);
        }
        else if (newPlannedDetections == 0)
        {
            logger.LogInformation("PlanNewDetections - End - No planning");
        }

        logger.LogInformation("PlanNewDetections - End - Planning sucessfull");
    }

    /// <summary>
    /// Updates records in scan statistics, mapping results of load and evaluation for every single scan.
    /// </summary>
    public async Task UpdateStatisticsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        logger.LogInformation("Update statistics for scans");

        try
        {
            /* Procedures for statistics update has been split into two parts, 
             * so that the resource demands are distributed across multiple applications, 
             * as it is done quite rarely. 
             * 
             * Part one passes through all scans with not fully loaded load status or evaluation status,
             * so that we obtain those with latest status.
             * Because this is time consuming, we don't need to reload status during every evaluation (planned every hour),
             * thats why this part is rerun only every third hour (at 6, 12, 18, 00). */
            await detectionRepository.UpdateStatisticsPartOneAsync(cancellationToken);

            /* Part two deals with updating quarter-hour scan statistics (number of detections per peak hour of a single day), 
             * clears scan statistics if scan has been removed from database and 
             * stores detection planning state - whether its planned right now or its in progress, etc.. */
            await detectionRepository.UpdateStatisticsPartTwoAsync(cancellationToken);

            logger.LogInformation("Statistics have been updated");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during update statistics for scans.");
        }
    }

    /// <summary>
    /// Removes unused files and regs so MimerexSrv does not needlessly execute it every x minutes.
    /// </summary>
    public async Task RemoveUnusedFilesRegsAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        logger.LogInformation("Removing unused files registry");

        try
        {
            // Files are removed before registry entries. If file removal throws, registry removal
            // is skipped for this run.
            await detectionRepository.RemoveUnusedFilesAsync(cancellationToken);
            await detectionRepository.RemoveUnusedRegsAsync(cancellationToken);

            logger.LogInformation("Unused records have been deleted");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error during remove unused files registry.");
        }
    }

    /// <summary>
    /// Changes state of out of maintenance AM detections
    /// </summary>
    public async Task SetDiscontinuedProductStateAsync(CancellationToken cancellationToken)
    {
        var systemPersonId = personService.GetSystem().iPersonId;

        // Unlike the other jobs, this one has no catch, so errors reach the caller.
        await detectionRepository.SetDiscontinuedProductStateAsync(systemPersonId, cancellationToken);
    }

    public MimerexServiceSettings GetMimerexServiceSettings()
    {
        logger.LogTrace("");

        // Can return null; LoadDetections treats null as auto-load turned off.
        return detectionRepository.GetMimerexServiceSettings();
    }
}
