/*
 * Thin pass-through to the static Webhook API for lookup, deletion, enabling and disabling.
 */
using System.Collections.Generic;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class WebhookService : IWebhookService
    {
        public Webhook GetById(int id) => Webhook.GetById(id);

        public WebhookTopic GetTopicById(int topicId) => Webhook.GetTopicById(topicId);

        /// <summary>
        /// Ids without a webhook are skipped silently; each of the rest is fetched first, because
        /// Webhook.Delete takes the object rather than the id.
        /// </summary>
        public void Delete(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                var hook = Webhook.GetById(id);
                if (hook != null) { Webhook.Delete(hook); }
            }
        }

        public void EnableOrDisable(IEnumerable<int> ids, bool enable)
        {
            foreach (var id in ids)
            {
                if (enable) { Webhook.Enable(id); }
                else { Webhook.Disable(id); }
            }
        }
    }
}
