/*
 * Detection work split into separate steps: loading, evaluating, planning new detections, updating
 * statistics, removing unused FilesRegs, and setting discontinued product state.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface for detection-related operations.
    /// </summary>
    internal interface IDetectionsService
    {
        /// <summary>
        /// LoadDetections is the only synchronous step, yet it still accepts a cancellation token.
        /// </summary>
        void LoadDetections(CancellationToken cancellationToken);
        Task EvaluateDetectionsAsync(CancellationToken cancellationToken);
        Task PlanNewDetectionsAsync(CancellationToken cancellationToken);
        Task UpdateStatisticsAsync(CancellationToken cancellationToken);
        Task RemoveUnusedFilesRegsAsync(CancellationToken cancellationToken);
        Task SetDiscontinuedProductStateAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Returns the MimerexServiceSettings record and takes no cancellation token.
        /// </summary>
        MimerexServiceSettings GetMimerexServiceSettings();
    }
}
