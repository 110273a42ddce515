/*
 * Stores automatic monitor creation settings together with their exception class ids and scope
 * parent node ids. It also finds monitors by serial number for a computer, reads an object's
 * ownership value, and counts ownership values on active monitors by type.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository
{
    internal interface IAutomaticMonitorCreationRepository
    {
        AutomaticMonitorCreation GetSettings();
        Task<AutomaticMonitorCreation> GetSettingsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// All async members take an optional cancellation token; only GetSettings is synchronous.
        /// </summary>
        Task<IEnumerable<int>> GetAmcExceptionClassIdsAsync(CancellationToken cancellationToken = default);
        Task<IEnumerable<int>> GetAmcScopeParentNodeIdsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// The settings and each id list are written by separate calls.
        /// </summary>
        Task UpdateSettingsAsync(AutomaticMonitorCreation settings, CancellationToken cancellationToken = default);
        Task SetExceptionClassIdsAsync(IEnumerable<int> classIds, CancellationToken cancellationToken = default);
        Task SetScopeParentNodeIdsAsync(IEnumerable<int> nodeIds, CancellationToken cancellationToken = default);

#nullable enable

        Task<IEnumerable<tblNode>> GetMonitorsBySNAsync(string serialNumber, int computerId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Declared nullable, so an object may yield no ownership value.
        /// </summary>
        Task<tblKindValue?> GetOwnershipValueForObjectAsync(int objectId, CancellationToken cancellationToken = default);

#nullable disable

        /// <summary>
        /// Declared after #nullable disable, so the tuple list carries no nullability annotations.
        /// </summary>
        Task<List<(string Value, int Count)>> GetOwnershipCountOnActiveMonitorsByTypeAsync(CancellationToken cancellationToken = default);
    }
}
