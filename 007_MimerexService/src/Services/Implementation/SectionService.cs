/*
 * Passes section queries and updates straight to the section repository, adding only a trace log
 * of the arguments. No method transforms, caches or validates the repository's result, so whatever
 * the repository returns for empty or missing data is passed through unchanged.
 */
using Mimerex.Service.Repository;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Service.Services.Implementation
{
    public class SectionService : ServiceBase, ISectionService
    {
        private readonly ISectionRepository sectionRepository;

        public SectionService(
            ILogger<SectionService> logger,
            ISectionRepository sectionRepository)
            : base(logger)
        {
            this.sectionRepository = sectionRepository;
        }

        public async Task<IEnumerable<tHdSection>> GetAllWithMailboxAsync(CancellationToken cancellationToken)
        {
            // The empty message still records entry into the method at trace level, since there
            // are no arguments to log.
            logger.LogTrace("");
            var sections = await sectionRepository.GetAllWithMailboxAsync(cancellationToken);
            return sections;
        }

        public async Task<IEnumerable<tHdSection>> GetWithEnabledChangeNotificationsAsync(CancellationToken cancellationToken)
        {
            logger.LogTrace("");
            var sections = await sectionRepository.GetWithEnabledChangeNotificationsAsync(cancellationToken);
            return sections;
        }

        /// <summary>
        /// Unlike most methods here, this one takes no cancellation token, so the repository call
        /// cannot be cancelled. The int it returns is the repository's value, passed on unchanged.
        /// </summary>
        public async Task<int> GetNextServiceToCalculateVectors(bool sdAssistantEnabled, bool kbAssistantEnabled)
        {
            logger.LogTrace("{SdAssistantEnabled}, {KbAssistantEnabled}", sdAssistantEnabled, kbAssistantEnabled);
            var sections = await sectionRepository.GetNextServiceToCalculateVectors(sdAssistantEnabled, kbAssistantEnabled);
            return sections;
        }

        /// <summary>
        /// As in GetNextServiceToCalculateVectors, the two flags are forwarded without a
        /// cancellation token.
        /// </summary>
        public async Task<IEnumerable<int>> GetSectionIdsForMeanVectors(bool sdAssistantEnabled, bool kbAssistantEnabled)
        {
            logger.LogTrace("{SdAssistantEnabled}, {KbAssistantEnabled}", sdAssistantEnabled, kbAssistantEnabled);
            var sections = await sectionRepository.GetSectionIdsForMeanVectors(sdAssistantEnabled, kbAssistantEnabled);
            return sections;
        }

        /// <summary>
        /// count is forwarded as given, with no range check in this method.
        /// </summary>
        public async Task<IEnumerable<int>> GetSectionIdsToCalculateVectorsAsync(int count, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Count}", count);
            var result = await sectionRepository.GetSectionIdsToCalculateVectors(count, cancellationToken);
            return result;
        }

        public async Task<IEnumerable<int>> GetSectionIdsWithoutDescriptionVectorAsync(
            int count, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Count}", count);
            var result = await sectionRepository.GetSectionIdsWithoutDescriptionVectorAsync(count, cancellationToken);
            return result;
        }

        /// <summary>
        /// Stores lastEntityId for the section through the repository and returns once that call
        /// completes.
        /// </summary>
        public async Task UpdateLastVectorTicketIdAsync(int sectionId, int lastEntityId, CancellationToken cancellationToken)
        {
            logger.LogTrace("{SectionId}, {LastEntityId}", sectionId, lastEntityId);
            await sectionRepository.UpdateLastVectorTicketIdAsync(sectionId, lastEntityId, cancellationToken);
        }
    }
}
