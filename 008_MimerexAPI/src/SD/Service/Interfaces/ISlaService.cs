/*
 * Updates SLAs and recalculates SLA paused hours for a section or a process. Each operation has an
 * async job variant that also receives the acting person and a CancellationToken. UpdateAsyncJob
 * receives both the updated SLA and the previous one.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Service.Interfaces;

interface ISlaService
{
    void Update(tSla model);
    Task UpdateAsyncJob(tSla updatedSla, tSla oldSla, tPerson currentPerson, CancellationToken cancellationToken);
    void RecalcSlaPausedHoursForSection(int sectionId);
    Task RecalcSlaPausedHoursForSectionAsyncJob(int sectionId, tPerson currentPerson, CancellationToken cancellationToken);
    void RecalcSlaPausedHoursForProcess(int processId);
    Task RecalcSlaPausedHoursForProcessAsyncJob(int processId, tPerson currentPerson, CancellationToken cancellationToken);
}
