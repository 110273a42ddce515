/*
 * Webhook detail and list view models. The detail model extends Webhook with a topic name and
 * timestamps formatted for the current user.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Mappers.AM;
using Mimerex.WebApp.Models.Admin.Settings;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.Common;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Mimerex.WebApp.ViewModels.Admin.Settings
{
    public class WebhookDetailViewModel : Webhook
    {
        public string TopicName { get; set; }
        /// <summary>
        /// Converts stored UTC times to the current person's local time and formats them with the
        /// "g" short date and time pattern. A null LastInvoked gives an empty string.
        /// </summary>
        public string LastInvokedString => LastInvoked != null ? PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(LastInvoked.Value).ToString("g") : string.Empty;
        public string CreatedString => PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(Created).ToString("g");

        /// <summary>
        /// Returns null for an unknown webhook id. If the topic is missing, TopicName stays null.
        /// </summary>
        public static WebhookDetailViewModel LoadModel(int id)
        {
            var service = new WebhookService();
            var webhook = service.GetById(id);
            if (webhook != null)
            {
                var result = WebhookMapper.ToWebhookDetailViewModel(webhook);
                result.TopicName = service.GetTopicById(webhook.TopicId)?.Name;
                return result;
            }

            return null;
        }
    }

    public class WebhooksViewModel
    {
        public WebhooksViewModel()
        {
            Grid = new WebhooksGrid();
        }
        public WebhooksGrid Grid { get; set; }
    }
}
