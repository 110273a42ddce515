/*
 * Sends a PeriodicAlert asynchronously, using a connection string passed in by the caller.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IPeriodicAlertService
{
    Task SendAsync(PeriodicAlert periodicAlert, string connectionString, CancellationToken cancellationToken);
}
