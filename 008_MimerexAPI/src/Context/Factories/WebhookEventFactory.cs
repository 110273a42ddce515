/*
 * Builds the webhook event collector for a webhook context. It pairs the parent context with a
 * current-person service resolved from the stored provider, and returns a new collector on every
 * call.
 */
using System;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.API.Context.Factories
{
    //-------------------------------------------------------------------
    internal class WebhookEventFactory : IWebhookEventFactory
    {
        private readonly IServiceProvider serviceProvider;
        //----------------------
        public WebhookEventFactory(IServiceProvider sp)
        {
            this.serviceProvider = sp;
        }

        //----------------------
        public IWebhookEvent CreateWebhookEventContext(IWebhookContext parentContext)
        {
            // Unlike the web service event factory, no property repository is resolved here.
            ICurrentPersonService currentPersonService = serviceProvider.GetRequiredService<ICurrentPersonService>();
            return new WebhookEvent(parentContext, currentPersonService);
        }
    }
}
