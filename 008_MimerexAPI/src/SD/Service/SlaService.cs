/*
 * Saves SLA edits and, when an SLA's reaction hours, deadline hours or opening hours change,
 * queues a Hangfire job that recomputes the time targets of every ticket using that SLA. Separate
 * pairs of methods queue and run recalculation of SLA paused hours for all tickets of a section or
 * a process. Each scheduling method stores the last job ID in the cache under a per-entity key and
 * deletes that job before enqueueing a new one, so a burst of edits leaves one pending job per
 * key. The jobs walk ticket IDs in chunks, pausing between chunks. Each job skips up to three
 * chunks that throw SqlException and stops at the fourth. Cancellation ends a job quietly, while
 * any other exception is logged with SLA, section or process and person details and rethrown.
 */
using Mimerex.API.Common.Model.Database;
using eTicketAlertType = Mimerex.API.Common.Model.Database.TicketAlert.AlertType;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Hangfire;
using Microsoft.Data.SqlClient;

namespace Mimerex.API.SD.Service;

/// <summary>
/// Service providing methods for service level agreements (<c>SLAs</c>).
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="SlaService"/> class.
/// </remarks>
/// <param name="tenantLogService">Implementation of <see cref="ITenantLogService"/>.</param>
/// <param name="currentPersonService">Implementation of <see cref="ICurrentPersonService"/>.</param>
/// <param name="backgroundJobService">Implementation of <see cref="IBackgroundJobService"/>.</param>
/// <param name="slaRepository">Implementation of <see cref="ISlaRepository"/>.</param>
/// <param name="ticketRepository">Implementation of <see cref="ITicketRepository"/>.</param>
internal class SlaService(
    ITenantLogService tenantLogService,
    ICurrentPersonService currentPersonService,
    IBackgroundJobService backgroundJobService,
    ISlaRepository slaRepository,
    ITicketRepository ticketRepository) : ServiceBase, ISlaService
{
    /// <summary>
    /// Number of ticket IDs passed to each repository call; 250 tickets give chunks of 100, 100 and
    /// 50. Being static, it is shared by every instance.
    /// </summary>
    internal static int TicketsChunkSize = 100;
    /// <summary>
    /// Milliseconds for Task.Delay after each processed chunk, so 5000 is a five-second pause.
    /// </summary>
    internal static int DelayBetweenChunks = 5000;

    /// <inheritdoc/>
    public void Update(tSla sla)
    {
        Log.Trace();
        ArgumentNullException.ThrowIfNull(sla, nameof(sla));

        // Reads the stored row before writing, because every later comparison needs the old
        // values; an unknown ID throws before anything is saved.
        var oldSla = slaRepository.GetById(sla.iSlaId) ?? throw new ArgumentException($"SLA with ID {sla.iSlaId} does not exist.");
        slaRepository.Update(sla);

        // Name and description localizations are refreshed only when that text actually changed.
        if (sla.sSla != oldSla.sSla)
        {
            slaRepository.UpdateLocalizationForSlaName(sla.iSlaId);
        }

        if (sla.mSlaDesc != oldSla.mSlaDesc)
        {
            slaRepository.UpdateLocalizationForSlaDescription(sla.iSlaId);
        }

        var slaReactionHoursChanged = sla.nSlaReactionHours != oldSla.nSlaReactionHours;
        var slaDeadlineHoursChanged = sla.nSlaDeadlineHours != oldSla.nSlaDeadlineHours;
        var slaOpeningHoursChanged = sla.liOpeningHoursId != oldSla.liOpeningHoursId;

        // Edits that touch none of the three timing fields finish here without a background job.
        if (slaReactionHoursChanged || slaDeadlineHoursChanged || slaOpeningHoursChanged)
        {
            // The key encodes which flags changed, for example
            // "Sla_7_True_False_False_UpdateAsyncJob_JobId". A pending job is therefore replaced
            // only by a later edit with the same combination of changes.
            var cacheKey = $"Sla_{sla.iSlaId}_{slaReactionHoursChanged}_{slaDeadlineHoursChanged}_{slaOpeningHoursChanged}_UpdateAsyncJob_JobId";
            if (CacheUtil.TryGetFromCache(cacheKey, out string? oldJobId))
            {
                // Removes the still-cached earlier job so the same recalculation is not queued
                // twice.
                backgroundJobService.BackgroundJobClient.Delete(oldJobId);
            }

            // Hangfire evaluates and serializes the arguments now, including the current person.
            // When the job runs, Hangfire passes its own token in place of CancellationToken.None.
            var jobId = backgroundJobService.BackgroundJobClient.Enqueue<ISlaService>(r => r.UpdateAsyncJob(sla, oldSla, currentPersonService.Get(), CancellationToken.None));
            // Remembers the new job ID so the next matching edit within the cache lifetime can
            // delete it.
            CacheUtil.UpdateOrCreateItem(cacheKey, jobId, 10);
        }
    }

    /// <inheritdoc/>
    public async Task UpdateAsyncJob(
        tSla updatedSla,
        tSla oldSla,
        tPerson currentPerson,
        CancellationToken cancellationToken)
    {
        Log.Trace();

        try
        {
            // Cancellation raised anywhere in the chunk loop surfaces here and is swallowed, so a
            // cancelled job does not count as failed.
            await UpdateDeadlines(updatedSla, oldSla, currentPerson, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Ignore as it is expected in case of cancellation request.
        }
        catch (Exception ex)
        {
            // Logs with SLA and person details, then rethrows so the job itself fails.
            LogSlaError(oldSla, updatedSla, currentPerson, ex, "Unexpected error while computing new deadlines for tickets with changed SLA \"{SlaName}\".");
            throw;
        }
    }

    private async Task UpdateDeadlines(
        tSla updatedSla,
        tSla oldSla,
        tPerson currentPerson,
        CancellationToken cancellationToken)
    {
        Log.Trace();

        // The flags are recomputed from the two serialized SLA objects, because they are not
        // passed into the job.
        var slaReactionHoursChanged = updatedSla.nSlaReactionHours != oldSla.nSlaReactionHours;
        var slaDeadlineHoursChanged = updatedSla.nSlaDeadlineHours != oldSla.nSlaDeadlineHours;
        var slaOpeningHoursChanged = updatedSla.liOpeningHoursId != oldSla.liOpeningHoursId;

        // A change of opening hours moves both targets, so it recalculates both and rebuilds
        // both alert types.
        var updateShiftedDeadline = slaReactionHoursChanged || slaDeadlineHoursChanged || slaOpeningHoursChanged;
        // Alert types whose shifted deadlines are rebuilt; a change of opening hours alone yields
        // both ReactionAlert and DeadlineAlert.
        var ticketAlertTypeIds = new List<int>();
        if (slaReactionHoursChanged || slaOpeningHoursChanged)
        {
            ticketAlertTypeIds.Add((int)eTicketAlertType.ReactionAlert);
        }

        if (slaDeadlineHoursChanged || slaOpeningHoursChanged)
        {
            ticketAlertTypeIds.Add((int)eTicketAlertType.DeadlineAlert);
        }

        var errorsLogged = 0;

        // All matching ticket IDs are read once up front, so tickets assigned the SLA later are
        // not in this run.
        var ticketIds = await ticketRepository.GetTicketIdsWithSlaAsync(updatedSla.iSlaId, cancellationToken);
        var ticketIdChunks = ticketIds.Chunk(TicketsChunkSize);

        foreach (var chunk in ticketIdChunks)
        {
            try
            {
                if (slaReactionHoursChanged || slaOpeningHoursChanged)
                {
                    await slaRepository.RecalculateFirstReactionAsync(chunk, updatedSla.liOpeningHoursId, updatedSla.nSlaReactionHours, cancellationToken);
                    // Each repository step is followed by a cancellation check, so a cancel
                    // request stops between steps instead of only between chunks.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                if (slaDeadlineHoursChanged || slaOpeningHoursChanged)
                {
                    // Deadlines use the new opening hours together with the new deadline hours,
                    // even when only the opening hours changed.
                    await slaRepository.RecalculateDeadlineAsync(chunk, updatedSla.liOpeningHoursId, updatedSla.nSlaDeadlineHours, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // When the job was queued by Update, at least one flag is true, so this branch and
                // its pause run for every chunk.
                if (updateShiftedDeadline)
                {
                    await slaRepository.UpdateShiftedDeadlineAsync(chunk, ticketAlertTypeIds, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(DelayBetweenChunks, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (SqlException e)
            {
                // errorsLogged counts earlier failures. Failures one to three see values 0, 1 and
                // 2, log the plain error and skip that chunk. The fourth sees 3, logs the
                // unfinished message and leaves the loop.
                var messageTemplate = errorsLogged > 2
                    ? "Computing new deadlines for tickets with changed SLA \"{SlaName}\" was not finished. New deadlines will be computed after those tickets are changed."
                    : "Error while computing new deadlines for tickets with changed SLA \"{SlaName}\".";
                LogSlaError(oldSla, updatedSla, currentPerson, e, messageTemplate);
                if (errorsLogged > 2)
                {
                    // Breaking rather than returning still lets the step after the loop run.
                    break;
                }

                errorsLogged++;
            }
        }

        // This step runs once after all chunks, takes no ticket IDs and depends only on a change
        // of reaction hours.
        if (slaReactionHoursChanged)
        {
            await slaRepository.UpdateTicketHoursToCurrentTargetAsync(cancellationToken);
        }
    }

    /// <inheritdoc/>
    public void RecalcSlaPausedHoursForSection(int sectionId)
    {
        Log.Trace("{SectionId}", sectionId);

        // One key per section, so repeated calls for the same section collapse into the newest
        // job.
        var cacheKey = $"Section_{sectionId}_RecalcSlaPausedHours_JobId";
        if (CacheUtil.TryGetFromCache(cacheKey, out string? oldJobId))
        {
            backgroundJobService.BackgroundJobClient.Delete(oldJobId);
        }

        // The person is captured at enqueue time for error logging inside the job.
        var jobId = backgroundJobService.BackgroundJobClient.Enqueue<ISlaService>(r => r.RecalcSlaPausedHoursForSectionAsyncJob(sectionId, currentPersonService.Get(), CancellationToken.None));
        CacheUtil.UpdateOrCreateItem(cacheKey, jobId, 10);
    }

    /// <inheritdoc/>
    public async Task RecalcSlaPausedHoursForSectionAsyncJob(
        int sectionId,
        tPerson currentPerson,
        CancellationToken cancellationToken)
    {
        // The outer try separates cancellation and unexpected errors from the per-chunk
        // SqlException handling inside the loop.
        try
        {
            var errorsLogged = 0;

            var ticketIds = await ticketRepository.GetTicketIdsInSectionAsync(sectionId, cancellationToken);
            var ticketIdChunks = ticketIds.Chunk(TicketsChunkSize);

            foreach (var chunk in ticketIdChunks)
            {
                try
                {
                    // The repository call recalculates paused hours for just this chunk of IDs.
                    await ticketRepository.RecalcSlaPausedHoursAsync(chunk, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(DelayBetweenChunks, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (SqlException e)
                {
                    var messageTemplate = errorsLogged > 2
                        ? "Computing new SLA paused hours for tickets with changed service with ID \"{ServiceId}\" was not finished. New hours will be computed after those tickets are changed."
                        : "Error while computing new SLA paused hours for tickets with changed service with ID \"{ServiceId}\".";

                    LogSectionError(sectionId, currentPerson, e, messageTemplate);
                    if (errorsLogged > 2)
                    {
                        // Return ends the job normally without an exception, so the remaining
                        // chunks stay unprocessed.
                        return;
                    }

                    errorsLogged++;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Ignore as it is expected in case of cancellation request.
        }
        catch (Exception ex)
        {
            // The template's ServiceId placeholder receives the section ID.
            LogSectionError(sectionId, currentPerson, ex, "Unexpected error while computing new SLA paused hours for tickets with changed service with ID \"{ServiceId}\".");
            throw;
        }
    }

    /// <inheritdoc/>
    public void RecalcSlaPausedHoursForProcess(int processId)
    {
        Log.Trace("{ProcessId}", processId);

        // Same replace-pending-job scheme as for sections, keyed by process ID.
        var cacheKey = $"Process_{processId}_RecalcSlaPausedHours_JobId";
        if (CacheUtil.TryGetFromCache(cacheKey, out string? oldJobId))
        {
            backgroundJobService.BackgroundJobClient.Delete(oldJobId);
        }

        var jobId = backgroundJobService.BackgroundJobClient.Enqueue<ISlaService>(r => r.RecalcSlaPausedHoursForProcessAsyncJob(processId, currentPersonService.Get(), CancellationToken.None));
        CacheUtil.UpdateOrCreateItem(cacheKey, jobId, 10);
    }

    /// <inheritdoc/>
    public async Task RecalcSlaPausedHoursForProcessAsyncJob(
        int processId,
        tPerson currentPerson,
        CancellationToken cancellationToken)
    {
        try
        {
            var errorsLogged = 0;

            // Tickets are selected by process here; everything else mirrors the section job.
            var ticketIds = await ticketRepository.GetTicketIdsWithProcessAsync(processId, cancellationToken);
            var ticketIdChunks = ticketIds.Chunk(TicketsChunkSize);

            foreach (var chunk in ticketIdChunks)
            {
                try
                {
                    await ticketRepository.RecalcSlaPausedHoursAsync(chunk, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    await Task.Delay(DelayBetweenChunks, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
                catch (SqlException e)
                {
                    var messageTemplate = errorsLogged > 2
                        ? "Computing new SLA paused hours for tickets with changed process with ID \"{ProcessId}\" was not finished. New hours will be computed after those tickets are changed."
                        : "Error while computing new SLA paused hours for tickets with changed process with ID \"{ProcessId}\".";

                    LogProcessError(processId, currentPerson, e, messageTemplate);
                    if (errorsLogged > 2)
                    {
                        // As in the section job, a fourth SqlException ends the job normally with
                        // chunks left unprocessed.
                        return;
                    }

                    errorsLogged++;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Ignore as it is expected in case of cancellation request.
        }
        catch (Exception ex)
        {
            LogProcessError(processId, currentPerson, ex, "Unexpected error while computing new SLA paused hours for tickets with changed process with ID \"{ProcessId}\".");
            throw;
        }
    }

    /// <summary>
    /// Attaches old and new SLA names, SLA ID and person details to the exception's Data before
    /// logging. The SlaName placeholder is filled with the new name.
    /// </summary>
    private void LogSlaError(
        tSla oldSla,
        tSla updatedSla,
        tPerson currentPerson,
        Exception ex,
        string message)
    {
        // Data.Add throws on a duplicate key, so each exception object passes through these
        // helpers only once.
        ex.Data.Add("Sla name (old)", oldSla.sSla);
        ex.Data.Add("Sla name (new)", updatedSla.sSla);
        ex.Data.Add("Sla ID", oldSla.iSlaId);
        ex.Data.Add("Person name (changed by)", currentPerson.sPerson);
        ex.Data.Add("Person ID (changed by)", currentPerson.iPersonId);
        tenantLogService
            .GetDiagnosticsLogger()
            .Error(ex, message, updatedSla.sSla);
    }

    private void LogSectionError(
        int sectionId,
        tPerson currentPerson,
        Exception ex,
        string message)
    {
        // The section ID is stored under the label "Service ID", matching the ServiceId
        // placeholder in the section messages.
        ex.Data.Add("Service ID", sectionId);
        ex.Data.Add("Person name (changed by)", currentPerson.sPerson);
        ex.Data.Add("Person ID (changed by)", currentPerson.iPersonId);
        tenantLogService
            .GetDiagnosticsLogger()
            .Error(ex, message, sectionId);
    }

    private void LogProcessError(
        int processId,
        tPerson currentPerson,
        Exception ex,
        string message)
    {
        // Same pattern as the section helper, with the process ID as both data entry and template
        // argument.
        ex.Data.Add("Process ID", processId);
        ex.Data.Add("Person name (changed by)", currentPerson.sPerson);
        ex.Data.Add("Person ID (changed by)", currentPerson.iPersonId);
        tenantLogService
            .GetDiagnosticsLogger()
            .Error(ex, message, processId);
    }
}
