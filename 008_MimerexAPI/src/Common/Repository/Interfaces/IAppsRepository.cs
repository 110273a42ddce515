/*
 * Declares one cancellable asynchronous count that returns an integer.
 */
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IAppsRepository
{
    Task<int> GetEnabledCountAsync(CancellationToken cancellationToken);
}
