/*
 * Declares a webhook context exposing an IWebhookEvent sink, a save-point name, and prepared
 * IWebhookService callbacks.
 */
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Context;

internal interface IWebhookContext
{
	IWebhookEvent Events { get; }
	string GetClosestSavePointName();
	void PrepareNotification(Action<IWebhookService> notification);
}
