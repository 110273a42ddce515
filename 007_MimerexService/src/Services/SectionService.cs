/*
 * Passes section queries and one update through to ISectionRepository, logging the arguments at
 * trace level before each call. Every method awaits the repository once and hands back its result,
 * if any, unchanged. Filtering, ordering and the meaning of the counts and flags are therefore
 * decided by the repository.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services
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
			// The message is empty because this call has no arguments to record.
			logger.LogTrace("");

			IEnumerable<tHdSection> result = await sectionRepository.GetAllWithMailboxAsync(cancellationToken);

			return result;
		}

		public async Task<IEnumerable<tHdSection>> GetWithEnabledChangeNotificationsAsync(CancellationToken cancellationToken)
		{
			logger.LogTrace("");

			IEnumerable<tHdSection> result = await sectionRepository.GetWithEnabledChangeNotificationsAsync(cancellationToken);

			return result;
		}

		public async Task<int> GetNextServiceToCalculateVectors(bool sdAssistantEnabled, bool kbAssistantEnabled)
		{
			// Both assistant flags are logged as structured values so they can be correlated with
			// the section the repository picks.
			logger.LogTrace("{SdAssistantEnabled}, {KbAssistantEnabled}", sdAssistantEnabled, kbAssistantEnabled);

			int result = await sectionRepository.GetNextServiceToCalculateVectors(sdAssistantEnabled, kbAssistantEnabled);

			return result;
		}

		public async Task<IEnumerable<int>> GetSectionIdsForMeanVectors(bool sdAssistantEnabled, bool kbAssistantEnabled)
		{
			logger.LogTrace("{SdAssistantEnabled}, {KbAssistantEnabled}", sdAssistantEnabled, kbAssistantEnabled);

			IEnumerable<int> result = await sectionRepository.GetSectionIdsForMeanVectors(sdAssistantEnabled, kbAssistantEnabled);

			return result;
		}

		public async Task<IEnumerable<int>> GetSectionIdsToCalculateVectorsAsync(int count, CancellationToken cancellationToken)
		{
			// count is forwarded without any range check. Zero or negative values reach the
			// repository as given.
			logger.LogTrace("{Count}", count);

			IEnumerable<int> result = await sectionRepository.GetSectionIdsToCalculateVectors(count, cancellationToken);

			return result;
		}

		public async Task<IEnumerable<int>> GetSectionIdsWithoutDescriptionVectorAsync(int count, CancellationToken cancellationToken)
		{
			logger.LogTrace("{Count}", count);

			IEnumerable<int> result = await sectionRepository.GetSectionIdsWithoutDescriptionVectorAsync(count, cancellationToken);

			return result;
		}

		/// <summary>
		/// Both ids go straight to the repository, which decides how the stored value for the
		/// section is changed.
		/// </summary>
		public async Task UpdateLastVectorTicketIdAsync(int sectionId, int lastEntityId, CancellationToken cancellationToken)
		{
			logger.LogTrace("{SectionId}, {LastEntityId}", sectionId, lastEntityId);

			await sectionRepository.UpdateLastVectorTicketIdAsync(sectionId, lastEntityId, cancellationToken);
		}
	}
}
