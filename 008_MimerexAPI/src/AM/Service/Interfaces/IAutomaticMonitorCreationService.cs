/*
 * Async settings and scan evaluation for automatic monitor creation; every CancellationToken
 * defaults to default, a token that is never cancelled.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IAutomaticMonitorCreationService
    {
        Task EvaluateScanAsync(tblDetect scanData, CancellationToken cancellationToken = default);
        Task<AutomaticMonitorCreationModel> GetSettingsAsync(CancellationToken cancellationToken = default);
        Task SetSettingsAsync(AutomaticMonitorCreationModel model, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a list of named tuples, so callers read the Name and MonitorCount fields rather
        /// than Item1 and Item2.
        /// </summary>
        Task<List<(string Name, int MonitorCount)>> GetOwnershipCountOnActiveMonitorsByTypeAsync(CancellationToken cancellationToken = default);
    }
}
