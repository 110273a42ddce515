/*
 * Deletes or enables and disables webhooks in batches by ids, and looks up a single Webhook or
 * WebhookTopic by id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IWebhookService
    {
        void Delete(IEnumerable<int> ids);
        void EnableOrDisable(IEnumerable<int> ids, bool enable);
        Webhook GetById(int id);
        WebhookTopic GetTopicById(int topicId);
    }
}
