/*
 * Declares webhook registration, overloaded per webhook model type with each overload returning an
 * int, and removal by id.
 */
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.Common.Interfaces
{
    public interface IWebhookService
    {
        int Register(TicketFieldChangedWebhook webhook, string name);
        int Register(TicketTransitionsToStatusWebhook webhook, string name);
        int Register(ObjectCreatedWebhook webhook, string name);
        int Register(ObjectMovedWebhook webhook, string name);
        int Register(ObjectPropertyChangedWebhook webhook, string name);
        /// <summary>
        /// Takes an int id and returns a bool.
        /// </summary>
        bool Unregister(int webhookId);
    }
}
