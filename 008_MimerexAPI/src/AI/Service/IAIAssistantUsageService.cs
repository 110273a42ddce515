/*
 * Tracks AI usage with two daily-limit checks, one for embeddings, and with updates that record a
 * UsageResponse, tagged by feature and group name.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Service
{
    public interface IAIAssistantUsageService
    {
        bool IsDailyEmbeddingLimitExceeded();
        bool IsDailyLimitExceeded();
        void UpdateEmbeddingUsage(UsageResponse usage, string feature, string groupName);
        void UpdateTicketDescriptionMetrics(UsageResponse usage);
        void UpdateUsage(UsageResponse usage, string feature, string groupName);
    }
}
