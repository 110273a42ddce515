/*
 * Data access for agents: recording an object's last call, reading its next scheduled scan and
 * stored scan data, and fetching the blob connection string and auto-load folder settings. Every
 * member is asynchronous and cancellable.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.AM;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Repositories.AM.Interfaces
{
    public interface IAgentRepository
    {
        Task UpdateLastCallAsync(int objectId, CancellationToken cancellationToken);

        Task<AgentNextScheduledScan> GetNextScheduledScanAsync(int objectId, CancellationToken cancellationToken);

        Task<string> GetAzureBlobConnectionStringAsync(CancellationToken cancellationToken);

        Task UpdateScanCreatedDateAsync(int scanId, CancellationToken cancellationToken);

        Task<string> GetAutoLoadFolderAsync(CancellationToken cancellationToken);

        Task<tblDetect> GetScanDataByIdAsync(int scanId, CancellationToken cancellationToken);
    }
}
