/*
 * Keeps ticket SLA data in step with changes to an SLA, a section or a process by queuing Hangfire
 * background jobs that recompute per-ticket values. The synchronous entry points save or trigger
 * the change. Each one deletes any earlier job whose id is cached under the same key, enqueues a
 * new job through ISlaService and caches the new id. Each job method loads ticket ids and
 * processes them in chunks of TicketsChunkSize, pausing DelayBetweenChunks between chunks. It
 * tolerates a few SqlExceptions, swallows cancellation, and logs failures through the tenant
 * diagnostics logger with context added to Exception.Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.SD.Repository;
using Mimerex.API.Utils;
using Hangfire;
using Microsoft.Data.SqlClient;

namespace Mimerex.API.SD.Service.Implementation
{
    internal class SlaService : ServiceBase, ISlaService
    {
        private readonly ITenantLogService tenantLogService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IBackgroundJobService backgroundJobService;
        private readonly ISlaRepository slaRepository;
        private readonly ITicketRepository ticketRepository;

        /// <summary>
        /// Number of ticket ids passed to each repository call; being static and not readonly, one
        /// value is shared by every instance and can be changed at run time.
        /// </summary>
        internal static int TicketsChunkSize = 100;
        /// <summary>
        /// Pause in milliseconds after each chunk, including the last one, so a long job spreads
        /// its database load over time.
        /// </summary>
        internal static int DelayBetweenChunks = 5000;

        public SlaService(
            ITenantLogService tenantLogService,
            ICurrentPersonService currentPersonService,
            IBackgroundJobService backgroundJobService,
            ISlaRepository slaRepository,
            ITicketRepository ticketRepository)
        {
            this.tenantLogService = tenantLogService;
            this.currentPersonService = currentPersonService;
            this.backgroundJobService = backgroundJobService;
            this.slaRepository = slaRepository;
            this.ticketRepository = ticketRepository;
        }

        /// <summary>
        /// Saves the SLA and refreshes localization only for a changed name or description. It
        /// queues a ticket recomputation only when reaction hours, deadline hours or opening hours
        /// differ; an unknown SLA id throws ArgumentException before anything is written.
        /// </summary>
        public void Update(tSla sla)
        {
            Log.Trace("");
            ArgumentNullException.ThrowIfNull(sla);

            // Must be read before slaRepository.Update so that the comparisons below see the
            // values stored before this change, and so that the queued job receives them as
            // oldSla.
            tSla oldSla = slaRepository.GetById(sla.iSlaId)
                ?? throw new ArgumentException($"SLA with ID {sla.iSlaId} does not exist.");

            slaRepository.Update(sla);

            if (sla.sSla != oldSla.sSla)
            {
                slaRepository.UpdateLocalizationForSlaName(sla.iSlaId);
            }
            if (sla.mSlaDesc != oldSla.mSlaDesc)
            {
                slaRepository.UpdateLocalizationForSlaDescription(sla.iSlaId);
            }

            bool reactionHoursChanged = sla.nSlaReactionHours != oldSla.nSlaReactionHours;
            bool deadlineHoursChanged = sla.nSlaDeadlineHours != oldSla.nSlaDeadlineHours;
            bool openingHoursChanged = sla.liOpeningHoursId != oldSla.liOpeningHoursId;

            // The non-short-circuit | evaluates all three flags, but the result matches ||: any
            // one change is enough to queue a job.
            if (reactionHoursChanged | deadlineHoursChanged | openingHoursChanged)
            {
                // The key records which fields changed. For SLA 5 with only deadline hours changed
                // it is "Sla_5_False_True_False_UpdateAsyncJob_JobId", so only a pending job for
                // the same combination is replaced, and a job for another combination stays
                // queued.
                string cacheKey = $"Sla_{sla.iSlaId}_{reactionHoursChanged}_{deadlineHoursChanged}_{openingHoursChanged}_UpdateAsyncJob_JobId";
                if (CacheUtil.TryGetFromCache<string>(cacheKey, out string jobId))
                {
                    // Deletes the earlier job so that repeated edits inside the cache window leave
                    // one pending recomputation, not several.
                    backgroundJobService.BackgroundJobClient.Delete(jobId);
                }
                // Hangfire stores the arguments with the job, so both SLA snapshots and the person
                // making the change are taken now. It supplies its own cancellation token in place
                // of CancellationToken.None.
                jobId = backgroundJobService.BackgroundJobClient.Enqueue<ISlaService>(
                    r => r.UpdateAsyncJob(sla, oldSla, currentPersonService.Get(), CancellationToken.None));
                // The job id is kept for 10 in CacheUtil's unit; after that a new edit no longer
                // finds it and cannot replace the earlier job.
                CacheUtil.UpdateOrCreateItem<string>(cacheKey, jobId, 10);
            }
        }

        /// <summary>
        /// Cancellation is swallowed so the job ends quietly. Any other exception is logged with
        /// SLA and person context and then rethrown so Hangfire records the job as failed.
        /// </summary>
        public async Task UpdateAsyncJob(tSla updatedSla, tSla oldSla, tPerson currentPerson, CancellationToken cancellationToken)
        {
            Log.Trace("");
            try
            {
                await UpdateDeadlines(updatedSla, oldSla, currentPerson, cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogSlaError(oldSla, updatedSla, currentPerson, ex, "Unexpected error while computing new deadlines for tickets with changed SLA \"{SlaName}\".");
                throw;
            }
        }

        /// <summary>
        /// Recomputes first reaction, deadline and shifted deadlines for every ticket using this
        /// SLA, touching only the parts affected by the changed fields.
        /// </summary>
        private async Task UpdateDeadlines(tSla updatedSla, tSla oldSla, tPerson currentPerson, CancellationToken cancellationToken)
        {
            Log.Trace("");
            bool slaReactionHoursChanged = updatedSla.nSlaReactionHours != oldSla.nSlaReactionHours;
            bool slaDeadlineHoursChanged = updatedSla.nSlaDeadlineHours != oldSla.nSlaDeadlineHours;
            bool openingHoursChanged = updatedSla.liOpeningHoursId != oldSla.liOpeningHoursId;
            // Same condition that Update checks before enqueuing, so in a queued job it is
            // normally true.
            bool updateShiftedDeadline = slaReactionHoursChanged | slaDeadlineHoursChanged | openingHoursChanged;

            // Alert type 1 goes with reaction changes and 2 with deadline changes; for example, a
            // change to deadline hours alone gives [2], and a change to opening hours gives [1,
            // 2].
            List<int> ticketAlertTypeIds = new List<int>();
            if (slaReactionHoursChanged | openingHoursChanged)
            {
                ticketAlertTypeIds.Add(1);
            }
            if (slaDeadlineHoursChanged | openingHoursChanged)
            {
                ticketAlertTypeIds.Add(2);
            }

            int errorsLogged = 0;
            IEnumerable<int> ticketIds = await ticketRepository.GetTicketIdsWithSlaAsync(updatedSla.iSlaId, cancellationToken);
            // Chunk yields arrays of at most TicketsChunkSize, for example 250 ids give chunks of
            // 100, 100 and 50; an empty id list runs no iterations.
            foreach (int[] chunk in ticketIds.Chunk(TicketsChunkSize))
            {
                try
                {
                    if (slaReactionHoursChanged | openingHoursChanged)
                    {
                        // Uses the new opening hours and reaction hours, because opening hours
                        // affect how elapsed time is counted against the target.
                        await slaRepository.RecalculateFirstReactionAsync(chunk, updatedSla.liOpeningHoursId, updatedSla.nSlaReactionHours, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    if (slaDeadlineHoursChanged | openingHoursChanged)
                    {
                        await slaRepository.RecalculateDeadlineAsync(chunk, updatedSla.liOpeningHoursId, updatedSla.nSlaDeadlineHours, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    if (!updateShiftedDeadline)
                    {
                        continue;
                    }
                    // Shifted deadlines are updated only for the alert types gathered above: 1
                    // when reaction hours changed, 2 when deadline hours changed, and both when
                    // the opening hours changed.
                    await slaRepository.UpdateShiftedDeadlineAsync(chunk, ticketAlertTypeIds, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    // The token is passed to Task.Delay so that a shutdown interrupts the pause
                    // instead of waiting it out.
                    await Task.Delay(DelayBetweenChunks, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (SqlException ex)
                {
                    // errorsLogged counts earlier SQL failures. The failures seen at counts 0, 1
                    // and 2 get the plain message, the count is raised and the loop moves on,
                    // skipping the failed chunk. The fourth failure, seen at count 3, gets the
                    // "not finished" message and stops the loop.
                    string message = errorsLogged > 2
                        ? "Computing new deadlines for tickets with changed SLA \"{SlaName}\" was not finished. New deadlines will be computed after those tickets are changed."
                        : "Error while computing new deadlines for tickets with changed SLA \"{SlaName}\".";
                    LogSlaError(oldSla, updatedSla, currentPerson, ex, message);
                    if (errorsLogged > 2)
                    {
                        break;
                    }
                    errorsLogged++;
                }
            }

            // Runs after the loop even when it stopped early on SQL errors, and takes no ticket
            // ids, so its scope is set entirely by the repository.
            if (slaReactionHoursChanged)
            {
                await slaRepository.UpdateTicketHoursToCurrentTargetAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Same replace-then-enqueue pattern as Update, keyed by section id alone, so a newer
        /// request for the same section replaces the pending job.
        /// </summary>
        public void RecalcSlaPausedHoursForSection(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            string cacheKey = $"Section_{sectionId}_RecalcSlaPausedHours_JobId";
            if (CacheUtil.TryGetFromCache<string>(cacheKey, out string jobId))
            {
                backgroundJobService.BackgroundJobClient.Delete(jobId);
            }
            jobId = backgroundJobService.BackgroundJobClient.Enqueue<ISlaService>(
                r => r.RecalcSlaPausedHoursForSectionAsyncJob(sectionId, currentPersonService.Get(), CancellationToken.None));
            CacheUtil.UpdateOrCreateItem<string>(cacheKey, jobId, 10);
        }

        /// <summary>
        /// Recomputes SLA paused hours for every ticket in the section, chunk by chunk.
        /// Cancellation is swallowed, and other errors are logged and rethrown.
        /// </summary>
        public async Task RecalcSlaPausedHoursForSectionAsyncJob(int sectionId, tPerson currentPerson, CancellationToken cancellationToken)
        {
            try
            {
                int errorsLogged = 0;
                IEnumerable<int> ticketIds = await ticketRepository.GetTicketIdsInSectionAsync(sectionId, cancellationToken);
                foreach (int[] chunk in ticketIds.Chunk(TicketsChunkSize))
                {
                    try
                    {
                        // Paused hours are recalculated in the repository; this loop only sets the
                        // batch size and the pacing.
                        await ticketRepository.RecalcSlaPausedHoursAsync(chunk, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        await Task.Delay(DelayBetweenChunks, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (SqlException ex)
                    {
                        // The messages fill the "{ServiceId}" placeholder with the section id
                        // passed to LogSectionError.
                        string message = errorsLogged > 2
                            ? "Computing new SLA paused hours for tickets with changed service with ID \"{ServiceId}\" was not finished. New hours will be computed after those tickets are changed."
                            : "Error while computing new SLA paused hours for tickets with changed service with ID \"{ServiceId}\".";
                        LogSectionError(sectionId, currentPerson, ex, message);
                        if (errorsLogged > 2)
                        {
                            // Returns instead of breaking, because nothing follows the loop; the
                            // remaining chunks are left for later changes to those tickets, as the
                            // message says.
                            return;
                        }
                        errorsLogged++;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogSectionError(sectionId, currentPerson, ex, "Unexpected error while computing new SLA paused hours for tickets with changed service with ID \"{ServiceId}\".");
                throw;
            }
        }

        /// <summary>
        /// Same pattern as RecalcSlaPausedHoursForSection, with its own cache key per process id.
        /// </summary>
        public void RecalcSlaPausedHoursForProcess(int processId)
        {
            Log.Trace("{ProcessId}", processId);
            string cacheKey = $"Process_{processId}_RecalcSlaPausedHours_JobId";
            if (CacheUtil.TryGetFromCache<string>(cacheKey, out string jobId))
            {
                backgroundJobService.BackgroundJobClient.Delete(jobId);
            }
            jobId = backgroundJobService.BackgroundJobClient.Enqueue<ISlaService>(
                r => r.RecalcSlaPausedHoursForProcessAsyncJob(processId, currentPersonService.Get(), CancellationToken.None));
            CacheUtil.UpdateOrCreateItem<string>(cacheKey, jobId, 10);
        }

        /// <summary>
        /// Mirrors RecalcSlaPausedHoursForSectionAsyncJob, except that tickets are selected by
        /// process and errors are logged with the process id.
        /// </summary>
        public async Task RecalcSlaPausedHoursForProcessAsyncJob(int processId, tPerson currentPerson, CancellationToken cancellationToken)
        {
            try
            {
                int errorsLogged = 0;
                IEnumerable<int> ticketIds = await ticketRepository.GetTicketIdsWithProcessAsync(processId, cancellationToken);
                foreach (int[] chunk in ticketIds.Chunk(TicketsChunkSize))
                {
                    try
                    {
                        await ticketRepository.RecalcSlaPausedHoursAsync(chunk, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                        await Task.Delay(DelayBetweenChunks, cancellationToken);
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (SqlException ex)
                    {
                        string message = errorsLogged > 2
                            ? "Computing new SLA paused hours for tickets with changed process with ID \"{ProcessId}\" was not finished. New hours will be computed after those tickets are changed."
                            : "Error while computing new SLA paused hours for tickets with changed process with ID \"{ProcessId}\".";
                        LogProcessError(processId, currentPerson, ex, message);
                        if (errorsLogged > 2)
                        {
                            return;
                        }
                        errorsLogged++;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogProcessError(processId, currentPerson, ex, "Unexpected error while computing new SLA paused hours for tickets with changed process with ID \"{ProcessId}\".");
                throw;
            }
        }

        /// <summary>
        /// Attaches old and new names, the SLA id and the changing person to the exception, then
        /// logs it with the new SLA name filling the "{SlaName}" placeholder in the message
        /// template.
        /// </summary>
        private void LogSlaError(tSla oldSla, tSla updatedSla, tPerson currentPerson, Exception ex, string message)
        {
            // Exception.Data.Add throws if a key is already present, so each exception object can
            // pass through this method only once.
            ex.Data.Add("Sla name (old)", oldSla.sSla);
            ex.Data.Add("Sla name (new)", updatedSla.sSla);
            ex.Data.Add("Sla ID", oldSla.iSlaId);
            ex.Data.Add("Person name (changed by)", currentPerson.sPerson);
            ex.Data.Add("Person ID (changed by)", currentPerson.iPersonId);
            tenantLogService.GetDiagnosticsLogger().Error(ex, message, new object[] { updatedSla.sSla });
        }

        /// <summary>
        /// Adds the section id, under the key "Service ID", and the changing person, then logs with
        /// the section id as the single template argument.
        /// </summary>
        private void LogSectionError(int sectionId, tPerson currentPerson, Exception ex, string message)
        {
            ex.Data.Add("Service ID", sectionId);
            ex.Data.Add("Person name (changed by)", currentPerson.sPerson);
            ex.Data.Add("Person ID (changed by)", currentPerson.iPersonId);
            tenantLogService.GetDiagnosticsLogger().Error(ex, message, new object[] { sectionId });
        }

        /// <summary>
        /// Adds the process id and the changing person, then logs with the process id filling the
        /// "{ProcessId}" placeholder.
        /// </summary>
        private void LogProcessError(int processId, tPerson currentPerson, Exception ex, string message)
        {
            ex.Data.Add("Process ID", processId);
            ex.Data.Add("Person name (changed by)", currentPerson.sPerson);
            ex.Data.Add("Person ID (changed by)", currentPerson.iPersonId);
            tenantLogService.GetDiagnosticsLogger().Error(ex, message, new object[] { processId });
        }
    }
}
