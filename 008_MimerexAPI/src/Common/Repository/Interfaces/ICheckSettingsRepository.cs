/*
 * Declares two integer counts, each taking an optional, nullable timeout.
 */
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface ICheckSettingsRepository
{
    int GetComputersCount(TimeSpan? timeout = null);

    int GetOtherObjectsCount(TimeSpan? timeout = null);
}
