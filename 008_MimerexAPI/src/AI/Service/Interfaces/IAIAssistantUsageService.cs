/*
 * Tracks AI token usage: checks whether the daily chat or embedding limit has been exceeded, and
 * records usage per feature and group, plus ticket description metrics.
 */
using Mimerex.API.AI.Model;

namespace Mimerex.API.AI.Service.Interfaces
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
