/*
 * Counts object rules, and counts moved objects either in total or for one given month and year.
 */
namespace Mimerex.Service.Repository;

public interface  IObjectRuleRepository
{
    Task<int> GetMovedObjectInMonth(int month, int year, CancellationToken cancellationToken);

    Task<int> GetRulesCountAsync(CancellationToken cancellationToken);

    Task<int> GetTotalMovedObjects(CancellationToken cancellationToken);
}
