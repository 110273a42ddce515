/*
 * Counts the devices a connector has imported, identified by its KindCode property; the count is
 * nullable.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using NLog;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.API.AM.Repository.Interfaces
{
    internal interface IConnectorRepository
    {
        Task<int?> GetNumberOfImportedDevicesAsync(Kind.KindCode connectorProperty, CancellationToken cancellationToken);
    }
}
