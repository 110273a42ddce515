using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface for section-related business logic operations.
    /// </summary>
    public interface ISectionService
    {
        /// <summary>
        /// Gets all sections with mailbox configuration.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A list of sections with mailbox configuration.</returns>
        Task<IEnumerable<tHdSection>> GetAllWithMailboxAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns sections that have change notifications turned on.
        /// </summary>
        Task<IEnumerable<tHdSection>> GetWithEnabledChangeNotificationsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the ID of the next Service Desk section that needs vector computation.
        /// </summary>
        /// <returns>Section ID to compute vectors for.</returns>
        Task<int> GetNextServiceToCalculateVectors(bool sdAssistantEnabled, bool kbAssistantEnabled);

        /// <summary>
        /// Returns IDs of sections whose mean vectors should be computed for the assistants that
        /// are enabled.
        /// </summary>
        Task<IEnumerable<int>> GetSectionIdsForMeanVectors(bool sdAssistantEnabled, bool kbAssistantEnabled);

        /// <summary>
        /// Retrieves IDs of Service Desk sections whose last processed ticket count is -1, indicating all tickets need vector computation.
        /// </summary>
        /// <param name="count">Maximum number of sections to fetch.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A sequence of section IDs.</returns>
        Task<IEnumerable<int>> GetSectionIdsToCalculateVectorsAsync(int count, CancellationToken cancellationToken);

        /// <summary>
        /// Returns up to count sections whose names have no vector yet.
        /// </summary>
        Task<IEnumerable<int>> GetSectionIdsWithoutDescriptionVectorAsync(int count, CancellationToken cancellationToken);
        /// <summary>
        /// Passing 0 as lastEntityId resets the vectors of the whole section, as the repository
        /// documents.
        /// </summary>
        Task UpdateLastVectorTicketIdAsync(int sectionId, int lastEntityId, CancellationToken cancellationToken);
    }
}
