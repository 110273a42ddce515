/*
 * Counts custom fields, synchronously for a named table or asynchronously for included ones.
 */
namespace Mimerex.Service.Repository;

internal interface ICustomFieldRepostory
{
    int GetCustomFieldCount(string customTable);
    Task<int> GetIncludedCustomFieldCountAsync(CancellationToken cancellationToken);
}
