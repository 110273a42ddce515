/*
 * Declares periodic alert persistence and running a raw SQL query on a caller-supplied connection
 * with a command timeout.
 */
using Mimerex.API.Common.Model.Database;
using System.Data;

namespace Mimerex.API.Common.Repository.Interfaces
{
    interface IPeriodicAlertRepository
    {
        Task<IEnumerable<object>> QueryAsyncOnSpecificConnection(IDbConnection dbConnection, string sqlQuery, int commandTimeout, CancellationToken cancellationToken);
        Task UpdateAsync(PeriodicAlert periodicAlert);
        Task UpdateErrorMessageAsync(int periodicAlertId, string message);
    }
}
