/*
 * Runs the background work for scans: loading scan files into the asset library, evaluating queued
 * scans in batches, planning new scans, and repository maintenance jobs. LoadDetections reads the
 * service settings and gets a loader for them. It passes LoadDetectionFromStream to that loader as
 * the per-file callback, first for manual requests and then for scheduled loading.
 * IsOutOfEvalSchedule is the shared time-window gate for both scheduled loading and
 * EvaluateDetectionsAsync. EvaluateDetectionsAsync locks queued detect actions one at a time and
 * evaluates them. The remaining public methods hand their work to the repository, mostly on behalf
 * of the system person.
 */
using System.Linq;
using Mimerex.API.AM.Exceptions;
using Mimerex.API.AM.Model.Detection;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Providers.Detection;
using Mimerex.API.Common.Service.Interfaces; 
using Mimerex.Global;
using IPersonService = Mimerex.Service.Services.Interfaces.IPersonService;

namespace Mimerex.Service.Services
{
    /// <summary>
    /// The primary-constructor parameters are captured and used directly as the service's
    /// dependencies; the logger is also handed to ServiceBase.
    /// </summary>
    internal class DetectionsService(ILogger<DetectionsService> logger, IDetectionRepository detectionRepository, IDetectionsLoaderProvider detectionsLoaderProvider,
        IPersonService personService, IDateTimeProvider dateTimeProvider, IAssetLibService assetLibService, ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IActivationKeyService activationService) : ServiceBase(logger), IDetectionsService
    {
        /// <summary>
        /// Batch size passed to the scheduled loader, and also the evaluation limit per run when
        /// the current time is outside the evaluation schedule.
        /// </summary>
        private const int MaxProcessedDetectionsAtOnce = 5;
        /// <summary>
        /// Evaluation limit per run when the current time is inside the evaluation schedule, or
        /// when no schedule is active.
        /// </summary>
        private const int MaxScheduledEvalDetectAtOnce = 100;

        /// <summary>
        /// Any exception thrown below, cancellation included, is caught and written to the tenant
        /// diagnostics log, so this method never throws to its caller.
        /// </summary>
        public void LoadDetections(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            try
            {
                var settings = detectionRepository.GetMimerexServiceSettings();
                // Missing settings or auto-load switched off ends the run quietly, with nothing
                // logged beyond the trace.
                if (settings == null || !settings.AutoLoadActive)
                {
                    return;
                }

                var loader = detectionsLoaderProvider.GetLoader(settings);
                // Manual requests are loaded first and are not gated by the evaluation schedule;
                // scheduled loading follows with the same loader and settings.
                LoadManualDetections(loader, settings, cancellationToken);
                LoadScheduledDetections(loader, settings, cancellationToken);
            }
            catch (Exception ex)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "The scan load ended with an unexpected error: {Message}", ex.Message);
            }
        }

        private void LoadManualDetections(IDetectionsLoader detectionsLoader, MimerexServiceSettings asSettings,
            CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            var manualDetectionIdList = detectionRepository.GetManualDetectionIdList();
            foreach (var detectionId in manualDetectionIdList)
            {
                // Cancellation is checked between requests, so a request already handed to the
                // loader is not interrupted here.
                cancellationToken.ThrowIfCancellationRequested();
                detectionsLoader.LoadSpecificDetection(detectionId, LoadDetectionFromStream, asSettings, cancellationToken);
            }
        }

        private void LoadScheduledDetections(IDetectionsLoader detectionsLoader, MimerexServiceSettings asSettings,
            CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            // Outside the evaluation window no scheduled loading happens, while manual loading has
            // already run regardless.
            if (IsOutOfEvalSchedule(asSettings))
                return;
            detectionsLoader.LoadDetections(LoadDetectionFromStream, MaxProcessedDetectionsAtOnce, asSettings, cancellationToken);
        }

        /// <summary>
        /// Per-file callback used by the loader. It loads one stream as the system person and
        /// returns true when the file counts as handled, false when it failed.
        /// </summary>
        private bool LoadDetectionFromStream(Stream? stream, string detectionName, int? manualRequestId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{DetectionName}", detectionName);
            try
            {
                var personSystem = personService.GetSystem();

                var settings = new ScanLoadSettings { CreateNewComputer = true, EvaluateImmediatelly = false, ParentNodeId = null, ScanName = detectionName };
                // The settings create a new computer when needed and do not evaluate immediately,
                // so evaluation is left to the queue worked by EvaluateDetectionsAsync.
                var loadStatus = assetLibService.LoadDetection(stream, personSystem.iPersonId, settings, cancellationToken, false);

                // Ok, OldDetection and RecycledComputer count as handled and return true. Other listed
                // statuses return false so the loader can treat the file as failed. Unlisted
                // statuses fall through to true.
                switch (loadStatus.Status)
                {
                    case LoadDetectionStatus.Ok:
                        break;
                    case LoadDetectionStatus.OldDetection:
                        logger.LogInformation("Old scan '{DetectionName}' was skipped.", detectionName);
                        break;
                    case LoadDetectionStatus.RecycledComputer:
                        logger.LogInformation("Scan file '{DetectionName}' has not been loaded, because the computer is in the Recycle bin.", detectionName);
                        break;
                    case LoadDetectionStatus.OverLicence:
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("The scan '{DetectionName}' is from a computer that exceeds the MIMEREX license. Scan was not loaded.", detectionName);
                        // The request log entry is only written when the load came from a manual
                        // request that carries an id.
                        if (manualRequestId != null)
                        {
                            assetLibService.AddMessageToLog((int)manualRequestId!, null, tString.Id.DetectLogExceedingLicence, personSystem.iPersonId);
                        }
                        return false;
                    case LoadDetectionStatus.ErrorComputerSystemNotFound:
                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("The scan '{DetectionName}' is broken (missing WMI class Win32_ComputerSystem).", detectionName);
                        return false;
                    case LoadDetectionStatus.CabNotSupportedOnThisPlatform:
                        // 1) Extract detection ID from the leading digits of the file name
                        string fileName = Path.GetFileName(detectionName);
                        // The id is taken from the leading digits of the file name, for example
                        // "1234_scan" gives 1234. A name with no leading digits gives an empty
                        // string, and digits beyond the int range fail TryParse; both yield 0,
                        // which skips the revert.
                        string detectionIdStr = new string(fileName.TakeWhile(char.IsDigit).ToArray());
                        int detectionId = (!string.IsNullOrEmpty(detectionIdStr) && int.TryParse(detectionIdStr, out var parsedId))
                                ? parsedId
                                : 0;

                        // 2) Revert detection created date in database
                        if (detectionId > 0)
                        {
                            assetLibService.RevertDetectCreatedDate(detectionId);
                        }

                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("The scan '{DetectionName}' is in old CAB format and will not be processed.", detectionName);
                        return false;
                    case LoadDetectionStatus.ErrorExtractingJson:
                        // 1) Extract detection ID from the leading digits of the file name
                        string fileName2 = Path.GetFileName(detectionName);
                        string detectionIdStr2 = new string(fileName2.TakeWhile(char.IsDigit).ToArray());
                        // Same id extraction as the CAB case: "987.json" gives 987, while
                        // "scan.json" gives 0, and no revert happens.
                        int detectionId2 = (!string.IsNullOrEmpty(detectionIdStr2) && int.TryParse(detectionIdStr2, out var parsedId2))
                                ? parsedId2
                                : 0;

                        // 2) Revert detection created date in database
                        if (detectionId2 > 0)
                        {
                            assetLibService.RevertDetectCreatedDate(detectionId2);
                        }

                        tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("The scan '{DetectionName}' has corrupted JSON data.", detectionName);
                        return false;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it reaches the loader and the caller instead of
                // being reported as a failed file.
                throw;
            }
            catch (CabinetOperationFailed cabEx)
            {
                // A CAB extraction failure is written to both the tenant diagnostics log and the
                // service log, and the file counts as failed.
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(cabEx, "Error extracting CAB archive. Scan name: {DetectionName}.", detectionName);
                logger.LogError(cabEx, "Error extracting CAB archive. Scan name: {DetectionName}.", new object[]{detectionName});
                return false;
            }
            catch (Exception e)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(e, "Error while loading scan from stream. Scan name: {DetectionName}. Error message: {Message}", detectionName, e.Message);
                logger.LogError(e, "Error while loading scan from stream. Scan name: {DetectionName}. Error message: {Message}", new object[]{detectionName, e.Message});
                return false;
            }

            // Reached for Ok, OldDetection, RecycledComputer and any status the switch does not
            // list.
            return true;
        }

        /// <summary>
        /// Returns true only when the schedule is active, today is not an excepted day, and the
        /// current time lies outside the From–To window. Any other case returns false.
        /// </summary>
        private bool IsOutOfEvalSchedule(MimerexServiceSettings asSettings)
        {
            logger.LogTrace("{ScheduleActive}, {HourFrom}, {HourTo}, {Exceptions}",
                asSettings.SchedEvalActive,
                asSettings.SchedEvalTimeFrom,
                asSettings.SchedEvalTimeTo,
                asSettings.SchedEvalDayExc);
            if (asSettings.SchedEvalActive)
            {
                var hourFrom = asSettings.SchedEvalTimeFrom;
                var hourTo = asSettings.SchedEvalTimeTo;
                // A missing bound or day mask throws here. LoadDetections catches it, while
                // EvaluateDetectionsAsync lets it escape to its caller.
                if (!hourFrom.HasValue || !hourTo.HasValue)
                    throw new NullReferenceException("Error getting Mimerex Service eval schedule settings.");

                var dayExceptions = asSettings.SchedEvalDayExc;
                if (!dayExceptions.HasValue)
                    throw new NullReferenceException("Error getting Mimerex Service eval schedule settings.");

                var timeNow = dateTimeProvider.Now;
                // Bit n of the day mask matches DayOfWeek value n, with Sunday as 0. For example,
                // a mask of 65 (bits 0 and 6) makes Sunday and Saturday count as inside the
                // schedule all day.
                if (((dayExceptions.Value >> (int)timeNow.DayOfWeek) & 1) == 1)
                    return false;

                // Current time as fractional hours, for example 14:30:00 gives 14.5.
                var hourNow = timeNow.Hour + timeNow.Minute / 60.0 + timeNow.Second / 3600.0;
                if (hourFrom < hourTo)
                {
                    // Normal window, for example From 8 and To 17: 7.5 and 17.2 are outside, while
                    // 8.0 and 17.0 are inside because the bounds are inclusive.
                    if (hourNow < hourFrom || hourNow > hourTo)
                        return true;
                }
                else
                {
                    // A window that wraps past midnight, for example From 22 and To 6: 12 is
                    // outside, while 23 and 3 are inside. With From equal to To this condition can
                    // never hold, so the time is never outside.
                    if (hourNow < hourFrom && hourNow > hourTo)
                        return true;
                }
            }
            else
                return false;

            return false;
        }

        public async Task EvaluateDetectionsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            var asSettings = detectionRepository.GetMimerexServiceSettings();
            if (asSettings == null)
                throw new NullReferenceException("Service settings is NULL");

            // Outside the window only manual evaluation requests are worked on, and the run
            // returns at once if none exist.
            if (IsOutOfEvalSchedule(asSettings) && !detectionRepository.ExistsAnyManualDetectEvaluateRequest())
                return;

            // Starts as an empty record so the catch block has something to read if a failure
            // happens before the first detection is fetched.
            var actualDetection = new tblDetect();

            var systemPersonId = personService.GetSystem().iPersonId;
            try
            {
                // Schedule state is re-read here, giving 100 actions inside the window and 5
                // outside it.
                var maxCount = IsOutOfEvalSchedule(asSettings) ? MaxProcessedDetectionsAtOnce : MaxScheduledEvalDetectAtOnce;
                for (var i = 0; i < maxCount; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Locks one queued action for this run; null means nothing is free, which ends
                    // the batch.
                    var nextDetectAction = detectionRepository.GetAndLockOneFreeDetectIdForEval();
                    if (nextDetectAction == null)
                        break;

                    // The first action whose module is not activated, or a non-manual action
                    // outside the window, ends the whole batch. Later actions are not examined in
                    // this run.
                    if ((nextDetectAction.lintDetectActionKindId == (int)Detection.Kind.AMComputer && !activationService.IsModuleActivated(ModuleInfo.ModuleId.SoftwareMetering)) ||
                        (nextDetectAction.lintDetectActionKindId == (int)Detection.Kind.AMServer && !(activationService.IsModuleActivated(ModuleInfo.ModuleId.ModuleActivationStatus) || activationService.IsModuleActivated(ModuleInfo.ModuleId.ServerAudit))) ||
                        (IsOutOfEvalSchedule(asSettings) && !nextDetectAction.ManualRq))
                        break;

                    // Assigned before evaluation so that, on failure, the catch block reports and
                    // cleans up the detection that failed.
                    actualDetection = assetLibService.GetDetectById(nextDetectAction.lintDetectId);

                    await assetLibService.EvalDetectionAsync(actualDetection, systemPersonId, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // nothing to do
            }
            catch (Exception ex)
            {
                // Any other error ends the batch after one failure. It is logged with a
                // best-effort hostname, a message is added to the detection's log, and its detect
                // action is deleted.
                ComputerInfo? computerInfo = null;

                string detectionTypeName = actualDetection.lintDetectKindId switch
                {
                    (int)Detection.Kind.AMComputer => Detection.Kind.AMComputer.ToString(),
                    (int)Detection.Kind.AMServer => Detection.Kind.AMServer.ToString(),
                    _ => "Unknown scan type",
                };

                try
                {
                    // The lookup is wrapped so a second failure while building the message cannot
                    // replace the original error or skip the cleanup below.
                    computerInfo = assetLibService.GetActualComputerHostname(actualDetection.lintComputerNodeId);
                }
                catch
                {
                    // hostname is optional for the log message
                }

                logger.LogError(ex, "Error in scan evaluation. Computer hostname: {Hostname}, scan type: {DetectionType}.",
                    computerInfo?.Hostname ?? "Unknown hostname", detectionTypeName);

                assetLibService.AddMessageToLog(actualDetection.intDetectId, actualDetection.lintComputerNodeId, tString.Id.DetectLogUnknownError, systemPersonId);
                assetLibService.DeleteDetectAction(actualDetection.intDetectId);
            }
        }

        /// <summary>
        /// Plans scans as the system person through the repository. The final "successful" message
        /// is logged whatever the returned count, after either branch; a negative count logs only
        /// that message.
        /// </summary>
        public async Task PlanNewDetectionsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            logger.LogInformation("PlanNewDetections - Start");
            var sysPersonId = personService.GetSystem().iPersonId;
            int newPlannedDetections = await detectionRepository.PlanAllNeededDetectionsAsync(sysPersonId, cancellationToken);
            if (newPlannedDetections > 0)
                logger.LogInformation("Number of scheduled scans: {NewPlannedDetections}", newPlannedDetections);
            else if (newPlannedDetections == 0)
                logger.LogInformation("PlanNewDetections - End - No planning");
            logger.LogInformation("PlanNewDetections - End - Planning sucessfull");
        }

        public async Task UpdateStatisticsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            logger.LogInformation("Update statistics for scans");
            try
            {
                // Runs the two repository parts in order; if part one throws, part two is skipped
                // and the error is only logged.
                await detectionRepository.UpdateStatisticsPartOneAsync(cancellationToken);
                await detectionRepository.UpdateStatisticsPartTwoAsync(cancellationToken);
                logger.LogInformation("Statistics have been updated");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during update statistics for scans.");
            }
        }

        public async Task RemoveUnusedFilesRegsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            logger.LogInformation("Removing unused files registry");
            try
            {
                // Files are removed before registry entries. A failure stops the sequence and is
                // logged, not rethrown.
                await detectionRepository.RemoveUnusedFilesAsync(cancellationToken);
                await detectionRepository.RemoveUnusedRegsAsync(cancellationToken);
                logger.LogInformation("Unused records have been deleted");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during remove unused files registry.");
            }
        }

        public async Task SetDiscontinuedProductStateAsync(CancellationToken cancellationToken)
        {
            // Unlike the maintenance methods above, any exception here propagates to the caller.
            var systemPersonId = personService.GetSystem().iPersonId;
            await detectionRepository.SetDiscontinuedProductStateAsync(systemPersonId, cancellationToken);
        }

        public MimerexServiceSettings? GetMimerexServiceSettings()
        {
            logger.LogTrace("");
            // Returns null when the repository has no settings; callers such as LoadDetections
            // check for that.
            return detectionRepository.GetMimerexServiceSettings();
        }
    }
}
