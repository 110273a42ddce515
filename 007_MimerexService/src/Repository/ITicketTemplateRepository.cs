/*
 * Counts all ticket templates and, separately, the planned ones.
 */
namespace Mimerex.Service.Repository;

internal interface ITicketTemplateRepository
{
    Task<int> GetCountAsync(CancellationToken cancellationToken);
    Task<int> GetPlannedCountAsync(CancellationToken cancellationToken);
}
