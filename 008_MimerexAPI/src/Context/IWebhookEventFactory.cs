
/*
 * Declares creation of an IWebhookEvent bound to a parent IWebhookContext.
 */
namespace Mimerex.API.Context;

internal interface IWebhookEventFactory
{
	IWebhookEvent CreateWebhookEventContext(IWebhookContext parentContext);
}
