/*
 * Declares webhook storage: create, update, delete, enable or disable by id, and queries that pick
 * the webhooks matching an object or ticket event. Return types differ: Create gives a long,
 * Update and Delete a bool, and EnableOrDisable an int.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces;
// The entity, not the static entry point Mimerex.API.Common.Webhook of the enclosing namespace.
using Webhook = Mimerex.API.Common.Model.Database.Webhook;

internal interface IWebhookRepository
{
    long Create(Webhook webhook);

    bool Delete(Webhook webhook);

    int EnableOrDisable(int id, bool enable);

    Webhook GetById(int id);

    IEnumerable<Webhook> GetForObjectCreated(int objectId);

    /// <summary>
    /// oldParentObjectId is nullable, so callers may pass null when there is no previous parent.
    /// </summary>
    IEnumerable<Webhook> GetForObjectMoved(int objectId, int? oldParentObjectId);

    IEnumerable<Webhook> GetForObjectPropertyChanged(int objectId, int propertyKindId,
        KindDataType.KindDataTypeIdEnum dataTypeId);

    IEnumerable<Webhook> GetForTicketChanges(int ticketId, IEnumerable<string> changedFields);

    IEnumerable<Webhook> GetForTicketTransitionsToStatus(int ticketId, int stateId);

    WebhookTopic GetTopicById(int topicId);

    bool Update(Webhook webhook);
}
