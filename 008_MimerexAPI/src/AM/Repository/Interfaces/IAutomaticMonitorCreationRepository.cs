/*
 * Reads and writes the AutomaticMonitorCreation settings with their exception class ids and scope
 * parent node ids. It also serves the creation itself: monitors found by serial number for a
 * computer, an object's ownership value, and ownership counts on active monitors by type. Only
 * GetSettings is synchronous; every other call takes an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.AM.Repository.Interfaces
{
    internal interface IAutomaticMonitorCreationRepository
    {
        AutomaticMonitorCreation GetSettings();
        Task<AutomaticMonitorCreation> GetSettingsAsync(CancellationToken cancellationToken = default);
        Task<IEnumerable<int>> GetAmcExceptionClassIdsAsync(CancellationToken cancellationToken = default);
        Task<IEnumerable<int>> GetAmcScopeParentNodeIdsAsync(CancellationToken cancellationToken = default);
        Task UpdateSettingsAsync(AutomaticMonitorCreation settings, CancellationToken cancellationToken = default);
        Task SetExceptionClassIdsAsync(IEnumerable<int> classIds, CancellationToken cancellationToken = default);
        Task SetScopeParentNodeIdsAsync(IEnumerable<int> nodeIds, CancellationToken cancellationToken = default);
        Task<IEnumerable<tblNode>> GetMonitorsBySNAsync(string serialNumber, int computerId, CancellationToken cancellationToken = default);
        Task<tblKindValue> GetOwnershipValueForObjectAsync(int objectId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns tuples of a string behavior id and a count.
        /// </summary>
        Task<List<(string KindValueBehaviorId, int Count)>> GetOwnershipCountOnActiveMonitorsByTypeAsync(CancellationToken cancellationToken = default);
    }
}
