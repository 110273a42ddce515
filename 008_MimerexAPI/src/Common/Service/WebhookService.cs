/*
 * Turns ticket and object events into outgoing webhook calls. Each When method asks the repository
 * for the webhooks subscribed to that event, builds a small payload and hands both to
 * QueueWebhooks, which enqueues one Hangfire job per webhook. Each job later runs
 * CallWebhookAsync, which posts the payload as JSON and then, in its own transaction, records the
 * call time and any error on the stored webhook. The CRUD members pass through to the repository
 * with little or no conversion.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Global;
using Hangfire;
using Newtonsoft.Json;
using System.Text;
using Webhook = Mimerex.API.Common.Model.Database.Webhook;

namespace Mimerex.API.Common.Service
{
    // The entity, not the static entry point Mimerex.API.Common.Webhook of the enclosing namespace.
    using Webhook = Mimerex.API.Common.Model.Database.Webhook;

    internal class WebhookService(
        IDbContext dbContext,
        IWebhookRepository webhookRepository,
        IBackgroundJobService backgroundJobService,
        IObjectPropertyKindRepository objectPropertyKindRepository,
        IHttpClientFactory httpClientFactory)
        : ServiceBase,
            IWebhookService
    {
        public Webhook GetById(int id)
        {
            Log.Trace("{Id}", id);
            return webhookRepository.GetById(id);
        }

        public WebhookTopic GetTopicById(int topicId)
        {
            Log.Trace("{TopicId}", topicId);
            return webhookRepository.GetTopicById(topicId);
        }

        public bool EnableOrDisable(int id, bool enable)
        {
            Log.Trace("{Id} {Enable}", id, enable);
            // Returns true when the repository reports at least one affected row, so an unknown id
            // gives false.
            return webhookRepository.EnableOrDisable(id, enable) > 0;
        }

        public int Create(Webhook webhook)
        {
            Log.Trace("{Webhook}", webhook);
            return (int)webhookRepository.Create(webhook);
        }

        public bool Delete(Webhook webhook)
        {
            Log.Trace("{Webhook}", webhook);
            return webhookRepository.Delete(webhook);
        }

        public void WhenRequestFieldChanged(int ticketId, int personId, IEnumerable<string> changedFields)
        {
            Log.Trace("{TicketId} {PersonId}", ticketId, personId);

            var webhooks = webhookRepository.GetForTicketChanges(ticketId, changedFields);
            // Ticket events share the typed UpdatedTicket payload, while object events send
            // anonymous objects.
            var data = new Model.Webhook.UpdatedTicket { RequestId = ticketId, PersonId = personId };

            QueueWebhooks(data, webhooks);
        }

        public void WhenRequestTransitionsToStatus(int ticketId, int personId, int ticketStateId)
        {
            Log.Trace("{TicketId} {PersonId} {TicketStateId}", ticketId, personId, ticketStateId);

            var webhooks = webhookRepository.GetForTicketTransitionsToStatus(ticketId, ticketStateId);
            var data = new Model.Webhook.UpdatedTicket { RequestId = ticketId, PersonId = personId };

            QueueWebhooks(data, webhooks);
        }

        public void WhenObjectCreated(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);

            var webhooks = webhookRepository.GetForObjectCreated(objectId);
            var data = new { ObjectId = objectId };

            QueueWebhooks(data, webhooks);
        }

        public void WhenObjectMoved(int objectId, int? oldParentObjectId)
        {
            Log.Trace("{ObjectId} {OldParentObjectId}", objectId, oldParentObjectId);

            var webhooks = webhookRepository.GetForObjectMoved(objectId, oldParentObjectId);
            var data = new { ObjectId = objectId, OldParentObjectId = oldParentObjectId };

            QueueWebhooks(data, webhooks);
        }

        public void WhenObjectPropertyChanged(int objectId, int propertyKindId)
        {
            Log.Trace("{ObjectId} {PropertyKindId}", objectId, propertyKindId);

            var propertyKind = objectPropertyKindRepository.GetByKindId(propertyKindId);
            // When the property kind is not found, the lookup falls back to the String data type
            // when filtering subscribers.
            var webhooks = webhookRepository.GetForObjectPropertyChanged(objectId, propertyKindId, (KindDataType.KindDataTypeIdEnum)(propertyKind?.KindDataTypeId ?? (int)KindDataType.KindDataTypeIdEnum.String));
            var data = new { ObjectId = objectId, PropertyKindId = propertyKindId };

            QueueWebhooks(data, webhooks);
        }

        private void QueueWebhooks(object data, IEnumerable<Webhook> webhooks)
        {
            foreach (var webhook in webhooks)
            {
                Log.Trace("Queuing webhook {Name}", webhook.Name);

                // Hangfire stores the method and its argument values with the job, so the webhook
                // and payload are captured at enqueue time, and the call runs later on an
                // IWebhookService that Hangfire resolves.
                backgroundJobService.BackgroundJobClient.Enqueue<IWebhookService>(
                    r => r.CallWebhookAsync(webhook, data, CancellationToken.None));
            }
        }

        public async Task CallWebhookAsync(Webhook webhook, object data, CancellationToken cancellationToken)
        {
            Log.Trace("{Webhook} {Data}", webhook, data);

            using var httpClient = httpClientFactory.CreateClient();

            try
            {
                var errorMessage = string.Empty;

                // The inner try turns a send failure into an error message, so the invocation is
                // still recorded below instead of ending the job.
                try
                {
                    using var content = new StringContent(
                        JsonConvert.SerializeObject(data),
                        Encoding.UTF8,
                        "application/json");
                    var response = await httpClient.PostAsync(new Uri(webhook.Url), content, cancellationToken);

                    if (!response.IsSuccessStatusCode)
                    {
                        // The response body becomes the error text; an empty body leaves
                        // errorMessage blank, so nothing is stored for that failure.
                        errorMessage = await response.Content.ReadAsStringAsync(cancellationToken);
                        Log.Error("Webhook {Webhook} responded with unsuccessful status code. {ErrorMessage}.", webhook, errorMessage);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while calling webhook: {Webhook}.", webhook);
                    errorMessage = e.ExplodeException();
                }

                using var connectionScope = dbContext.GetScope();

                connectionScope.BeginTransaction();

                // The webhook is reloaded inside the transaction, so the update writes onto the
                // current row and not onto the copy serialized with the job.
                var webhookFromDb = webhookRepository.GetById(webhook.id);

                // A successful call leaves any earlier ErrorMessage untouched; only LastInvoked
                // changes.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    webhookFromDb.ErrorMessage = errorMessage;
                }
                webhookFromDb.LastInvoked = DateTime.UtcNow;

                webhookRepository.Update(webhookFromDb);

                connectionScope.CommitTransaction();
            }
            catch (Exception e)
            {
                // Errors from the bookkeeping step, or anything else that escapes the inner
                // handler, are logged and rethrown so Hangfire marks the job as failed.
                Log.Error(e, "Error while calling webhook: {Webhook}.", webhook);
                throw;
            }
        }
    }
}
