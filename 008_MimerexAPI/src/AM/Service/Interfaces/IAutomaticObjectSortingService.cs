/*
 * Async entry points for object sorting: a full sort, a sort bounded by a last-sort timestamp, and
 * a cycle check over a from-to date range.
 */
namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IAutomaticObjectSortingService
    {
        Task DetectCyclesAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken);
        Task SortAllObjectsAsync(CancellationToken cancellationToken);
        Task SortLastChangedObjectsAsync(DateTime lastSortTime, CancellationToken cancellationToken);
    }
}
