/*
 * Manages Webhook records: Create returns an int id, Delete and toggling return a bool, and
 * records and topics can be fetched by id. It raises webhook triggers when request fields change,
 * when a request moves to a status, and when an object is created, moved or has a property
 * changed. CallWebhookAsync sends arbitrary data to one webhook.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;

namespace Mimerex.API.Common.Service.Interfaces;
// The entity, not the static entry point Mimerex.API.Common.Webhook of the enclosing namespace.
using Webhook = Mimerex.API.Common.Model.Database.Webhook;

public interface IWebhookService
{
    int Create(Webhook webhook);
    bool Delete(Webhook webhook);
    bool EnableOrDisable(int id, bool enable);
    Webhook GetById(int id);
    WebhookTopic GetTopicById(int topicId);
    void WhenRequestFieldChanged(int ticketId, int personId, IEnumerable<string> changedFields);
    void WhenRequestTransitionsToStatus(int ticketId, int personId, int ticketStateId);
    Task CallWebhookAsync(Webhook webhook, object data, CancellationToken cancellationToken);
    void WhenObjectCreated(int objectId);
    void WhenObjectMoved(int objectId, int? oldParentObjectId);
    void WhenObjectPropertyChanged(int objectId, int propertyKindId);
}
