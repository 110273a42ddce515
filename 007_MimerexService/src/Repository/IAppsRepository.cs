/*
 * Exposes an asynchronous, cancellable count of enabled apps.
 */
namespace Mimerex.Service.Repository;

internal interface IAppsRepository
{
    Task<int> GetEnabledCountAsync(CancellationToken cancellationToken);
}
