/*
 * Forwards single lookups to the static Webhook API, and runs batch deletes and enable or disable
 * calls one id at a time, in order.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Service.Common
{
    public class WebhookService : Interfaces.IWebhookService
    {
        public Webhook GetById(int id) => Mimerex.API.Common.Webhook.GetById(id);

        public WebhookTopic GetTopicById(int topicId) => Mimerex.API.Common.Webhook.GetTopicById(topicId);

        /// <summary>
        /// Ids with no webhook are skipped silently, so a partly unknown list still deletes the
        /// rest.
        /// </summary>
        public void Delete(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                var webhook = API.Common.Webhook.GetById(id);
                if (webhook != null)
                {
                    API.Common.Webhook.Delete(webhook);
                }
            }
        }

        /// <summary>
        /// No existence check is made here, so each id goes straight to Enable or Disable.
        /// </summary>
        public void EnableOrDisable(IEnumerable<int> ids, bool enable)
        {
            foreach (var id in ids)
            {
                if (enable)
                {
                    API.Common.Webhook.Enable(id);
                }
                else
                {
                    API.Common.Webhook.Disable(id);
                }
            }
        }
    }
}
