using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    /// <summary>
    /// Interface for section-related database operations.
    /// </summary>
    public interface ISectionRepository
    {
        /// <summary>
        /// Gets all sections with mailbox configuration.
        /// </summary>
        Task<IEnumerable<tHdSection>> GetAllWithMailboxAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns sections that have change notifications turned on, so their mailboxes can be
        /// watched by subscription instead of polling.
        /// </summary>
        Task<IEnumerable<tHdSection>> GetWithEnabledChangeNotificationsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the ID of the next Service Desk section that needs vector computation.
        /// </summary>
        /// <returns>Section ID to compute vectors for.</returns>
        /// <remarks>
        /// Returns sections with Email_SdKbAssistant_LastTicketId = -1, prioritizing those whose
        /// Lang matches an active language (LocalizationInfo.GetLanguages().Active). Excludes specific system sections (10, 50, 150).
        /// </remarks>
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
        /// <returns>A sequence of section IDs.</returns>
        Task<IEnumerable<int>> GetSectionIdsToCalculateVectors(int count, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves IDs of ServiceDesk sections that need to have calculated vectors for names.
        /// </summary>
        /// <param name="count">Maximum number of sections to fetch in a single call.</param>
        /// <returns>A list of section IDs.</returns>
        Task<IEnumerable<int>> GetSectionIdsWithoutDescriptionVectorAsync(int count, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the last entity ID processed for a specific ServiceDesk section's assistant vectors.
        /// If lastEntityId is 0, this action resets the vectors for the entire section.
        /// </summary>
        /// <param name="sectionId">The ID of the ServiceDesk section.</param>
        /// <param name="lastEntityId">The ID of the last processed entity, or 0 to reset.</param>
        Task UpdateLastVectorTicketIdAsync(int sectionId, int lastEntityId, CancellationToken cancellationToken);
    }
}
