/*
 * Forwards webhook registration, lookup, deletion, enabling and ticket field changes to
 * IWebhookService through ActionInvoker and returns whatever the service returns. No call adds
 * logic of its own, and each one resolves the service separately.
 */
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;
/// <summary>
/// Static entry points for webhooks (the REST API's registrations and its ticket changes), through
/// ActionInvoker like the other facades.
/// </summary>
public static class Webhook
{
    /// <summary>
    /// The full Model.Database path is needed because, inside this class, the bare name Webhook
    /// means this static class itself.
    /// </summary>
    public static int Create(Model.Database.Webhook webhook)
        => ActionInvoker<IWebhookService>.InvokeAction(service => service.Create(webhook));

    public static Model.Database.Webhook GetById(int id)
        => ActionInvoker<IWebhookService>.InvokeAction(service => service.GetById(id));

    public static bool Delete(Model.Database.Webhook webhook)
        => ActionInvoker<IWebhookService>.InvokeAction(service => service.Delete(webhook));

    /// <summary>
    /// The field names are forwarded as the same enumerable, not copied, so any deferred sequence
    /// is evaluated by the service.
    /// </summary>
    public static void WhenRequestFieldChanged(int ticketId, int personId, IEnumerable<string> changedFields)
        => ActionInvoker<IWebhookService>.InvokeAction(service => service.WhenRequestFieldChanged(ticketId, personId, changedFields));

    public static Model.Database.WebhookTopic GetTopicById(int topicId)
        => ActionInvoker<IWebhookService>.InvokeAction(service => service.GetTopicById(topicId));

    /// <summary>
    /// Enable and Disable both call EnableOrDisable and differ only in the flag they pass.
    /// </summary>
    public static bool Enable(int id)
        => ActionInvoker<IWebhookService>.InvokeAction(service => service.EnableOrDisable(id, true));

    public static bool Disable(int id)
        => ActionInvoker<IWebhookService>.InvokeAction(service => service.EnableOrDisable(id, false));
}
