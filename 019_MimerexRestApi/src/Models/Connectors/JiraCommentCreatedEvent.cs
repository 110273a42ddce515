/*
 * Pairs a webhook event name string with the JiraComment it carries.
 */
namespace Mimerex.RestApi.Models.Connectors;

public class JiraCommentCreatedEvent
{
    public string WebhookEvent { get; set; }
    public JiraComment Comment { get; set; }
}
